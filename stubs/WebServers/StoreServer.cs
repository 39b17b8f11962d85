// Stand-in for the publisher's store servers behind the game's SteamStore: the offers service (the game's
// real-money items from the catalogue this server holds: id, presentation key, price per currency) and the
// wallet in front of Steam's microtransactions (the user's currency, the items a user owns, starting a
// transaction, whose authorization Steam asks the user for, and finalizing an authorized one).
// Paths as the game builds them: /offers/imagicka, /wallet/steamwallet/{userinfo,inittxn,finalizetxn},
// /wallet/owneditems (also under /sandbox/wallet/).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using ManagedSteam;
using ManagedSteam.CallbackStructures;

namespace WebServers
{
	public sealed class StoreServer : LocalWebServer
	{
		sealed class Offer
		{
			public int Id;
			public string Key;
			public Dictionary<string, string> Prices = new Dictionary<string, string>();
		}

		sealed class Order
		{
			public ulong User;
			public List<Offer> Offers;
			public bool Authorized, Finalized;
		}

		readonly List<Offer> catalogue = new List<Offer>();
		readonly string currency;
		// Written on the server's thread and read there; Steam's answers (main thread) only mark orders, under the lock.
		readonly Dictionary<ulong, Order> orders = new Dictionary<ulong, Order>();
		readonly Dictionary<ulong, List<KeyValuePair<string, ulong>>> owned = new Dictionary<ulong, List<KeyValuePair<string, ulong>>>();
		ulong lastOrder, lastInstance;
		Steam listenedTo;

		/// A store whose wallet bills its users in the currency given ("USD", "EUR", "GBP"...).
		public StoreServer(string currency)
		{
			this.currency = currency;
		}

		/// Adds an item to the catalogue (before Start): its presentation key and prices as currency, price pairs.
		public void AddOffer(string presentationKey, params string[] currencyPrices)
		{
			Offer offer = new Offer { Id = catalogue.Count + 1, Key = presentationKey };
			for (int i = 0; i + 1 < currencyPrices.Length; i += 2)
				offer.Prices[currencyPrices[i]] = currencyPrices[i + 1];
			catalogue.Add(offer);
		}

		protected override string ContentType { get { return "application/json"; } }

		protected override string Answer(HttpListenerRequest request, string body)
		{
			string path = request.Url.AbsolutePath;
			if (path == "/offers/imagicka")
				return Offers();
			if (path.StartsWith("/sandbox/wallet/"))
				path = path.Substring("/sandbox".Length);
			switch (path)
			{
				case "/wallet/steamwallet/userinfo":
					return User(request.QueryString["steamid"]) == null ? Error("unknown user") : Ok("currency", currency);
				case "/wallet/owneditems":
					return OwnedItems(User(request.QueryString["userid"]));
				case "/wallet/steamwallet/inittxn":
					return StartTransaction(body);
				case "/wallet/steamwallet/finalizetxn":
					return FinalizeTransaction(body);
			}
			return null;
		}

		/// The Steam stand-in's user with that id (the only user this wallet knows), else null.
		static Steam User(string steamId)
		{
			Steam steam = Steam.Running;
			return steam != null && steam.User.GetSteamID().ToString() == steamId ? steam : null;
		}

		string Offers()
		{
			List<object> offers = new List<object>();
			foreach (Offer offer in catalogue)
			{
				offers.Add(new Dictionary<string, object> {
					{ "id", offer.Id }, { "metadata", new Dictionary<string, object> { { "presentationKey", offer.Key } } }, { "prices", offer.Prices } });
			}
			return Ok("offers", offers);
		}

		string OwnedItems(Steam user)
		{
			if (user == null)
				return Error("unknown user");
			List<object> items = new List<object>();
			List<KeyValuePair<string, ulong>> mine;
			if (owned.TryGetValue(user.User.GetSteamID().AsUInt64, out mine))
			{
				foreach (KeyValuePair<string, ulong> item in mine)
					items.Add(new Dictionary<string, object> { { "itemType", item.Key }, { "instanceId", item.Value } });
			}
			return Ok("items", items);
		}

		// {"steamid", "appid", "language", "offers": [{"id", "description"}]}: the order is opened and Steam asks
		// the user to authorize it; the game hears the answer from Steam.
		string StartTransaction(string body)
		{
			using (JsonDocument json = JsonDocument.Parse(body))
			{
				JsonElement root = json.RootElement;
				Steam user = User(root.GetProperty("steamid").GetString());
				if (user == null)
					return Error("unknown user");
				Order order = new Order { User = user.User.GetSteamID().AsUInt64, Offers = new List<Offer>() };
				foreach (JsonElement wanted in root.GetProperty("offers").EnumerateArray())
				{
					Offer offer = catalogue.Find(o => o.Id == wanted.GetProperty("id").GetInt32());
					if (offer == null || !offer.Prices.ContainsKey(currency))
						return Error("offer " + wanted.GetProperty("id") + " is not sold in " + currency);
					order.Offers.Add(offer);
				}
				if (order.Offers.Count == 0)
					return Error("no offers");
				ulong id;
				lock (orders)
				{
					id = ++lastOrder;
					orders[id] = order;
				}
				if (listenedTo != user)
				{
					listenedTo = user;
					user.User.MicroTxnAuthorizationResponse += Authorization;
				}
				user.User.RequestAuthorization((uint)root.GetProperty("appid").GetDouble(), id);
				return Ok("orderid", id);
			}
		}

		void Authorization(MicroTxnAuthorizationResponse response)
		{
			lock (orders)
			{
				Order order;
				if (response.Authorized != 0 && orders.TryGetValue(response.OrderID, out order))
					order.Authorized = true;
			}
		}

		// {"appid", "orderid", "universe", "receiver"}: only an order the user authorized at Steam is paid; its
		// items are then the user's.
		string FinalizeTransaction(string body)
		{
			using (JsonDocument json = JsonDocument.Parse(body))
			{
				JsonElement root = json.RootElement;
				Order order;
				lock (orders)
				{
					if (!orders.TryGetValue((ulong)root.GetProperty("orderid").GetDouble(), out order) || order.Finalized
						|| order.User.ToString() != root.GetProperty("receiver").GetString())
						return Error("unknown order");
					if (!order.Authorized)
						return Error("not authorized");
					order.Finalized = true;
				}
				List<KeyValuePair<string, ulong>> mine;
				if (!owned.TryGetValue(order.User, out mine))
					owned[order.User] = mine = new List<KeyValuePair<string, ulong>>();
				List<object> items = new List<object>();
				foreach (Offer offer in order.Offers)
				{
					mine.Add(new KeyValuePair<string, ulong>(offer.Key, ++lastInstance));
					items.Add(new Dictionary<string, object> { { "itemtype", offer.Key }, { "instanceid", lastInstance } });
				}
				return Ok("items", items);
			}
		}

		static string Ok(string key, object value)
		{
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "result", "OK" }, { key, value } });
		}

		static string Error(string message)
		{
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "result", "Failure" }, { "message", message } });
		}
	}
}
