/*
 * Stands in for a real store during testing. The constructor creates a persistent GameObject whose
 * TestStoreComponent signals readiness after three seconds and finishes each purchase three and a
 * half seconds after it starts. BuyItem allows only one transaction at a time. A purchase
 * requested before readiness is queued until init. Each finished purchase is reported with the
 * error chosen at construction.
 */
using UnityEngine;

public class TestStore : IStore {
	private bool isInited = false;
	private bool isBillingSupported = false;

	private StoreError wantedError;

	private TestStoreComponent dummyObject;

	public TestStore(bool shouldSupport = true, StoreError wantedError = StoreError.NoError) {
		GameObject obj = new GameObject("TestStore");
		dummyObject = obj.AddComponent<TestStoreComponent>();
		// The supported flag is captured here, so a store built with false reports NotSupported
		// for every purchase after init.
		dummyObject.OnInitEvent += () => { OnInited(shouldSupport); };
		dummyObject.OnPurchaseEvent += OnPurchaseSucceed;
		this.wantedError = wantedError;
		GameObject.DontDestroyOnLoad(dummyObject.gameObject);
	}

	private delegate void OnInitFunc();
	private event OnInitFunc OnInitEvent;
	private event StoreEventFunc OnStoreEvent;

	event StoreEventFunc IStore.PurchaseEvent {
		add { OnStoreEvent += value; }
		remove { OnStoreEvent -= value; }
	}

	private void OnInited(bool supported) {
		isInited = true;
		isBillingSupported = supported;
		if (OnInitEvent != null) {
			OnInitEvent();
		}
	}

	private void OnPurchaseSucceed(string itemId) {
		Debug.Log("bought: " + itemId);
		ItemId item = Services.StaticDatabase.GetItem(itemId);
		// Reports the injected error, not NoError, so error handling can be exercised.
		OnStoreEvent(item, wantedError);
		transactionInProgress = false;
	}

	public bool GetLocalisedItemPrice(ItemId item, out string price) {
		price = "$" + item.Cost;
		return true;
	}

	public void GetSavedItems(StoreEventListFunc getItemsCallback) {
		ItemId[] items = new ItemId[0];
		getItemsCallback(items, StoreError.NoError);
	}

	private bool transactionInProgress = false;
	public void BuyItem(ItemId item) {
		if (transactionInProgress) {
			OnStoreEvent(item, StoreError.InProgress);
			return;
		}
		transactionInProgress = true;

		// Schedule
		if (!isInited) {
			// The retry clears the flag first; otherwise the queued BuyItem would see its own
			// transaction and report InProgress.
			OnInitEvent += () => { transactionInProgress = false; BuyItem(item); };
			return;
		}
		if (!isBillingSupported) {
			OnStoreEvent(item, StoreError.NotSupported);
			transactionInProgress = false;
			return;
		}

		string id = item.name;
		dummyObject.DoPurchase(id);
	}

	public string GetLatestReceipt() {
		return "ORDER NO. 66";
	}
}
