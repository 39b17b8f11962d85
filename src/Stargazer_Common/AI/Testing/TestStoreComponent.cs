using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestStoreComponent : MonoBehaviour {

	public delegate void OnInitFunc();
	public delegate void OnPurchaseFunc(string itemId);

	public event OnInitFunc OnInitEvent;
	public event OnPurchaseFunc OnPurchaseEvent;

	private void Awake() {
		StartCoroutine(WaitForInit());
	}

	public void DoPurchase(string itemId) {
		StartCoroutine(WaitForPurchase(itemId));
	}

	private IEnumerator WaitForInit() {
		// Wait for three seconds
		yield return new WaitForSeconds(3f);

		// Called delegates. Woo!
		OnInitEvent();

		// Kay we're done here
		yield break;
	}

	private IEnumerator WaitForPurchase(string itemId) {
		// Wait for three and a half seconds
		yield return new WaitForSeconds(3.5f);

		// Called delegates. Reeee!
		OnPurchaseEvent(itemId);
	}
}
