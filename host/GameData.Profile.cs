// The profile part's data: items the profile keeps (equips, a consumable, a store bundle, an achievement),
// the achievements prefab with its triggers and the cloud windows.
using UnityEngine;

public static partial class GameData
{
	public const int AchievementRawEventId = 4201;

	public static ItemIdEquip ProfileRobe, DlcStaff;
	public static ItemIdUseMagic ProfileCharm;
	public static ItemIdSet DlcPack;
	public static ItemIdAchievement RawEventAchievement;
	public static SceneId ProfileLevel;

	static partial void BuildProfile()
	{
		ProfileRobe = Asset<ItemIdEquip>("robe_profile", "_itemPrefab", Prefab<ItemRobe>("robe_profile_prefab"));
		DlcStaff = Asset<ItemIdEquip>("staff_dlc", "_itemPrefab", Prefab<ItemStaff>("staff_dlc_prefab"));
		ProfileCharm = Asset<ItemIdUseMagic>("charm_profile", "_consumable", true);
		DlcPack = Asset<ItemIdSet>("dlc_pack", "_dlcBuyable", true, "_dlcStoreNamePdx", "imagicka_dlc_pack",
			"_itemsToUnlock", new ItemId[] { DlcStaff });
		RawEventAchievement = Asset<ItemIdAchievement>("ach_raw_event");
		Items.AddRange(new ItemId[] { ProfileRobe, DlcStaff, ProfileCharm, DlcPack, RawEventAchievement });

		ProfileLevel = Scene("ProfileLevel", true);
		AdditionalScenes.Add(ProfileLevel);
	}

	/// The achievements prefab: the listener with one trigger per achievement as children.
	public static AchievementListener AchievementsPrefab()
	{
		AchievementListener listener = Prefab<AchievementListener>("Achievements");
		Child<AEvent_RawEvent>(listener.gameObject, "RawEvent",
			"_achievement", RawEventAchievement, "_eventId", AchievementRawEventId);
		return listener;
	}

	/// The cloud login/confirm window with its login and confirm buttons.
	public static CloudCheckGui CloudCheckPrefab()
	{
		CloudCheckGui gui = Prefab<CloudCheckGui>("CloudCheckGui");
		GameObject go = gui.gameObject;
		// The window animation listens to no level event (the window lives in the menus).
		GameObject window = Child(go, "window");
		Set(gui, "_window", Set(window.AddComponent<AnimationActivator>(), "_anim", window.AddComponent<Animation>()));
		Wire(gui, 0);
		Button((GameObject)Get(gui, "_loginRoot"), "Login", go, "GUI_Login");
		Button((GameObject)Get(gui, "_loginRoot"), "Back", go, "GUI_Back");
		Button((GameObject)Get(gui, "_confirmRoot"), "UseCloud", go, "GUI_UseCloud");
		Button((GameObject)Get(gui, "_confirmRoot"), "UseLocal", go, "GUI_UseLocal");
		return gui;
	}

	/// The cloud indicator: one widget whose colour shows the state, fading out.
	public static GuiCloudIndicator CloudIndicatorPrefab()
	{
		return View<GuiCloudIndicator>("GuiCloudIndicator", "_fadeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
	}

	static void Button(GameObject parent, string name, GameObject target, string function)
	{
		UIButtonMessage button = Child<UIButtonMessage>(parent, name);
		button.gameObject.AddComponent<BoxCollider>();
		button.target = target;
		button.functionName = function;
	}
}
