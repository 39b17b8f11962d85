// The main menu's view: its buttons (each sending its GUI_ message) and the windows it opens.
using UnityEngine;

public static partial class Boot
{
	static partial void BuildMoreMainMenu(MainMenuGui menu)
	{
		GameObject go = menu.gameObject;
		foreach (string button in new[] { "Start", "Quit", "Tavern", "Store", "Options" })
			MenuButton(go, button, "GUI_" + button + "Clicked");

		// First visits: a hint on the store, the tavern button blinking until clicked.
		Transform store = go.transform.Find("Store");
		GameData.Set(store.gameObject.AddComponent<GuiFlaggedHint>(), "_flag", ProfileBoolData.GuiVisitationFlag.Shop,
			"_hintMsg", "hint_shop", "_msgGui", GameData.HintPrefab, "_widgetsToFlash", new UIWidget[] { store.GetComponent<UISprite>() });
		Transform tavern = go.transform.Find("Tavern");
		tavern.GetComponent<UISprite>().color = new Color(0.6f, 0.4f, 0.2f);
		GameData.Set(tavern.gameObject.AddComponent<GuiFlaggedIndicator>(), "_flag", ProfileBoolData.GuiVisitationFlag.Tavern,
			"_colorObjects", new UIWidget[] { tavern.GetComponent<UISprite>() }, "_colorRenderers", new Renderer[0]);

		GameObject debug = GameData.Child(go, "Debug");
		MenuButton(debug, "UnlockAllLevels", "GUI_UnlockAllLevels");
		MenuButton(debug, "ClearProfile", "GUI_ClearProfile");
		MenuButton(debug, "SpecialClearProfile", "GUI_SpecialClearProfile");
		MenuButton(debug, "PhotonLocalhost", "GUI_ChangePhotonAddressLocalhost");
		MenuButton(debug, "PhotonSolvonor", "GUI_ChangePhotonAddressSolvonor");
		MenuButton(debug, "PhotonCustom", "GUI_PhotonCustomAddress");
		MenuButton(debug, "DebugMenu", "GUI_DebugMenu");
		UIInput address = GameData.Child<UIInput>(debug, "PhotonAddress");
		address.label = GameData.Child<UILabel>(address.gameObject, "Label");

		SceneId lastLevel = GameData.EpisodeScenes[GameData.EpisodeScenes.Count - 1];
		GameData.Set(menu,
			"_mainStuffObject", GameData.Child(go, "MainStuff"),
			"_cloudStatusLabel", GameData.Child<UILabel>(go, "CloudStatus"),
			"_debugRoot", debug,
			"_photonCustomAddressInput", address,
			"_itemShopPrefab", GameData.ItemShopPrefab,
			"_optionsPrefab", GameData.OptionsPrefab,
			"_debugMenuPrefab", GameData.DebugMenuPrefab,
			"_debugUnlockLevelsScene", lastLevel,
			"_specialDebugScenes", new[] { lastLevel });
	}

	static void MenuButton(GameObject parent, string name, string function)
	{
		GameObject target = parent.GetComponent<MainMenuGui>() != null ? parent : parent.transform.parent.gameObject;
		GameData.Child<UILabel>(GameData.GuiButton(parent, name, target, function), "Label").text = name;
	}
}
