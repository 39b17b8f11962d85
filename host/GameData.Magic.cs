// The magic part of the game data: the magic infos (spells and magicks), the magick items that name their
// element combinations and the objects the magics spawn (their own effects are the game's dummy effects).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static BeamSpellInfo BeamSpell;
	public static SpraySpellInfo SpraySpell;
	public static ThunderSpellInfo LightningSpell;
	public static ProjectileSpellInfo ProjectileSpell;
	public static MultiProjectileSpellInfo MultiProjectileSpell;
	public static ExplosionSpellInfo ExplosionSpell, MineExplosionSpell, MeteorExplosionSpell;
	public static MineSpellInfo MineSpell;
	public static WallSpellInfo WallSpell;
	public static SelfCastSpellInfo SelfCastSpell;
	public static WizardSpellData WizardSpellData;

	public static ItemIdMagic Thunderbolt, Explode, Helbite, Scourge, Heal, HelsTouch, Meteor, Rain,
		MeteorShower, Thunderstorm, Nullify, Revive, Summon, Teleport;

	static partial void BuildMagic()
	{
		// The weakness scaling every element uses unless its info has its own.
		if (ElementsData.DefaultModifiers == null)
			Set(ElementsData, "_defaultModifiers", new ElementWeaknessInfo(1f, 2f, 0.25f, 0f));
		// Life heals: its damage is negative, as the heal magick's life damage is.
		Set(Get(ElementsData, "_lifeElement"), "_damage", -1f);

		ExplosionSpell = Asset<ExplosionSpellInfo>("ExplosionSpell");
		Set(Get(ExplosionSpell, "_data"), "_baseDamage", 20f, "_baseRadius", 1.5f);
		MineExplosionSpell = Asset<ExplosionSpellInfo>("MineExplosionSpell", "_isMineExplosion", true);
		Set(Get(MineExplosionSpell, "_data"), "_baseDamage", 40f, "_baseRadius", 1.5f);
		MeteorExplosionSpell = Asset<ExplosionSpellInfo>("MeteorExplosionSpell");
		Set(Get(MeteorExplosionSpell, "_data"), "_baseDamage", 200f, "_baseRadius", 2.5f);

		BeamSpell = Spell<BeamSpellInfo>("BeamSpell", new[] { global::Elements.Life });
		Set(Get(BeamSpell, "_data"), "_baseDamage", 30f);
		SpraySpell = Spell<SpraySpellInfo>("SpraySpell", new[] { global::Elements.Fire }, new[] { global::Elements.Water }, new[] { global::Elements.Cold }, new[] { global::Elements.Steam });
		Set(Get(SpraySpell, "_data"), "_baseDamage", 20f);
		LightningSpell = Spell<ThunderSpellInfo>("LightningSpell", new[] { global::Elements.Thunder });
		Set(Get(LightningSpell, "_data"), "_baseDamage", 25f);
		ProjectileSpell = Spell<ProjectileSpellInfo>("ProjectileSpell", new[] { global::Elements.Earth });
		Set(Get(ProjectileSpell, "_data"), "_baseDamage", 40f, "_ballObject", Ball("MagicBall", true), "_explosion", ExplosionSpell);
		MultiProjectileSpell = Spell<MultiProjectileSpellInfo>("MultiProjectileSpell", new[] { global::Elements.Ice });
		Set(Get(MultiProjectileSpell, "_data"), "_baseDamage", 40f, "_ballObject", Ball("MiniBall", false));
		MineSpell = Spell<MineSpellInfo>("MineSpell", new[] { global::Elements.Shield, global::Elements.Life });
		MagicMine mine = Prefab<MagicMine>("MagicMine");
		mine.gameObject.AddComponent<NetworkView>();
		Set(Get(MineSpell, "_data"), "_explosion", MineExplosionSpell, "_mineObject", mine, "_castDist", 2.5f, "_triggerRadius", 0.5f);
		WallSpell = Spell<WallSpellInfo>("WallSpell", new[] { global::Elements.Shield });
		Set(Get(WallSpell, "_data"), "_baseDamage", 5f, "_baseWall", Wall("MagicWall"), "_solidWall", Wall("SolidWall"));
		SelfCastSpell = Spell<SelfCastSpellInfo>("SelfCastSpell");
		Set(Get(SelfCastSpell, "_data"), "_baseDamage", 30f);

		WizardSpellData = Prefab<WizardSpellData>("WizardSpellData", "_slamDamage", 20f, "_slamExplosionDamage", 40f, "_slamKnockdown", true);
		WizardSpellData.gameObject.AddComponent<Animation>();
		object grab = Get(SpellsData, "_grabSpell");
		Set(grab, "_data", new AnimationClip { name = "Grab" }, "_damageCurve", AnimationCurve.Linear(0f, 0f, 10f, 100f),
			"_grabEffect", Effect("GrabEffect"), "_grabFizzleEffect", QuickEffect("GrabFizzle"));
		Set(Get(grab, "_exploInfo"), "_baseDamage", 30f);

		Thunderbolt = Magick<ThunderboltMagicInfo>("Thunderbolt", 500, global::Elements.Fire, global::Elements.Thunder, global::Elements.Thunder);
		Set(MagicData(Thunderbolt), "_effect", QuickEffect("ThunderboltEffect"));
		Explode = Magick<ExplodeMagicInfo>("Explode", 600, global::Elements.Earth, global::Elements.Earth, global::Elements.Fire);
		Set(MagicData(Explode), "_attackData", new[] { Attack<ExplodeMagic.AttackData>("_baseDamage", 300f, "_damageType", global::Elements.Fire) },
			"_explosionObject", Prefab<MagicExplosion>("MagicExplosion", "_chargeTime", 1f, "_traceRadius", 1.5f, "_fireTracesPerSecond", 0f));
		Helbite = Magick<HelbiteMagicInfo>("Helbite", 600, global::Elements.Cold, global::Elements.Earth, global::Elements.Cold);
		Set(MagicData(Helbite), "_elementDamage", new[] { Attack<SimpleCastMagic.MagicInfo.AttackData>("_element", global::Elements.Cold, "_damage", 150f) });
		Scourge = Magick<ScourgeMagicInfo>("Scourge", 600, global::Elements.Life, global::Elements.Earth, global::Elements.Life);
		Set(MagicData(Scourge), "_elementDamage", new[] { Attack<SimpleCastMagic.MagicInfo.AttackData>("_element", global::Elements.Fire, "_damage", 120f) });
		Heal = Magick<SimpleCastMagicInfo>("Heal", 300, global::Elements.Life, global::Elements.Life, global::Elements.Life);
		Set(MagicData(Heal), "_elementDamage", new[] { Attack<SimpleCastMagic.MagicInfo.AttackData>("_element", global::Elements.Life, "_damage", -200f) });
		HelsTouch = Magick<HelsTouchMagicInfo>("HelsTouch", 500, global::Elements.Life, global::Elements.Cold, global::Elements.Life);
		Set(MagicData(HelsTouch), "_touchPrefab", Prefab<MagicTouch>("MagicTouch"), "_fizzleEffect", QuickEffect("HelsTouchFizzle"));
		Meteor = Magick<MeteorMagicInfo>("Meteor", 1200, global::Elements.Fire, global::Elements.Earth, global::Elements.Fire, global::Elements.Earth);
		MagicMeteor meteor = Prefab<MagicMeteor>("MagicMeteor", "_shadowPrefab", Prefab<ShadowBlob>("MeteorShadow"),
			"_explosionElements", new[] { global::Elements.Fire, global::Elements.Earth }, "_explosion", MeteorExplosionSpell);
		Set(MagicData(Meteor), "_meteorPrefab", meteor);
		Rain = Magick<WeatherMagicInfo>("Rain", 400, global::Elements.Water, global::Elements.Steam);
		DamageWeather rain = Prefab<DamageWeather>("RainWeather", "_weatherEffect", Effect("RainEffect"), "_hitTime", 0.5f,
			"_elementDamage", new[] { Attack<DamageWeather.AttackData>("_element", global::Elements.Water, "_damage", 5f) });
		rain.gameObject.AddComponent<NetworkView>();
		Set(MagicData(Rain), "_lastingTime", 10f, "_weatherPrefab", rain);
		MeteorShower = Magick<WeatherMagicInfo>("MeteorShower", 2500, global::Elements.Earth, global::Elements.Fire, global::Elements.Steam);
		MeteorWeather meteorWeather = Prefab<MeteorWeather>("MeteorWeather", "_meteorPrefab", meteor, "_startEffect", Effect("MeteorShowerEffect"));
		meteorWeather.gameObject.AddComponent<NetworkView>();
		Set(MagicData(MeteorShower), "_weatherPrefab", meteorWeather);
		Thunderstorm = Magick<WeatherMagicInfo>("Thunderstorm", 2000, global::Elements.Fire, global::Elements.Thunder, global::Elements.Fire, global::Elements.Thunder);
		ThunderWeather thunderWeather = Prefab<ThunderWeather>("ThunderWeather", "_startEffect", Effect("ThunderstormEffect"), "_boltEffect", QuickEffect("ThunderstormBolt"));
		thunderWeather.gameObject.AddComponent<NetworkView>();
		Set(MagicData(Thunderstorm), "_weatherPrefab", thunderWeather);
		Nullify = Magick<NullifyMagicInfo>("Nullify", 300, global::Elements.Shield, global::Elements.Earth);
		Set(MagicData(Nullify), "_effect", QuickEffect("NullifyEffect"));
		Revive = Magick<ReviveMagicInfo>("Revive", 400, global::Elements.Life, global::Elements.Shield);
		Set(MagicData(Revive), "_lifePercent", 0.5f, "_invincibleTime", 1f,
			"_successEffect", QuickEffect("ReviveSuccess"), "_failEffect", QuickEffect("ReviveFail"));
		Summon = Magick<SummonMagicInfo>("Summon", 800, global::Elements.Cold, global::Elements.Life, global::Elements.Shield, global::Elements.Cold);
		Set(MagicData(Summon), "_enemyType", SummonedEntity(), "_summonEffect", QuickEffect("SummonEffect"), "_fizzleEffect", QuickEffect("SummonFizzle"));
		Teleport = Magick<TeleportMagicInfo>("Teleport", 500, global::Elements.Thunder, global::Elements.Shield, global::Elements.Thunder);
		Set(MagicData(Teleport), "_effect", QuickEffect("TeleportEffect"));
	}

	/// The magic owner on the LogicData prefab: the archetype spells, the self-cast and grab data.
	public static void SetupMagicOwner(MagicOwner owner)
	{
		Set(owner,
			"_spellsData", SpellsData,
			"_wizardSpellData", WizardSpellData,
			"_selfCastSpell", SelfCastSpell,
			"_spellArchetypes", new ISpellInfo[] { MineSpell, WallSpell, ProjectileSpell, MultiProjectileSpell, LightningSpell, BeamSpell, SpraySpell },
			"_quickArchetypes", new ISpellInfo[] { LightningSpell, BeamSpell, SpraySpell });
	}

	/// The body a walking character shows to the traces of the level and its hazards (mines, walls, bites,
	/// explosions, touches, damage fields): a copy of its collider on the level collision layer.
	public static void LevelCollision(GameObject character, BoxCollider body)
	{
		if (character.layer == (int)UnityLayer.Flying)
			return;
		BoxCollider level = Child<BoxCollider>(character, "LevelCollision");
		level.gameObject.layer = (int)UnityLayer.LevelCollision;
		level.size = body.size;
		level.center = body.center;
	}

	/// The ragdoll that lets the grab spell lift a character: one grabbable limb on the root bone of its mesh,
	/// dropped onto a ground (a trigger) made under the point where it was grabbed.
	public static Ragdoll GrabRagdoll(BaseGraphics graphics)
	{
		GameObject go = graphics.gameObject;
		Transform active = Child(go, "RagdollRoot").transform;
		Transform bone = Child(active.gameObject, "Root").transform;
		bone.localPosition = new Vector3(0f, 0.8f, 0f);
		SkinnedMeshRenderer skin = go.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0];
		skin.bones = new[] { bone };
		RagdollLimbData limb = new RagdollLimbData();
		Set(limb, "_boneName", "Root", "_children", new List<string>(), "_canBeGrabbed", true, "_radius", 0.4f);
		BoxCollider ground = Prefab<BoxCollider>("RagdollGround");
		ground.isTrigger = true;
		ground.size = new Vector3(6f, 0.2f, 6f);
		RagdollData data = Asset<RagdollData>(go.name + "Ragdoll", "_limbData", new List<RagdollLimbData> { limb },
			"_groundPrefab", ground, "_moveSpeed", 8f, "_minimumGrabHeight", 0.5f);
		Ragdoll ragdoll = go.AddComponent<Ragdoll>();
		Set(ragdoll, "_data", data, "_grabPointData", Asset<RagdollGrabPointData>("RagdollGrabPoint"),
			"_skinnedMeshRenderer", skin, "_activeLimbParent", active, "_scaleRoot", go.transform);
		Set(graphics, "_ragdoll", ragdoll);
		return ragdoll;
	}

	static T Spell<T>(string name, params global::Elements[][] enablers) where T : ISpellInfo
	{
		T info = Asset<T>(name);
		ISpellInfo.Enabler[] list = new ISpellInfo.Enabler[enablers.Length];
		for (int i = 0; i < enablers.Length; i++)
		{
			list[i] = new ISpellInfo.Enabler();
			Set(list[i], "_baseElements", enablers[i]);
		}
		Set(info, "_enablers", list);
		Magics.Add(info);
		return info;
	}

	/// A magick: its info and the item naming the elements that cast it, sold for the cost.
	static ItemIdMagic Magick<T>(string name, int cost, params global::Elements[] elements) where T : IMagicInfo
	{
		T info = Asset<T>(name + "Magic");
		Magics.Add(info);
		ItemIdMagic item = Asset<ItemIdMagic>(name, "_elements", elements, "_magic", info, "_cost", cost);
		Items.Add(item);
		return item;
	}

	static object MagicData(ItemIdMagic item)
	{
		return Get(item.Magic, "_data");
	}

	static T Attack<T>(params object[] fields) where T : new()
	{
		T attack = new T();
		Set(attack, fields);
		return attack;
	}

	static BaseEffect Effect(string name)
	{
		return Prefab<DummyEffect>(name);
	}

	static BaseQuickEffect QuickEffect(string name)
	{
		return Prefab<DummyQuickEffect>(name);
	}

	static MagicBall Ball(string name, bool overkill)
	{
		MagicBall ball = Prefab<MagicBall>(name, "_doOverkill", overkill, "_minSpeed", 8f, "_maxSpeed", 16f, "_distance", 12f);
		ball.gameObject.AddComponent<NetworkView>();
		return ball;
	}

	static MagicWall Wall(string name)
	{
		GameObject go = Engine.MarkPrefab(new GameObject(name));
		go.layer = (int)UnityLayer.NonWalkable;
		go.AddComponent<NetworkView>();
		go.AddComponent<SphereCollider>().radius = 0.5f;
		MagicWall wall = go.AddComponent<MagicWall>();
		go.AddComponent<BaseEntity>();
		return wall;
	}

	/// What the summon magick calls up: an undead with health that takes hits.
	static BaseEntity SummonedEntity()
	{
		GameObject go = Engine.MarkPrefab(new GameObject("SummonedUndead"));
		go.AddComponent<NetworkView>();
		go.AddComponent<SphereCollider>().radius = 0.5f;
		Killable killable = go.AddComponent<Killable>();
		Set(Get(killable, "_info"), "_maxHealth", 100f);
		go.AddComponent<KillableEntity>();
		return go.AddComponent<BaseEntity>();
	}
}
