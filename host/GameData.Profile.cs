// The profile part's data: items the profile keeps (equips, a consumable, a store bundle, an achievement),
// the achievements prefab with its triggers and the cloud windows.
using UnityEngine;

public static partial class GameData
{
	public const int AchievementRawEventId = 4201;

	public static ItemIdEquip ProfileRobe, DlcStaff;
	public static ItemIdUse ProfileCharm;
	public static ItemIdSet DlcPack;
	public static ItemIdAchievement RawEventAchievement;
	public static SceneId ProfileLevel;

	static partial void BuildProfile()
	{
		ProfileRobe = Asset<ItemIdEquip>("robe_profile", "_itemPrefab", Prefab<ItemRobe>("robe_profile_prefab"));
		DlcStaff = Asset<ItemIdEquip>("staff_dlc", "_itemPrefab", Prefab<ItemStaff>("staff_dlc_prefab"));
		ProfileCharm = Asset<ItemIdUse>("charm_profile", "_consumable", true);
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

	/// The cloud login/confirm window: login fields and buttons, confirm buttons.
	public static CloudCheckGui CloudCheckPrefab()
	{
		CloudCheckGui gui = Prefab<CloudCheckGui>("CloudCheckGui");
		GameObject go = gui.gameObject;
		Animation animation = go.AddComponent<Animation>();
		GameObject login = Child(go, "Login");
		GameObject confirm = Child(go, "Confirm");
		Set(gui,
			"_window", Child<AnimationActivator>(go, "Window", "_anim", animation),
			"_loginRoot", login,
			"_username", Input(login, "Username"),
			"_password", Input(login, "Password"),
			"_enterEmailLabel", Child<UILabel>(login, "EnterEmail"),
			"_rotator", Child<GuiRotationIndicator>(login, "Rotator"),
			"_confirmRoot", confirm);
		Button(login, "Login", go, "GUI_Login");
		Button(login, "Back", go, "GUI_Back");
		Button(confirm, "UseCloud", go, "GUI_UseCloud");
		Button(confirm, "UseLocal", go, "GUI_UseLocal");
		return gui;
	}

	/// The cloud indicator: one widget whose colour shows the state.
	public static GuiCloudIndicator CloudIndicatorPrefab()
	{
		GuiCloudIndicator indicator = Prefab<GuiCloudIndicator>("GuiCloudIndicator");
		Set(indicator, "_indicator", Child<UISprite>(indicator.gameObject, "Indicator"),
			"_fadeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
		return indicator;
	}

	static UIInput Input(GameObject parent, string name)
	{
		UIInput input = Child<UIInput>(parent, name);
		input.label = Child<UILabel>(input.gameObject, "Label");
		return input;
	}

	static void Button(GameObject parent, string name, GameObject target, string function)
	{
		UIButtonMessage button = Child<UIButtonMessage>(parent, name);
		button.gameObject.AddComponent<BoxCollider>();
		button.target = target;
		button.functionName = function;
	}
}
