// The entities part of the game data: the player's wizard (its prefab with the entity components, its input and
// graphics, the remote stand-in of a networked wizard), the element buttons with their keys, a goblin enemy with its
// bestiary item and coin loot, equipment with modifiers (the Market sells the staff and robe), the familiars and the
// use items. Built after the effects, which the characters link, and the views (the Market, the equip window).
using UnityEngine;

public static partial class GameData
{
	public static LocalWizard LocalWizardPrefab;
	public static RemoteWizard RemoteWizardPrefab;
	public static WizardInput WizardInputPrefab;
	public static MagicButtons MagicButtonsPrefab;
	public static HealthBar HealthBarPrefab;
	public static HitEffectData CharacterHitEffects;
	public static ItemIdEnemy GoblinItem;
	public static EnemyBase Goblin, Archer, Shaman;
	public static MoneyDrop Coin;
	public static SimpleProjectile Arrow;
	public static ItemIdEquip FireStaff, GuardRobe, SwiftBoots, LifeCharm, HunterCharm, FairyCharm, BatCharm, CastingCharm, ShieldCharm, EquipCharm;
	public static ItemIdUseMagic HealPotion, FrostScroll;

	static readonly string[] AnimationTypes = { "idle", "move", "attack", "cast", "castEnd", "quickcast", "die", "resurrect", "pain", "knockdown", "getup" };

	static partial void BuildEntities()
	{
		StatusRules();
		CharacterHitEffects = Asset<HitEffectData>("CharacterHitEffects", "_invincibilityEffect", Effect("Invincibility"));
		HealthBarPrefab = Prefab<HealthBar>("HealthBar");
		Set(HealthBarPrefab, "_bar", Child(HealthBarPrefab.gameObject, "Bar").transform);

		MagicButtonsPrefab = BuildMagicButtons();
		LocalWizardPrefab = BuildLocalWizard();
		RemoteWizardPrefab = Prefab<RemoteWizard>("RemoteWizard");
		WizardInputPrefab = Prefab<WizardInput>("WizardInput", "_backButtonPrefab", BackButtonPrefab.gameObject,
			"_spawnPosition", new Vector2(0f, 0f),
			"_multiplayerStartOffsets", new[] { Vector2.zero, new Vector2(-1f, 0.5f), new Vector2(-1f, -0.5f), new Vector2(-2f, 0f) });
		WizardInputPrefab.gameObject.AddComponent<CameraFollow>();

		Coin = Prefab<MoneyDrop>("Coin", "_amount", 10, "_flyForce", new Vector3(1f, 4f, 0f), "_yRange", new Vector2(0.5f, 1f));
		Coin.gameObject.AddComponent<NetworkView>();
		GoblinItem = Asset<ItemIdEnemy>("Goblin", "_maxHealth", 60f, "_weak", new[] { global::Elements.Fire }, "_immune", new[] { global::Elements.Thunder });
		Items.Add(GoblinItem);
		Goblin = BuildGoblin();
		Arrow = Prefab<SimpleProjectile>("Arrow", "_speed", 8f, "_lifetime", 1f, "_traceHeight", 0.5f);
		Arrow.gameObject.AddComponent<NetworkView>();
		Archer = BuildArcher();
		Shaman = BuildShaman();

		FireStaff = Equip<ItemStaff>("FireStaff");
		Set(FireStaff.ItemPrefab.gameObject.AddComponent<ElementDamageModifying>(), "_elements", new[] { global::Elements.Fire }, "_damagePercent", 0.5f);
		Set(FireStaff.ItemPrefab.gameObject.AddComponent<EventOnMagicModifying>(), "_eventId", 77);
		Set(FireStaff.ItemPrefab.gameObject.AddComponent<TimeAutocastModifying>(), "_magics", new IMagicInfo[] { Heal.Magic },
			"_invocationElements", new[] { global::Elements.Life }, "_time", 1f, "_chance", 1f);
		GuardRobe = Equip<ItemRobe>("GuardRobe");
		Set(GuardRobe.ItemPrefab, "_robeMaterial", RobeMaterial("GuardRobe"));
		Set(GuardRobe.ItemPrefab.gameObject.AddComponent<ElementResistanceModifying>(), "_elements", new[] { global::Elements.Physical }, "_resistance", 0.5f);
		Set(GuardRobe.ItemPrefab.gameObject.AddComponent<TotalResistanceModifying>(), "_preventStatuses", new[] { StatusConditions.Burning });
		Set(GuardRobe.ItemPrefab.gameObject.AddComponent<MaxHealthModifying>(), "_modifier", 1.5f);
		SwiftBoots = Equip<ItemDummy>("SwiftBoots");
		Set(SwiftBoots.ItemPrefab.gameObject.AddComponent<MovespeedModifying>(), "_speedPercent", 0.5f);
		LifeCharm = Equip<ItemDummy>("LifeCharm");
		LifeCharm.ItemPrefab.gameObject.AddComponent<InvincibilityModifying>();
		HunterCharm = Equip<ItemDummy>("HunterCharm");
		Set(HunterCharm.ItemPrefab.gameObject.AddComponent<EntityTypeDamageModifying>(), "_damagePercent", 1f);
		Set(HunterCharm.ItemPrefab.gameObject.AddComponent<DamageDistanceModifying>(), "_nearDistance", 2f, "_farDistance", 6f, "_farPercent", -0.5f);
		Set(HunterCharm.ItemPrefab.gameObject.AddComponent<AttackStatusInflictModifying>(), "_statuses", new[] { StatusConditions.Wet });
		FairyCharm = Equip<ItemFamiliar>("FairyCharm");
		Set(FairyCharm.ItemPrefab, "_familiarPrefab", BuildFairy());
		BatCharm = Equip<ItemFamiliar>("BatCharm");
		Set(BatCharm.ItemPrefab, "_familiarPrefab", BuildBat());
		CastingCharm = Equip<ItemFamiliar>("CastingCharm");
		Set(CastingCharm.ItemPrefab, "_familiarPrefab", Set(Familiar<CastingFamiliar>("CastingFamiliar"), "_castVar", 0.5f,
			"_magic", Heal.Magic, "_elements", new[] { global::Elements.Life }, "_fireTime", 5f));
		ShieldCharm = Equip<ItemFamiliar>("ShieldCharm");
		Set(ShieldCharm.ItemPrefab, "_familiarPrefab", Set(Familiar<ShieldFamiliar>("ShieldFamiliar"), "_hitElement", global::Elements.Physical,
			"_hitDamage", 10f, "_huntProjectiles", true));
		EquipCharm = Equip<ItemFamiliar>("EquipCharm");
		Set(EquipCharm.ItemPrefab, "_familiarPrefab", Set(Familiar<EquipFamiliar>("EquipFamiliar"), "_equipWindowPrefab", EquipPrefab,
			"_equipButtonPrefab", EquipButtonPrefab, "_changeEffect", QuickEffect("EquipChange"),
			"_tabTypes", new[] { EquipableItem.ItemType.Staff, EquipableItem.ItemType.Robe }, "_tabNames", new[] { "equip_tab_staves", "equip_tab_robes" }));
		// The familiars come with the game (the equipment window's familiar tab); the wizard starts in his boots.
		UnlockedItems.AddRange(new ItemId[] { FairyCharm, BatCharm, CastingCharm, ShieldCharm, EquipCharm });
		StartingItems.Add(SwiftBoots);

		HealPotion = Asset<ItemIdUseMagic>("HealPotion", "_consumable", true, "_cost", 50, "_magic", Heal.Magic,
			"_positionMode", ItemIdUseMagic.PositionMode.None);
		Items.Add(HealPotion);
		FrostScroll = Asset<ItemIdUseMagic>("FrostScroll", "_consumable", true, "_cost", 100, "_magic", Helbite.Magic);
		Items.Add(FrostScroll);
		// The village's lucky charm is a fairy for one level, sold by the Market too.
		Set(OnceCharm.ItemPrefab, "_familiarPrefab", Get(FairyCharm.ItemPrefab, "_familiarPrefab"));

		Market.Shop.AddStaff(FireStaff);
		Market.Shop.AddRobe(GuardRobe);
		Market.Shop.AddUseItem(HealPotion);
		Market.Shop.AddUseItem(FrostScroll);
		Market.Shop.AddUseItem(OnceCharm);
	}

	/// The statuses' rules (how long each lasts, how it slows, what it cancels) and the shields the elements cast.
	static void StatusRules()
	{
		Rule("_wet", StatusConditions.Wet, 10f, 1f, StatusConditions.Burning);
		Rule("_burn", StatusConditions.Burning, 4f, 1f, StatusConditions.Wet, StatusConditions.Cold, StatusConditions.Frozen);
		Set(Get(StatusData, "_burn"), "_updateTime", 0.5f);
		Set(Get(Get(StatusData, "_burn"), "_fireDamage"), "_damage", 2f);
		Rule("_cold", StatusConditions.Cold, 6f, 0.5f, StatusConditions.Burning);
		Rule("_frozen", StatusConditions.Frozen, 3f, 0f, StatusConditions.Burning);
		Rule("_oiled", StatusConditions.Oiled, 10f, 0.8f);
		Rule("_electrified", StatusConditions.Electrified, 0.5f, 1f);
		Rule("_halved", StatusConditions.Halved, 10f, 1f);
		Rule("_immunity", StatusConditions.Immunity, 10f, 1f);
		Rule("_star", StatusConditions.Star, 10f, 1f);
		Rule("_haste", StatusConditions.Haste, 10f, 1.5f);
		foreach (string element in new[] { "fire", "water", "earth", "thunder", "life", "cold", "shield", "ice", "steam" })
			Set(Get(Get(ElementsData, "_" + element + "Element"), "_shieldCastInfo"), "_condition", StatusConditions.Shielded, "_time", 5f);
	}

	static void Rule(string field, StatusConditions condition, float time, float speed, params StatusConditions[] cancels)
	{
		Set(Get(StatusData, field), "_condition", condition, "_time", time, "_speedMultiplier", speed, "_cancels", cancels);
	}

	/// The element buttons under the level camera, with the keys of the PC version.
	static MagicButtons BuildMagicButtons()
	{
		MagicButtons buttons = Prefab<MagicButtons>("MagicButtons", "_clickButtonEffect", QuickEffect("ClickButton"));
		global::Elements[] elements = { global::Elements.Water, global::Elements.Life, global::Elements.Shield, global::Elements.Cold,
			global::Elements.Thunder, global::Elements.Earth, global::Elements.Fire };
		KeyCode[] keys = { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.A, KeyCode.D, KeyCode.F };
		MagicButtons.ElementButton[] list = new MagicButtons.ElementButton[elements.Length];
		for (int i = 0; i < elements.Length; i++)
		{
			GUIButton button = Child<GUIButton>(buttons.gameObject, elements[i].ToString(), "_debugKey", keys[i]);
			Set(button, "_fadeObject", button.gameObject.AddComponent<UISprite>(), "_disabled", Child(buttons.gameObject, elements[i] + "Disabled"));
			button.transform.localPosition = new Vector3(-3f + i, -4f, 1f);
			list[i] = Set(new MagicButtons.ElementButton(), "_button", button, "_element", elements[i]);
		}
		Set(buttons, "_buttons", list, "_secretButtons", new MagicButtons.SecretButton[0]);
		return buttons;
	}

	/// A character's graphics: a model with one clip (no art, so of no length) per animation and variation.
	static ModelGraphics CharacterGraphics(string name)
	{
		ModelGraphics graphics = Prefab<ModelGraphics>(name);
		Animation animation = graphics.gameObject.AddComponent<Animation>();
		object animations = Get(graphics, "_animations");
		foreach (string type in AnimationTypes)
		{
			ModelGraphics.AnimationVariation[] variations = new ModelGraphics.AnimationVariation[4];
			for (int i = 0; i < variations.Length; i++)
			{
				AnimationClip clip = new AnimationClip { name = type + i };
				animation.AddClip(clip, clip.name);
				variations[i] = Set(new ModelGraphics.AnimationVariation(), "_name", clip.name, "_sounds", new ModelGraphics.AnimationVariation.SoundTime[0]);
			}
			Set(animations, "_" + type, Set(new ModelGraphics.AnimationData(), "_variations", variations));
		}
		SkinnedMeshRenderer skin = Child<SkinnedMeshRenderer>(graphics.gameObject, "Mesh");
		skin.sharedMaterial = new Material(Shader.Find("Diffuse"));
		skin.bones = new[] { Child(graphics.gameObject, "Spine").transform };
		Set(graphics, "_deathEffect", DeathEffect, "_gibDeathEffect", GibDeath, "_shadowBlob", ShadowBlob,
			"_staffTransform", Child(skin.bones[0].gameObject, "Hand").transform);
		return graphics;
	}

	/// A character's object; its entity component goes first, as its Awake sets up what the others read.
	static GameObject Character(string name, UnityLayer layer)
	{
		GameObject go = Engine.MarkPrefab(new GameObject(name));
		go.layer = (int)layer;
		go.AddComponent<NetworkView>();
		return go;
	}

	/// The entity components a walking character carries.
	static void CharacterParts(GameObject go, float health, float speed, global::Elements weak = global::Elements.None,
		global::Elements strong = global::Elements.None, global::Elements immune = global::Elements.None)
	{
		go.AddComponent<BaseEntity>();
		go.AddComponent<Positionable>();
		Set(Get(go.AddComponent<Moveable>(), "_info"), "_speed", speed, "_runSpeed", speed * 2f);
		Set(Get(go.AddComponent<Killable>(), "_info"), "_maxHealth", health, "_hitNumbers", HitNumbers, "_healthBar", HealthBarPrefab,
			"_hitEffects", CharacterHitEffects,
			"_pain", true, "_knockdown", true, "_canResurrect", go.layer == (int)UnityLayer.Player);
		Set(Get(go.AddComponent<Statusable>(), "_info"), "_weak", new[] { weak }, "_strong", new[] { strong }, "_immune", new[] { immune });
		go.AddComponent<MagicVars>();
		go.AddComponent<EquipableBase>();
		go.AddComponent<Rigidbody>().useGravity = false;
		BoxCollider body = go.AddComponent<BoxCollider>();
		body.size = new Vector3(0.8f, 1.6f, 0.8f);
		body.center = new Vector3(0f, 0.8f, 0f);
		LevelCollision(go, body);
	}

	static LocalWizard BuildLocalWizard()
	{
		GameObject go = Character("LocalWizard", UnityLayer.Player);
		PlayerData data = Asset<PlayerData>("PlayerData", "_graphics", CharacterGraphics("WizardGraphics"), "_hitFlashEffect", HitFlash);
		LocalWizard wizard = Set(go.AddComponent<LocalWizard>(), "_data", data, "_reviveHintPrefab", Prefab<Transform>("ReviveHint").gameObject);
		CharacterParts(go, 1000f, 3f);
		return wizard;
	}

	static EnemyBase BuildGoblin()
	{
		GameObject go = Character("GoblinEnemy", UnityLayer.Enemy);
		EnemyBase enemy = Set(go.AddComponent<EnemyBase>(), "_baseGraphics", CharacterGraphics("GoblinGraphics"), "_enemyItem", GoblinItem);
		GrabRagdoll(enemy.GraphicsPrefab);
		CharacterParts(go, 60f, 2f, global::Elements.Fire, global::Elements.Earth, global::Elements.Thunder);
		go.AddComponent<BehaviorableBase>();
		Set(go.AddComponent<IdleAction>(), "_idleTimeMin", 0.2f, "_idleTimeMax", 0.4f);
		Set(go.AddComponent<WalkTowardsTargetAction>(), "_walkTimeMin", 1f, "_walkTimeMax", 1f, "_offsetRadius", 0f, "_preference", 4f);
		NormalAttackAction attack = go.AddComponent<NormalAttackAction>();
		Set(attack, "_priority", 1, "_attackDistance", 1.2f, "_damageRadius", 0.6f, "_attackTraceOffset", new Vector2(-0.6f, 0f),
			"_attackData", new[] { new NormalAttackAction.AttackData() });
		Set(go.AddComponent<Droppable>(), "_items", new[] { Set(new Droppable.Data(), "_item", Coin, "_minNum", 3, "_maxNum", 3) });
		return enemy;
	}

	/// A goblin that keeps its distance and shoots arrows.
	static EnemyBase BuildArcher()
	{
		GameObject go = Character("GoblinArcher", UnityLayer.Enemy);
		EnemyBase enemy = Set(go.AddComponent<EnemyBase>(), "_baseGraphics", CharacterGraphics("ArcherGraphics"), "_enemyItem", GoblinItem);
		CharacterParts(go, 40f, 2f, global::Elements.Fire);
		go.AddComponent<BehaviorableBase>();
		Set(go.AddComponent<IdleAction>(), "_idleTimeMin", 0.2f, "_idleTimeMax", 0.4f);
		Set(go.AddComponent<KeepAwayAction>(), "_walkTimeMin", 1f, "_walkTimeMax", 1f, "_wantedDistance", 4f, "_preference", 4f);
		Set(go.AddComponent<RangedAttackAction>(), "_priority", 1, "_minAttackDistance", 3f, "_maxAttackDistance", 8f,
			"_projectilePrefab", Arrow, "_hasCooldown", true, "_attackData", new[] { Set(new RangedAttackAction.AttackData(), "_baseDamage", 8f) });
		Set(go.AddComponent<Droppable>(), "_items", new[] { Set(new Droppable.Data(), "_item", Coin, "_minNum", 2, "_maxNum", 2) });
		return enemy;
	}

	/// A goblin that casts lightning at the wizard and heals itself.
	static EnemyBase BuildShaman()
	{
		GameObject go = Character("GoblinShaman", UnityLayer.Enemy);
		EnemyBase enemy = Set(go.AddComponent<EnemyBase>(), "_baseGraphics", CharacterGraphics("ShamanGraphics"), "_enemyItem", GoblinItem);
		CharacterParts(go, 40f, 2f, global::Elements.Fire);
		go.AddComponent<BehaviorableBase>();
		Set(go.AddComponent<IdleAction>(), "_idleTimeMin", 0.2f, "_idleTimeMax", 0.4f);
		MagicAttackAction.MagicAttack lightning = Set(new MagicAttackAction.MagicAttack(), "_magic", LightningSpell,
			"_elements", new[] { global::Elements.Thunder }, "_maxFireTime", 0.5f);
		Set(go.AddComponent<MagicAttackAction>(), "_magicChoices", new[] { lightning }, "_maxRange", 8f, "_preference", 2f,
			"_hasCooldown", true, "_cooldownTime", 2f);
		Set(go.AddComponent<SelfCastAction>(), "_selfCastSpell", Heal.Magic, "_elements", new[] { global::Elements.Life });
		Set(go.AddComponent<Droppable>(), "_items", new[] { Set(new Droppable.Data(), "_item", Coin, "_minNum", 2, "_maxNum", 2) });
		return enemy;
	}

	static FairyFamiliar BuildFairy()
	{
		return Set(Familiar<FairyFamiliar>("Fairy"), "_magicToCast", Revive.Magic, "_castDelay", 1f);
	}

	static ProjectileFamiliar BuildBat()
	{
		return Set(Familiar<ProjectileFamiliar>("Bat"), "_projectilePrefab", Arrow, "_attackData", new[] { new ProjectileFamiliar.AttackData() });
	}

	/// The material a robe gives the wizard's body (no art: a plain one named after the robe).
	public static Material RobeMaterial(string name)
	{
		return new Material(Shader.Find("Diffuse")) { name = name };
	}

	/// A familiar that flies beside its owner: its graphics, health and body.
	static T Familiar<T>(string name) where T : FlyingFamiliar
	{
		GameObject go = Character(name, UnityLayer.Flying);
		T familiar = Set(go.AddComponent<T>(), "_graphics", CharacterGraphics(name + "Graphics"));
		go.AddComponent<BaseEntity>();
		Set(Get(go.AddComponent<Killable>(), "_info"), "_maxHealth", 50f);
		go.AddComponent<SphereCollider>().radius = 0.2f;
		return familiar;
	}

	/// A piece of equipment: its item and the equipable prefab carrying its modifiers.
	static ItemIdEquip Equip<T>(string name) where T : EquipableItem
	{
		T prefab = Prefab<T>(name + "Equip");
		ItemIdEquip item = Asset<ItemIdEquip>(name, "_itemPrefab", prefab, "_cost", 100);
		Items.Add(item);
		return item;
	}
}
