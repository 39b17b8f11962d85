using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MagickaServer.Client;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	public ProfileTests()
	{
		Engine.RethrowExceptions = true;
	}

	static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "iMagicka-profile-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// Runs frames until the condition holds; bounded in real time, as some answers come from other threads.
	static void Until(Func<bool> condition, float seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < end, "condition not met in time");
			Engine.Step();
		}
	}

	static T Field<T>(object target, string name)
	{
		return (T)GameData.Get(target, name);
	}

	static GameObject Find(GameObject root, string name)
	{
		return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
	}

	/// Clicks a button as a player: only a shown button can be clicked.
	static void Click(GameObject button)
	{
		Assert.True(button.activeInHierarchy, button.name + " is not shown");
		UICamera.Click(button);
	}

	static IBuddy NewBuddy(string nick)
	{
		return Buddy.CreateBuddy(new AccountId(Guid.NewGuid()), nick, false, false, null);
	}

	/// An address on this machine where nothing answers yet.
	static string FreeUrl()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port;
	}

	[Fact]
	public void ProfileKeepsProgressAcrossRestart()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		IProfile profile = Services.LocalProfile;
		Assert.True(profile.IsUnlocked(GameData.StartLevel));
		int money = profile.Money;
		IBuddy friend = NewBuddy("Friend"), jerk = NewBuddy("Jerk");

		profile.UnlockItem(GameData.ProfileRobe);
		profile.ActivateEquip(GameData.ProfileRobe);
		profile.UnlockItem(GameData.DlcPack);
		profile.AddConsumable(GameData.ProfileCharm, 3);
		profile.ActivateUseItem(GameData.ProfileCharm);
		profile.ConsumeItem(GameData.ProfileCharm);
		profile.Money += 250;
		profile.SetLevelStarNumber(GameData.StartLevel, 2, false);
		profile.VisitLevel(GameData.StartLevel);
		profile.GetAdditionalData().SetGuiVisitationFlag(ProfileBoolData.GuiVisitationFlag.Shop, true);
		profile.AddToFriends(friend);
		profile.AddToBlacklist(jerk);
		profile.ChangeBuddyNick("TwelveLetter");
		Engine.Step();
		Assert.False(profile.UnsavedChanges);

		Boot.Start(folder);
		profile = Services.LocalProfile;
		Assert.True(profile.IsUnlocked(GameData.ProfileRobe));
		Assert.True(profile.IsEquipActive(EquipableItem.ItemType.Robe, GameData.ProfileRobe));
		Assert.True(profile.IsUnlocked(GameData.DlcStaff));
		Assert.Contains(GameData.ProfileCharm, profile.GetActiveUseItems());
		Assert.Equal(2, GameData.ProfileCharm.ConsumeCount);
		Assert.Equal(money + 250, profile.Money);
		Assert.Equal(2, SceneId.StarNumberForState(profile.GetLevelState(GameData.StartLevel), false));
		Assert.Equal(SceneId.ItemState.Old, profile.GetLevelState(GameData.StartLevel) & SceneId.ItemState.Old);
		Assert.True(profile.GetAdditionalData().GetGuiVisitationFlag(ProfileBoolData.GuiVisitationFlag.Shop));
		Assert.False(profile.GetAdditionalData().GetGuiVisitationFlag(ProfileBoolData.GuiVisitationFlag.Spellbook));
		Assert.Equal(new[] { "Friend" }, profile.GetFriendlyBuddies().Where(b => b.Id == friend.Id).Select(b => b.Nick));
		Assert.Contains(profile.GetBlacklistedBuddies(), b => b.Id == jerk.Id);
		Assert.Equal("TwelveLette", profile.Buddy.Nick);
	}

	[Fact]
	public void CorruptProfileFile_ShowsMessageAndStartsAnew()
	{
		string folder = NewFolder();
		File.WriteAllBytes(Path.Combine(folder, "Profile"), Encoding.UTF8.GetBytes("not a profile at all, just some text"));
		Boot.Start(folder);

		MessageGui window = Field<MessageGui>(Services.MessageHandler, "_messageWindow");
		Assert.Equal(Services.TextFetcher.Fetch("Profile_FileCorrupted"), Field<UILabel>(window, "_text").text);
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.StartLevel));
	}

	[Fact]
	public void PeerAndServerBytes_RebuildRemoteProfiles_AndTamperedExportIsRefused()
	{
		Boot.Start(NewFolder());
		IProfile profile = Services.LocalProfile;
		profile.UnlockItem(GameData.ProfileRobe);
		profile.ActivateEquip(GameData.ProfileRobe);
		profile.ChangeBuddyNick("Remote");
		profile.SetLevelClearCount(GameData.StartLevel, 3);
		profile.Difficulty = DifficultySetting.Hard;

		IPeerProfile peer = Profile.CreateRemotePeerProfile(profile.PeerSerialize());
		Assert.Equal("Remote", peer.Buddy.Nick);
		Assert.Equal(profile.GetActiveEquips().OrderBy(i => i.name), peer.GetActiveEquips().OrderBy(i => i.name));
		Assert.True(peer.IsEquipActive(EquipableItem.ItemType.Robe, GameData.ProfileRobe));

		IServerProfile server = Profile.CreateRemoteServerProfile(profile.ServerSerialize());
		Assert.Equal(profile.UnlockedLevels().OrderBy(s => s.name), server.UnlockedLevels().OrderBy(s => s.name));
		Assert.Equal(3, SceneId.ClearCountForState(server.GetLevelState(GameData.StartLevel)));
		Assert.Equal(DifficultySetting.Hard, server.Difficulty);
		Assert.Equal(GameData.StartLevel, server.StartLevel);

		string export = profile.Base64Encode(ProfileSerializeMode.Full);
		Assert.Equal(ProfileOverwriteMode.Confirm, profile.ShouldOverwrite(export));
		char[] tampered = export.ToCharArray();
		tampered[10] = tampered[10] == 'A' ? 'B' : 'A';
		Assert.Equal(ProfileOverwriteMode.Error, profile.ShouldOverwrite(new string(tampered)));
	}

	/// Logs in through the cloud window: types the account and clicks Login.
	static void CloudLogin(string email, string password)
	{
		CloudCheckGui check = UnityEngine.Object.FindObjectOfType<CloudCheckGui>();
		Assert.Equal(ProfileClouder.Status.LoggingIn, Services.ProfileClouder.CurrentStatus);
		UICamera.Click(Field<UIInput>(check, "_username").gameObject);
		UICamera.Type(email);
		UICamera.Click(Field<UIInput>(check, "_password").gameObject);
		UICamera.Type(password);
		Click(Find(check.gameObject, "Login"));
	}

	[Fact]
	public void CloudSave_UpAndDown()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		Services.PlayerAccount.Register("wizard@example.com", "secret", "Wiz", Region.International);
		Until(() => Services.PlayerAccount.Status == AccountStatus.Done);
		Services.PlayerAccount.Logout();
		Services.LocalProfile.Money = 4321;

		bool? cloudOn = null;
		Services.ProfileClouder.EnableCloud(r => cloudOn = r);
		CloudLogin("wizard@example.com", "secret");
		GuiCloudIndicator indicator = UnityEngine.Object.FindObjectOfType<GuiCloudIndicator>();
		Until(() => indicator.CurrentIndicatorMode == GuiCloudIndicator.IndicatorMode.Success);
		Assert.True(cloudOn);
		Assert.Equal(ProfileClouder.Status.Active, Services.ProfileClouder.CurrentStatus);
		Engine.Step();
		UILabel status = Find(GameObject.Find("MainMenu"), "CloudStatus").GetComponent<UILabel>();
		Assert.Equal(Services.TextFetcher.Fetch("Clouding_LoggedInAs", "wizard@example.com"), status.text);

		// The same account on a machine without the local profile: the cloud profile comes back down.
		File.Delete(Path.Combine(folder, "Profile"));
		Boot.Start(folder);
		Assert.NotEqual(4321, Services.LocalProfile.Money);
		Services.ProfileClouder.EnableCloud(null);
		CloudLogin("wizard@example.com", "secret");
		Until(() => UnityEngine.Object.FindObjectsOfType<CloudCheckGui>().Any(c => Find(c.gameObject, "UseCloud").activeInHierarchy));
		Click(Find(UnityEngine.Object.FindObjectOfType<CloudCheckGui>().gameObject, "UseCloud"));
		Until(() => !Services.ProfileClouder.JobInProgress);
		Assert.Equal(4321, Services.LocalProfile.Money);
	}

	[Fact]
	public void RawEventTrigger_UnlocksAchievementInProfileAndSteam()
	{
		Boot.Start(NewFolder());
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.RawEventAchievement));
		// The start's level raises the achievement's raw event in its intro.
		Services.LoadScene(GameData.Village);
		Until(() => Services.LocalProfile.IsUnlocked(GameData.RawEventAchievement));
		bool achieved;
		Steamworks.SteamInterface.Stats.GetAchievement(GameData.RawEventAchievement.Id, out achieved);
		Assert.True(achieved);
	}

	static string LastBatch(string file, string containing)
	{
		// The file may be there and still empty while the sending thread writes it.
		Until(() => File.Exists(file) && (File.ReadAllLines(file).LastOrDefault() ?? "").Contains(containing));
		StatsSent();
		return File.ReadAllLines(file).Last();
	}

	// The statistics go on a thread of their own, which takes the entries it sends out of the queue.
	static void StatsSent()
	{
		System.Threading.Thread sending = (System.Threading.Thread)GameData.Get(Services.StatsOwner, "workThread");
		if (sending != null)
			sending.Join();
	}

	[Fact]
	public void Statistics_QueuedSavedAndSentAsJson()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		string sent = Path.Combine(folder, "MagickaServer", "statistics.log");
		Until(() => !((Stats.StatsStore)GameData.Get(Services.StatsOwner, "store")).HasData); // the start's own batch, if any
		StatsSent();
		Services.StatsOwner.SendData(new Stats.KeyValueData("start_tutorial"));
		Engine.Step();
		Assert.True(File.Exists(Path.Combine(folder, "Stats")));
		Assert.False(File.Exists(sent) && File.ReadAllText(sent).Contains("start_tutorial"));

		// Priority data sends the whole queue as one JSON batch.
		Services.StatsOwner.SendData(new Stats.ClearLevelData("Tutorial", true));
		string batch = LastBatch(sent, "level_done");
		Assert.StartsWith("{\"game\":\"imagicka\",\"universe\":\"dev\",\"userid\":\"" + Services.LocalProfile.GetUserId() + "\",\"data\":[", batch);
		Assert.Contains("\"event\":\"start_tutorial\"}", batch);
		Assert.Contains("\"event\":\"level_done\",\"level_name\":\"Tutorial\"}", batch);

		// Quitting queues the session length and saves it; the next start sends it with the next priority data.
		Application.Quit();
		Engine.Step();
		Boot.Start(folder);
		Services.StatsOwner.SendData(new Stats.ClearLevelData("Level2", true));
		batch = LastBatch(sent, "Level2");
		Assert.Contains("\"event\":\"exit_game\",\"session-length\":", batch);
		Assert.DoesNotContain("start_tutorial", batch);
	}

	[Fact]
	public void Leaderboard_KeepsBestAndScoreboardListsEntries()
	{
		// The start's Steam community server names the Steam user (Steam of the tests before ends with their program).
		Application.Quit();
		Engine.Step();
		Environment.SetEnvironmentVariable("IMAGICKA_STEAM_NAME", "Tester");
		try
		{
			Boot.Start(NewFolder());
		}
		finally
		{
			Environment.SetEnvironmentVariable("IMAGICKA_STEAM_NAME", null);
		}
		LeaderboardId board = GameData.Asset<LeaderboardId>("Survival", "_steamId", "survival_" + Guid.NewGuid().ToString("N"));
		Services.Leaderboards.UploadLeaderboards(board, 30);
		Engine.Run(3);
		Services.Leaderboards.UploadLeaderboards(board, 20);
		Engine.Run(3);

		GameObject go = GameData.Child(GameObject.Find("MainMenu"), "Scoreboard");
		GameObject list = GameData.Child(go, "List");
		UIGrid grid = GameData.Child<UIGrid>(list, "Grid");
		GameObject proto = GameData.Child(grid.gameObject, "Entry");
		GameData.Child<UILabel>(proto, "Name");
		GameData.Child<UILabel>(proto, "Score");
		proto.SetActive(false);
		ScoreboardGui scoreboard = GameData.Set(go.AddComponent<ScoreboardGui>(),
			"_loadRoot", GameData.Child(go, "Loading"), "_listRoot", list,
			"_loadSnake", GameData.Child<GuiRotationIndicator>(go, "Snake"), "_errorMsg", GameData.Child(go, "Error"),
			"_listGrid", grid, "_listItemProto", proto, "_scoreboardEntryStr", "Scoreboard_Entry");
		scoreboard.Activate(Services.Leaderboards, board);
		UILabel[] labels = null;
		Until(() => (labels = go.GetComponentsInChildren<UILabel>()).Length > 0);
		Assert.Equal("30", labels.Single(l => l.name == "Score").text);
		Assert.Equal(Services.TextFetcher.Fetch("Scoreboard_Entry", "1", "Tester"), labels.Single(l => l.name == "Name").text);
	}

	[Fact]
	public void Store_ShowsPrices_AndUnpaidPurchaseUnlocksNothing()
	{
		// The start's store server offers the real-money items; Steam never authorizes a payment.
		Boot.Start(NewFolder());
		IStore store = Services.MoneyStore;
		string price;
		Assert.True(store.GetLocalisedItemPrice(GameData.DlcPack, out price));
		Assert.Equal("$2.99", price);

		ItemId[] owned = null;
		store.GetSavedItems((items, error) => owned = items);
		Assert.Empty(owned);

		List<StoreError> results = new List<StoreError>();
		store.PurchaseEvent += (item, error) => results.Add(error);
		store.BuyItem(GameData.DlcPack);
		Until(() => results.Count > 0);
		Assert.Equal(new[] { StoreError.Cancelled }, results);
		store.GetSavedItems((items, error) => owned = items);
		Assert.Empty(owned);
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.DlcPack));
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.DlcStaff));
	}

	[Fact]
	public void FacebookSync_FailsWhenTheServerIsDown()
	{
		Boot.Start(NewFolder());
		string server = Environment.GetEnvironmentVariable("IMAGICKA_FACEBOOK_SERVER");
		Environment.SetEnvironmentVariable("IMAGICKA_FACEBOOK_SERVER", FreeUrl());
		try
		{
			Services.FacebookIntegration.SyncFriends(false);
			Until(() => Services.FacebookIntegration.Result != 0);
			Assert.Equal(-1, Services.FacebookIntegration.Result);
			Assert.Equal("facebook_error_backend", Services.FacebookIntegration.LatestError);
		}
		finally
		{
			Environment.SetEnvironmentVariable("IMAGICKA_FACEBOOK_SERVER", server);
		}
	}
}
