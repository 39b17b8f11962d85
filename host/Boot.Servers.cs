// The web servers the game talks to, started on this machine once per run (stubs/WebServers), each setting
// pointed at its server unless the setting is given: the store's (IMAGICKA_STORE_SERVER) selling the start's
// real-money items, the Facebook friends server (IMAGICKA_FACEBOOK_SERVER), Steam community's profile pages
// (IMAGICKA_STEAM_COMMUNITY).
using System;
using WebServers;

public static partial class Boot
{
	/// Real-money prices (USD, EUR, GBP) by store name; an item the data marks for sale and this list lacks costs the first.
	static readonly string[][] StorePrices = {
		new[] { "", "1.99", "1.79", "1.49" },
		new[] { "imagicka_gold_1000", "1.99", "1.79", "1.49" },
		new[] { "imagicka_gold_5000", "7.99", "6.99", "5.99" },
		new[] { "imagicka_dlc_pack", "2.99", "2.49", "2.29" },
	};

	/// The game's fake Facebook friends (FacebookIntegration) who registered their game accounts from their own games.
	static readonly string[][] FacebookFriendAccounts = {
		new[] { "100000000000001", "alex@example.com" },
		new[] { "100000000000002", "sam@example.com" },
	};

	static StoreServer store;
	static FacebookServer facebook;
	static SteamCommunity community;

	static void StartServers()
	{
		if (store == null && NotGiven("IMAGICKA_STORE_SERVER"))
		{
			store = new StoreServer("USD");
			foreach (ItemId item in GameData.Items)
			{
				if (!item.DlcBuyable || string.IsNullOrEmpty(item.DlcStoreNamePdx))
					continue;
				string[] prices = Array.Find(StorePrices, p => p[0] == item.DlcStoreNamePdx) ?? StorePrices[0];
				store.AddOffer(item.DlcStoreNamePdx, "USD", prices[1], "EUR", prices[2], "GBP", prices[3]);
			}
			store.Start();
			PointAt(store, "IMAGICKA_STORE_SERVER");
		}
		if (facebook == null && NotGiven("IMAGICKA_FACEBOOK_SERVER"))
		{
			facebook = new FacebookServer();
			foreach (string[] friend in FacebookFriendAccounts)
				facebook.RegisteredElsewhere(friend[0], friend[1]);
			facebook.Start();
			PointAt(facebook, "IMAGICKA_FACEBOOK_SERVER");
		}
		if (community == null && NotGiven("IMAGICKA_STEAM_COMMUNITY"))
		{
			(community = new SteamCommunity()).Start();
			PointAt(community, "IMAGICKA_STEAM_COMMUNITY");
		}
	}

	static bool NotGiven(string setting)
	{
		return string.IsNullOrEmpty(Environment.GetEnvironmentVariable(setting));
	}

	// Points the setting at the server started here.
	static void PointAt(LocalWebServer server, string setting)
	{
		Environment.SetEnvironmentVariable(setting, server.Url);
		Console.WriteLine("[host] " + server.GetType().Name + " at " + server.Url + " (" + setting + ")");
	}
}
