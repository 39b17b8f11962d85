/*
 * Sells in-game items through Steam microtransactions backed by an HTTP wallet server. At
 * construction it reads the user's Steam ID and subscribes to Steam's authorization callback. It
 * then fetches the user's wallet currency and the offer list, which it turns into display prices
 * and server ids for buyable items. A purchase posts an init-transaction request, stores a
 * one-shot continuation and starts a timeout. Steam's authorization callback then runs a finalize
 * request. Every outcome is reported through PurchaseEvent, and transationInProgress blocks
 * overlapping purchases until a result is sent with reset set.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using CallbackStructures = ManagedSteam.CallbackStructures;

using Coroutines;
using Magicka.Network;
using HttpRequestData = MagickaServer.Client.Utility.HttpRequestData;

public class SteamStore : IStore
{
	/// <summary>
	/// Signature of the one-shot continuation that finishes a purchase once Steam reports an
	/// authorized transaction.
	/// </summary>
	private delegate void MicroTxnResponseFunc(CallbackStructures.MicroTxnAuthorizationResponse response);

	private Steam steamInterface;

	private bool isSandbox;
	private string steamIdStr;
	private string steamCurrency;
	private string languageCode;

	/// <summary>
	/// Set by BuyItem and cleared only by SendPurchaseEvent with reset true, so exactly one
	/// purchase flow runs at a time.
	/// </summary>
	private bool transationInProgress = false;

	/// <summary>
	/// Overwritten by every Steam authorization callback, whether or not it was authorized.
	/// </summary>
	private string latestReceipt;

	private Manager coroutineManager;
	private StaticDatabase staticDatabase;
	private TextFetcher textFetcher;

	/// <summary>
	/// Pending purchase timeout; SendPurchaseEvent cancels and clears it whenever it resets state.
	/// </summary>
	private INetworkJob timeoutJob;

	/// <summary>
	/// Set by DoBuyItem and cleared by MicroTxnResponse or BuyTimeout, whichever runs first, so a
	/// purchase is finalized at most once.
	/// </summary>
	private MicroTxnResponseFunc onMicroTxnResponse;

	/// <summary>
	/// Read from the environment on every access and falls back to a fixed local address when the
	/// variable is unset.
	/// </summary>
	private static string StoreServer { get { return Environment.GetEnvironmentVariable("IMAGICKA_STORE_SERVER") ?? "http://127.0.0.1"; } }
	private static string ParadoxBaseUrl { get { return StoreServer + "/wallet/"; } }
	private static string ParadoxBaseSandboxUrl { get { return StoreServer + "/sandbox/wallet/"; } }
	private static string ParadoxOffersUrl { get { return StoreServer + "/offers/imagicka"; } }

	private static readonly string GameString = "imagicka";
	private static readonly string UserAgent = "imagicka/1.3";
	private static readonly string UserinfoUrl = "steamwallet/userinfo";
	private static readonly string InitTxnUrl = "steamwallet/inittxn";
	private static readonly string FinalizeTxnUrl = "steamwallet/finalizetxn";

	public event StoreEventFunc PurchaseEvent;

	/// <summary>
	/// Display price per item, filled only for offers that list a price in the user's currency.
	/// </summary>
	private Dictionary<ItemId, string> localisedPrices = new Dictionary<ItemId, string>();
	/// <summary>
	/// Server offer id per item, sent in the init-transaction request; items missing here cannot be
	/// bought.
	/// </summary>
	private Dictionary<ItemId, int> paradoxItemIds = new Dictionary<ItemId, int>();

	private List<ItemId> validItems = new List<ItemId>();

	public SteamStore(Steam steamInterface, Coroutines.Manager coroutines, StaticDatabase database, TextFetcher texts,
		string langCode, bool useSandbox = false)
	{
		UnityEngine.Debug.Log("Overlay enabled: " + steamInterface.Utils.IsOverlayEnabled());

		this.steamInterface = steamInterface;

		coroutineManager = coroutines;
		staticDatabase = database;
		textFetcher = texts;

		isSandbox = useSandbox;

		languageCode = langCode;

		SteamID steamId = steamInterface.User.GetSteamID();
		steamIdStr = steamId.ToString();

		// Subscribed before the server requests so that authorization callbacks reach
		// MicroTxnResponse.
		steamInterface.User.MicroTxnAuthorizationResponse += MicroTxnResponse;

		// Must run before SetupOffers, because offer parsing looks up prices by the currency this
		// call stores.
		SetupUserInfo();
		SetupOffers();
	}

	#region Request methods
	private string GetBaseUrl()
	{
		return isSandbox ? ParadoxBaseSandboxUrl : ParadoxBaseUrl;
	}

	private string GetUserinfoUrl()
	{
		string url = ParadoxBaseUrl + UserinfoUrl;
		url = string.Concat(url, "?steamid=", steamIdStr);

		return url;
	}

	private string GetOwnedItemsUrl()
	{
		string url = ParadoxBaseUrl + "owneditems";
		url = string.Concat(url, "?game=", GameString, "&universe=steam&userid=", steamIdStr);

		return url;
	}

	private string GetBuyUrl()
	{
		return GetBaseUrl() + InitTxnUrl;
	}

	private string GetFinalizeUrl()
	{
		return GetBaseUrl() + FinalizeTxnUrl;
	}

	/// <summary>
	/// Builds the display price, for example ("9.99", "USD") gives "$9.99" and ("9.99", "SEK")
	/// gives "SEK 9.99".
	/// </summary>
	private static string LocalisePrice(string price, string currency)
	{
		if (currency == "EUR")
		{
			return "EUR " + price;
		}
		else if (currency == "USD")
		{
			return "$" + price;
		}
		else if (currency == "GBP")
		{
			return "GBP " + price;
		}
		else
		{
			return currency + " " + price;
		}
	}

	#endregion

	#region Requests
	/// <summary>
	/// Returns true only when the request succeeded and the response holds result "OK"; every other
	/// case logs and returns false. Failed requests carry their error text under keys "0" and "1".
	/// For example, success with result "DENIED" logs "Error getting user info. Result = DENIED".
	/// </summary>
	private static bool ValidateParadoxData(bool result, System.Collections.IDictionary dic, string errorMsg = null)
	{
		if (errorMsg == null)
		{
			errorMsg = "Paradox error";
		}

		if (result)
		{
			if (dic != null)
			{
				if (dic.Contains("result") && dic["result"] as string == "OK")
				{
					return true;
				}
				else
				{
					UnityEngine.Debug.LogError(errorMsg + ". Result = " + dic["result"]);
				}
			}
			else
			{
				UnityEngine.Debug.LogError(errorMsg + ". Dictionary is null");
			}
		}
		else if (dic != null)
		{
			UnityEngine.Debug.LogError(errorMsg + ": " + dic["0"]);
			if ((dic["0"] as string).Contains("JSONError:"))
			{
				UnityEngine.Debug.LogError(errorMsg + ": " + dic["1"]);
			}
			else if (dic.Contains("1"))
			{
				UnityEngine.Debug.LogError(":" + dic["1"]);
			}
		}
		else
		{
			UnityEngine.Debug.LogError(errorMsg);
		}

		return false;
	}

	/// <summary>
	/// Runs synchronously. A missing currency becomes an empty string, but a failed request or
	/// exception leaves steamCurrency unset and is only logged.
	/// </summary>
	private void SetupUserInfo()
	{
		try
		{
			HttpRequestData data = new HttpRequestData();
			data.headers.Add("User-Agent", UserAgent);

			System.Collections.IDictionary dic;

			bool success = MagickaServer.Client.Utility.SendHttpRequest(GetUserinfoUrl(), data, out dic, true);

			if (ValidateParadoxData(success, dic, "Error getting user info"))
			{
				steamCurrency = dic["currency"] as string;
				if (steamCurrency == null)
				{
					steamCurrency = string.Empty;
				}
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error getting user info. Exception: " + ex.Message + "\n" + ex.StackTrace);
		}
	}

	/// <summary>
	/// Matches the offer's presentationKey against each item's DlcStoreNamePdx and takes the first
	/// hit. An item whose offer has no price in the user's currency is still recorded as valid and
	/// gets its id, so it can be bought but shows no price. For example, prices {"EUR": "4.99"}
	/// with currency EUR store "EUR 4.99".
	/// </summary>
	private void ParseOffer(System.Collections.IDictionary offer, List<ItemId> allItems)
	{
		try
		{
			System.Collections.IDictionary metadata = offer["metadata"] as System.Collections.IDictionary;
			string presentationKey = metadata["presentationKey"] as string;


			int itemId = int.Parse(offer["id"].ToString());

			ItemId item = null;
			foreach (ItemId tmpItem in allItems)
			{
				if (tmpItem.DlcStoreNamePdx == presentationKey)
				{
					item = tmpItem;
					break;
				}
			}

			if (item == null)
			{
				UnityEngine.Debug.Log("Store item not found: " + presentationKey);
				return;
			}

			validItems.Add(item);

			System.Collections.IDictionary prices = offer["prices"] as System.Collections.IDictionary;

			// If an item already has a price, the first price is kept.
			if (prices.Contains(steamCurrency))
			{
				if (localisedPrices.ContainsKey(item))
				{
					UnityEngine.Debug.LogWarning(item.name + " (" + item.DlcStoreNamePdx +") was already defined. Ignoring new price");
				}
				else
				{
					localisedPrices.Add(item, LocalisePrice(prices[steamCurrency].ToString(), steamCurrency));
					UnityEngine.Debug.Log("Parsed item " + item.name);
				}
			}
			else
			{
				UnityEngine.Debug.Log("No localised price for " + item.name + " in " + steamCurrency);
			}

			// Dictionary.Add throws on a second offer for the same item; the catch below logs it
			// and the first id stays.
			paradoxItemIds.Add(item, itemId);


		}
		catch (Exception ex)
		{
			// Errors are handled per offer, so one malformed offer does not stop the rest from
			// parsing.
			UnityEngine.Debug.LogError("Error parsing offer: " + ex.Message + "\n" + ex.StackTrace);
		}
	}

	private void SetupOffers()
	{
		try
		{
			HttpRequestData data = new HttpRequestData();
			data.headers.Add("Accepts", "application/json");
			data.headers.Add("User-Agent", UserAgent);

			System.Collections.IDictionary dic;

			bool success = MagickaServer.Client.Utility.SendHttpRequest(ParadoxOffersUrl, data, out dic, false);

			if (ValidateParadoxData(success, dic, "Error getting paradox offers"))
			{
				System.Collections.IList offers = dic["offers"] as System.Collections.IList;

				if (offers == null)
				{
					UnityEngine.Debug.LogError("offers is null");
					return;
				}

				// Only DlcBuyable items can be matched to offers.
				List<ItemId> items = new List<ItemId>();
				foreach (ItemId item in staticDatabase.GetItems())
				{
					if (item.DlcBuyable)
					{
						items.Add(item);
					}
				}

				UnityEngine.Debug.Log("Got " + offers.Count + " offers");


				foreach (object offerObj in offers)
				{
					System.Collections.IDictionary offer = offerObj as System.Collections.IDictionary;
					ParseOffer(offer, items);
				}
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error getting paradox offers. Exception: " + ex.Message + "\n" + ex.StackTrace);
		}
	}
	#endregion

	/// <summary>
	/// The continuation is taken and cleared before it is invoked, so a repeated callback cannot
	/// finalize twice. If the timeout already cleared it, an authorized response only updates the
	/// receipt. A denied response reports Cancelled with a null item and resets the purchase state.
	/// </summary>
	private void MicroTxnResponse(CallbackStructures.MicroTxnAuthorizationResponse response)
	{
		latestReceipt = response.OrderID.ToString();

		if (response.Authorized != 0)
		{
			MicroTxnResponseFunc onResponse = onMicroTxnResponse;
			onMicroTxnResponse = null;

			if (onResponse != null)
			{
				onResponse(response);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Transaction was not authorised");
			SendPurchaseEvent(null, StoreError.Cancelled, true);
		}
	}

	/// <summary>
	/// Posts the Steam app and order ids to the finalize endpoint. Returned items are only logged,
	/// so an OK result reports NoError even if the item list is missing or unreadable. A rejected
	/// result or any exception reports Failed, and either outcome resets the purchase state.
	/// </summary>
	private void DoMicroTxnResponse(CallbackStructures.MicroTxnAuthorizationResponse response, ItemId currentItem)
	{
		try
		{
			HttpRequestData data = new HttpRequestData();
			data.method = "POST";
			data.headers.Add("User-Agent", UserAgent);

			JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);
			obj.AddField("appid", (float)response.AppID);
			obj.AddField("orderid", (float)response.OrderID);
			obj.AddField("universe", "steam");
			obj.AddField("receiver", steamIdStr);

			data.payload = System.Text.Encoding.UTF8.GetBytes(obj.print());

			System.Collections.IDictionary dic;

			bool success = MagickaServer.Client.Utility.SendHttpRequest(GetFinalizeUrl(), data, out dic, true);

			if (ValidateParadoxData(success, dic, "Error finalizing transaction"))
			{
				try
				{
					if (dic != null)
					{
						IList<object> items = dic["items"] as IList<object>;
						if (items != null)
						{
							foreach (object itemObj in items)
							{
								IDictionary<string, object> item = itemObj as IDictionary<string, object>;

								if (item != null)
								{
									string type = item["itemtype"] as string;
									string instanceId = item["instanceid"].ToString();

									UnityEngine.Debug.Log("Got item " + type + " with id " + instanceId);
								}
								else
								{
									UnityEngine.Debug.LogWarning("Got null item???");
								}
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("SteamStore.DoMicroTxnResponse: result is OK but items == null");
						}
					}
					else
					{
						UnityEngine.Debug.LogWarning("SteamStore.DoMicroTxnResponse: result is OK but dic == null");
					}
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogWarning("SteamStore.DoMicroTxnResponse: result is OK but exception: " + ex.Message + "\n" + ex.StackTrace);
				}

				SendPurchaseEvent(currentItem, StoreError.NoError, true);
			}
			else
			{
				SendPurchaseEvent(currentItem, StoreError.Failed, true);
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log("Error in MicroTxnResponse. Exception: " + ex.Message + "\n" + ex.StackTrace);
			SendPurchaseEvent(currentItem, StoreError.Failed, true);
		}
	}

	/// <summary>
	/// When the item has no price, it returns false and an empty string rather than null.
	/// </summary>
	public bool GetLocalisedItemPrice(ItemId item, out string price)
	{
		if (localisedPrices.TryGetValue(item, out price))
		{
			return true;
		}

		price = string.Empty;
		return false;
	}

	/// <summary>
	/// Blocks on the request and then calls the callback exactly once. On success it passes the
	/// matched items with NoError; on failure it passes null with Failed. Owned entries whose
	/// itemType matches no database item are skipped, and the instance id is only logged.
	/// </summary>
	public void GetSavedItems(StoreEventListFunc getItemsCallback)
	{
		try
		{
			HttpRequestData data = new HttpRequestData();
			data.headers.Add("User-Agent", UserAgent);

			System.Collections.IDictionary dic;

			bool success = MagickaServer.Client.Utility.SendHttpRequest(GetOwnedItemsUrl(), data, out dic, true);

			if (ValidateParadoxData(success, dic, "Error getting saved items"))
			{
				List<ItemId> items = new List<ItemId>();

				System.Collections.IList itemsList = dic["items"] as System.Collections.IList;

				foreach (object gotItemObj in itemsList)
				{
					System.Collections.IDictionary gotItem = gotItemObj as System.Collections.IDictionary;
					string itemType = gotItem["itemType"] as string;
					string id = gotItem["instanceId"].ToString();

					ItemId item = null;

					foreach (ItemId tmpItem in staticDatabase.GetItems())
					{
						if (tmpItem.DlcStoreNamePdx == itemType)
						{
							item = tmpItem;
							break;
						}
					}

					if (item != null)
					{
						items.Add(item);
						UnityEngine.Debug.Log("got item " + item + ", id: " + id);
					}
				}

				// The early return keeps the failure callback below from also firing.
				getItemsCallback(items.ToArray(), StoreError.NoError);
				return;
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error getting user info. Exception: " + ex.Message + "\n" + ex.StackTrace);
		}

		getItemsCallback(null, StoreError.Failed);
	}

	/// <summary>
	/// Clearing the continuation makes a late Steam authorization finalize nothing.
	/// </summary>
	private void BuyTimeout(ItemId item)
	{
		onMicroTxnResponse = null;

		SendPurchaseEvent(item, StoreError.Failed, true);
	}

	/// <summary>
	/// An item with no offer id makes the lookup below throw, which the catch reports as Failed.
	/// After a successful request, Steam is expected to show its overlay; the timeout allows 300
	/// seconds when the overlay is enabled and 10 seconds otherwise.
	/// </summary>
	private void DoBuyItem(ItemId item)
	{
		try
		{
			HttpRequestData data = new HttpRequestData();
			data.headers.Add("User-Agent", UserAgent);
			data.method = "POST";

			JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);
			obj.AddField("steamid", steamIdStr);
			obj.AddField("appid", (float)steamInterface.AppID.AsUInt32);
			obj.AddField("language", languageCode);

			JSONObject offers = new JSONObject(JSONObject.Type.OBJECT);
			offers.AddField("id", paradoxItemIds[item]);
			offers.AddField("description", textFetcher.Fetch(item.ItemName, new object[0]));

			JSONObject array = new JSONObject(JSONObject.Type.ARRAY);
			array.Add(offers);

			obj.AddField("offers", array);

			data.payload = System.Text.Encoding.UTF8.GetBytes(obj.print());

			System.Collections.IDictionary dic;

			bool success = MagickaServer.Client.Utility.SendHttpRequest(GetBuyUrl(), data, out dic, true);

			// Each new purchase replaces any earlier continuation and captures its own item.
			onMicroTxnResponse = r => DoMicroTxnResponse(r, item);

			if (ValidateParadoxData(success, dic, "Error buying item " + item.name))
			{
				timeoutJob = new TimeoutJob(coroutineManager, steamInterface.Utils.IsOverlayEnabled() ? 300f : 10f, delegate ()
				{
					BuyTimeout(item);
				});
			}
			else
			{
				SendPurchaseEvent(item, StoreError.Failed, true);
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error buying item " + item.name+ ". Exception: " + ex.Message + "\n" + ex.StackTrace);
			SendPurchaseEvent(item, StoreError.Failed, true);
		}
	}

	/// <summary>
	/// A call made while a purchase is running gets InProgress without reset, so the running
	/// purchase keeps its flag and timeout.
	/// </summary>
	public void BuyItem(ItemId item)
	{
		if (transationInProgress)
		{
			SendPurchaseEvent(item, StoreError.InProgress, false);
			return;
		}
		transationInProgress = true;

		DoBuyItem(item);
	}

	/// <summary>
	/// With reset true, this clears the in-progress flag and cancels the timeout before notifying
	/// listeners, so a listener can start a new purchase straight away.
	/// </summary>
	private void SendPurchaseEvent(ItemId item, StoreError error, bool reset = true)
	{
		if (reset)
		{
			transationInProgress = false;

			if (timeoutJob != null)
			{
				timeoutJob.Cancel();
				timeoutJob = null;
			}
		}

		if (PurchaseEvent != null)
		{
			PurchaseEvent(item, error);
		}
	}

	/// <summary>
	/// Returns the Steam order id from the latest authorization callback, or null if none has
	/// arrived.
	/// </summary>
	public string GetLatestReceipt()
	{
		return latestReceipt;
	}
}
