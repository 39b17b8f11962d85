// The entities part of the game data: the player's wizard (its prefab with the entity components, its input and
// graphics, the remote stand-in of a networked wizard), the element buttons with their keys, a goblin enemy with its
// bestiary item and coin loot, equipment with modifiers, a fairy familiar and a use item. Built after the effects,
// which the characters link.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static LocalWizard LocalWizardPrefab;
	public static RemoteWizard RemoteWizardPrefab;
	public static WizardInput WizardInputPrefab;
	public static MagicButtons MagicButtonsPrefab;
	public static HealthBar HealthBarPrefab;
	public static ItemIdEnemy GoblinItem;
	public static EnemyBase Goblin;
	public static MoneyDrop Coin;
	public static ItemIdEquip FireStaff, GuardRobe, SwiftBoots, FairyCharm;
	public static ItemIdUseMagic HealPotion;

	static readonly string[] AnimationTypes = { "idle", "move", "attack", "cast", "castEnd", "quickcast", "die", "resurrect", "pain", "knockdown", "getup" };

	static partial void BuildEntities()
	{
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
		GoblinItem = Asset<ItemIdEnemy>("Goblin", "_maxHealth", 60f, "_weak", new[] { global::Elements.Fire });
		Items.Add(GoblinItem);
		Goblin = BuildGoblin();

		FireStaff = Equip<ItemDummy>("FireStaff");
		Set(FireStaff.ItemPrefab.gameObject.AddComponent<ElementDamageModifying>(), "_elements", new[] { global::Elements.Fire }, "_damagePercent", 0.5f);
		GuardRobe = Equip<ItemDummy>("GuardRobe");
		Set(GuardRobe.ItemPrefab.gameObject.AddComponent<ElementResistanceModifying>(), "_elements", new[] { global::Elements.Physical }, "_resistance", 0.5f);
		Set(GuardRobe.ItemPrefab.gameObject.AddComponent<TotalResistanceModifying>(), "_preventStatuses", new[] { StatusConditions.Burning });
		SwiftBoots = Equip<ItemDummy>("SwiftBoots");
		Set(SwiftBoots.ItemPrefab.gameObject.AddComponent<MovespeedModifying>(), "_speedPercent", 0.5f);
		FairyCharm = Equip<ItemFamiliar>("FairyCharm");
		Set(FairyCharm.ItemPrefab, "_familiarPrefab", BuildFairy());

		HealPotion = Asset<ItemIdUseMagic>("HealPotion", "_consumable", true, "_cost", 50, "_magic", Heal.Magic,
			"_positionMode", ItemIdUseMagic.PositionMode.None);
		Items.Add(HealPotion);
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
			button.gameObject.AddComponent<UISprite>();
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
		Set(graphics, "_deathEffect", DeathEffect, "_gibDeathEffect", GibDeath, "_shadowBlob", ShadowBlob);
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
	static void CharacterParts(GameObject go, float health, float speed, params global::Elements[] weak)
	{
		go.AddComponent<BaseEntity>();
		go.AddComponent<Positionable>();
		Set(Get(go.AddComponent<Moveable>(), "_info"), "_speed", speed, "_runSpeed", speed * 2f);
		Set(Get(go.AddComponent<Killable>(), "_info"), "_maxHealth", health, "_hitNumbers", HitNumbers, "_healthBar", HealthBarPrefab,
			"_pain", true, "_knockdown", true, "_canResurrect", go.layer == (int)UnityLayer.Player);
		Set(Get(go.AddComponent<Statusable>(), "_info"), "_weak", weak);
		go.AddComponent<MagicVars>();
		go.AddComponent<EquipableBase>();
		go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<SphereCollider>().radius = 0.4f;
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
		CharacterParts(go, 60f, 2f, global::Elements.Fire);
		go.AddComponent<BehaviorableBase>();
		Set(go.AddComponent<IdleAction>(), "_idleTimeMin", 0.2f, "_idleTimeMax", 0.4f);
		Set(go.AddComponent<WalkTowardsTargetAction>(), "_walkTimeMin", 1f, "_walkTimeMax", 1f, "_offsetRadius", 0f, "_preference", 4f);
		NormalAttackAction attack = go.AddComponent<NormalAttackAction>();
		Set(attack, "_priority", 1, "_attackDistance", 1.5f, "_damageRadius", 0.5f, "_attackTraceOffset", new Vector2(0.5f, 0f),
			"_attackData", new[] { new NormalAttackAction.AttackData() });
		Set(go.AddComponent<Droppable>(), "_items", new[] { Set(new Droppable.Data(), "_item", Coin, "_minNum", 3, "_maxNum", 3) });
		return enemy;
	}

	static FairyFamiliar BuildFairy()
	{
		GameObject go = Character("Fairy", UnityLayer.Flying);
		FairyFamiliar fairy = Set(go.AddComponent<FairyFamiliar>(), "_graphics", CharacterGraphics("FairyGraphics"), "_magicToCast", Revive.Magic,
			"_castDelay", 1f);
		go.AddComponent<BaseEntity>();
		Set(Get(go.AddComponent<Killable>(), "_info"), "_maxHealth", 50f);
		go.AddComponent<SphereCollider>().radius = 0.2f;
		return fairy;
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
