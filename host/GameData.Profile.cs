// The profile part's data: items the profile keeps (equips, a consumable, a store bundle, the achievements),
// the achievements prefab with one trigger of each kind and the cloud windows.
using UnityEngine;

public static partial class GameData
{
	/// The raw event the raw event achievement waits for: each level's intro timer raises it.
	public const int AchievementRawEventId = 1;

	public static ItemIdEquip ProfileRobe, DlcStaff;
	public static ItemIdUseMagic ProfileCharm;
	public static ItemIdSet DlcPack;
	public static ItemIdAchievement RawEventAchievement, CastMagickAchievement, UseItemAchievement, KillAchievement,
		EncounterAchievement, PassiveAchievement, VillageAchievement;

	static partial void BuildProfile()
	{
		ProfileRobe = Asset<ItemIdEquip>("robe_profile", "_itemPrefab", Prefab<ItemRobe>("robe_profile_prefab", "_robeMaterial", RobeMaterial("robe_profile")));
		DlcStaff = Asset<ItemIdEquip>("staff_dlc", "_itemPrefab", Prefab<ItemStaff>("staff_dlc_prefab"));
		ProfileCharm = Asset<ItemIdUseMagic>("charm_profile", "_consumable", true);
		DlcPack = Asset<ItemIdSet>("dlc_pack", "_dlcBuyable", true, "_dlcStoreNamePdx", "imagicka_dlc_pack",
			"_itemsToUnlock", new ItemId[] { DlcStaff });
		RawEventAchievement = Asset<ItemIdAchievement>("ach_raw_event");
		CastMagickAchievement = Asset<ItemIdAchievement>("ach_cast_thunderbolt");
		UseItemAchievement = Asset<ItemIdAchievement>("ach_use_item");
		KillAchievement = Asset<ItemIdAchievement>("ach_kill_enemy");
		EncounterAchievement = Asset<ItemIdAchievement>("ach_win_encounter");
		PassiveAchievement = Asset<ItemIdAchievement>("ach_passive", "_hidden", true);
		VillageAchievement = Asset<ItemIdAchievement>("ach_village_cleared");
		Items.AddRange(new ItemId[] { ProfileRobe, DlcStaff, ProfileCharm, DlcPack, RawEventAchievement, CastMagickAchievement,
			UseItemAchievement, KillAchievement, EncounterAchievement, PassiveAchievement, VillageAchievement });
	}

	/// The achievements prefab: the listener with one trigger per achievement as children.
	public static AchievementListener AchievementsPrefab()
	{
		AchievementListener listener = Prefab<AchievementListener>("Achievements");
		GameObject go = listener.gameObject;
		Child<AEvent_RawEvent>(go, "RawEvent", "_achievement", RawEventAchievement, "_eventId", AchievementRawEventId);
		EntityMatcher player = Set(new EntityMatcher(), "_entityType", EntityType.Player, "_playerType", EntityMatcher.WizardType.Local);
		Child<AEvent_CastMagic>(go, "CastMagic", "_achievement", CastMagickAchievement, "_caster", player,
			"_magic", Set(new MagicMatcher(), "_magic", Thunderbolt.Magic));
		Child<AEvent_ItemEvent>(go, "ItemEvent", "_achievement", UseItemAchievement, "_itemType", AEvent_ItemEvent.ItemType.UseItem);
		Child<AEvent_KilledEntity>(go, "KilledEntity", "_achievement", KillAchievement, "_killerMatch", player,
			"_death", Set(new DeathMatcher(), "_useAttackMatch", false));
		AEvent_LevelListener encounter = Child<AEvent_LevelListener>(go, "LevelListener", "_achievement", EncounterAchievement);
		Set(encounter, "_listener", Set(encounter.gameObject.AddComponent<EncounterListener>(), "_fireOnStart", false, "_fireOnEnd", true));
		Child<AEvent_PassivePlayer>(go, "PassivePlayer", "_achievement", PassiveAchievement);
		Child<AEvent_StageComplete>(go, "StageComplete", "_achievement", VillageAchievement, "_scenes", new[] { Village });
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
