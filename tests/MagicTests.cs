using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// Spells, magicks and elements: the player's wizard casts the magics the MagicOwner made from the
/// game data at targets standing in a level, the loop runs, and the targets' health tells what hit them.
public class MagicTests
{
	// ---------------------------------------------------------------- elements and damage

	[Fact]
	public void ElementsCombineIntoDamageListsThatHitATarget()
	{
		StartArena();
		ElementOwner owner = Services.LogicData.Elements;
		List<Element> stack = owner.GetElementsForTypes(new[] { Elements.Fire, Elements.Fire, Elements.Water });
		List<QuickElement> damage = Element.Combine(10f, stack, DefaultLogicModifier.Global);

		Assert.Equal(2, damage.Count);
		Assert.Equal(Elements.Fire, damage[0].ElementType);
		Assert.Equal(2, damage[0].Count);
		float fire = 10f * Mathf.Sqrt(2f) * owner.GetElementForType(Elements.Fire).BaseDamage;
		float water = 10f * owner.GetElementForType(Elements.Water).BaseDamage;
		Assert.Equal(fire, damage[0].Damage, 3);
		Assert.Equal(water, damage[1].Damage, 3);

		Killable target = Target("Dummy", new WorldPosition(2f, 0f), 100f);
		target.GetComponent<BaseEntity>().Entity.DoHit(null, new HitData(DefaultLogicModifier.Global, Vector3.zero, damage, HitData.HitMode.Normal, 0f, null));
		Assert.Equal(100f - fire - water, target.Health, 3);
	}

	[Fact]
	public void CombinedElementsCountTheirBasesAndLifeCountsOnlyAloneOrWithShield()
	{
		Boot.Start();
		ElementOwner owner = Services.LogicData.Elements;
		float fireBase = owner.GetElementForType(Elements.Fire).BaseDamage;

		// Steam is made of water and fire: a fire beside it adds only the part beyond what the steam holds.
		List<QuickElement> steamFire = Element.Combine(1f, owner.GetElementsForTypes(new[] { Elements.Steam, Elements.Fire }), DefaultLogicModifier.Global);
		Assert.Equal(fireBase * (Mathf.Sqrt(2f) - 1f), steamFire[1].Damage, 4);

		// Life deals its damage only alone or with shield.
		Assert.NotEqual(0f, Element.Combine(1f, owner.GetElementsForTypes(new[] { Elements.Life, Elements.Shield }), DefaultLogicModifier.Global)[0].Damage);
		Assert.Equal(0f, Element.Combine(1f, owner.GetElementsForTypes(new[] { Elements.Life, Elements.Fire }), DefaultLogicModifier.Global)[0].Damage);
	}

	[Fact]
	public void WeakTargetsTakeMoreAndStrongOnesLess()
	{
		StartArena();
		Element fire = Services.LogicData.Elements.GetElementForType(Elements.Fire);
		List<QuickElement> damage = Element.Combine(10f / fire.BaseDamage, fire, DefaultLogicModifier.Global);
		Killable weak = Target("Weak", new WorldPosition(2f, 0f), 100f, Elements.Fire);
		Killable strong = Target("Strong", new WorldPosition(4f, 0f), 100f, Elements.None, Elements.Fire);
		foreach (Killable k in new[] { weak, strong })
			k.GetComponent<BaseEntity>().Entity.DoHit(null, new HitData(DefaultLogicModifier.Global, Vector3.zero, damage, HitData.HitMode.Normal, 0f, null));

		Assert.Equal(100f - 10f * fire.WeakMod, weak.Health, 3);
		Assert.Equal(100f - 10f * fire.StrongMod, strong.Health, 3);
	}

	// ---------------------------------------------------------------- streams

	[Fact]
	public void StreamsHitEntitiesOnTheirLineWhileHeld()
	{
		IEntity wizard = StartArena();
		// Life makes the beam (its own damage cancelled by the fire); it stops at the first entity on its line.
		Killable near = Target("Near", Ahead(wizard, 3f), 1000f);
		Killable far = Target("Far", Ahead(wizard, 6f), 1000f);
		Cast(Magic(GameData.BeamSpell), wizard, Ahead(wizard, 6f), 1f, Elements.Life, Elements.Fire);
		Assert.True(near.Health < 1000f);
		Assert.Equal(1000f, far.Health);

		// Lightning hits everything along its line; the spray reaches only what is near.
		float[] before = { near.Health, far.Health };
		Cast(Magic(GameData.LightningSpell), wizard, Ahead(wizard, 6f), 1f, Elements.Thunder);
		Assert.True(near.Health < before[0]);
		Assert.Equal(before[0] - near.Health, before[1] - far.Health, 2);

		before = new[] { near.Health, far.Health };
		Cast(Magic(GameData.SpraySpell), wizard, Ahead(wizard, 6f), 1f, Elements.Water);
		Assert.True(near.Health < before[0]);
		Assert.Equal(before[1], far.Health);
	}

	[Fact]
	public void ThePlayersElementKeysCancelOppositesAndAHeldTapCastsTheArchetypeSpell()
	{
		IEntity wizard = StartArena();
		Killable target = Target("Target", Ahead(wizard, 2f), 1000f);

		// Fire then cold: opposites cancel, nothing is left to cast and the tap walks the wizard.
		foreach (KeyCode key in new[] { KeyCode.F, KeyCode.R })
		{
			Input.PressKey(key);
			Engine.Step();
		}
		WorldPosition start = wizard.Position;
		Mouse.At("click", target.transform.position);
		Engine.Run(0.5f);
		Assert.Equal(1000f, target.Health);
		Assert.NotEqual(start, wizard.Position);

		// Water alone is the spray's: held on the target, it hits it.
		Input.PressKey(KeyCode.Q);
		Engine.Step();
		Mouse.At("hold", target.transform.position);
		Engine.Run(1f);
		Program.Act("release");
		Engine.Run(0.5f);
		Assert.True(target.Health < 1000f);
	}

	// ---------------------------------------------------------------- projectiles and explosions

	[Fact]
	public void ChargedProjectileFliesAndExplodesAndSpreadShotsSplit()
	{
		IEntity wizard = StartArena();
		Killable hit = Target("Hit", Ahead(wizard, 4f), 5000f);
		Killable beside = Target("Beside", Ahead(wizard, 4.5f, 1f), 5000f);
		Killable away = Target("Away", Ahead(wizard, 4f, 5f), 5000f);
		Cast(Magic(GameData.ProjectileSpell), wizard, Ahead(wizard, 4f), 1f, Elements.Earth, Elements.Fire);
		Assert.Equal(1, All<MagicBall>().Length);
		Engine.Run(1f);
		Assert.Empty(All<MagicBall>());
		Assert.True(hit.Health < beside.Health && beside.Health < 5000f);
		Assert.Equal(5000f, away.Health);

		float before = hit.Health;
		Cast(Magic(GameData.MultiProjectileSpell), wizard, Ahead(wizard, 4f), 3f, Elements.Ice);
		Assert.Equal(4, All<MagicBall>().Length);
		Engine.Run(1f);
		Assert.True(hit.Health < before);
	}

	// ---------------------------------------------------------------- mines and walls

	[Fact]
	public void MinesArmAndExplodeOnContactAndWallsBlockAndDecay()
	{
		IEntity wizard = StartArena();
		Cast(Magic(GameData.MineSpell), wizard, Ahead(wizard, 0f, 3f), 0f, Elements.Shield, Elements.Life, Elements.Fire);
		MagicMine[] mines = All<MagicMine>();
		Assert.Equal(4, mines.Length);
		Killable walker = Target("Walker", Ahead(wizard, 8f, 3f), 1000f);
		Engine.Run(1f);
		walker.transform.position = mines[0].Position;
		Engine.Run(0.2f);
		// Each mine that went off (the one stepped on and those near enough to the walker) hit it once:
		// shield and fire, the life cancelled.
		int exploded = 4 - All<MagicMine>().Length;
		Assert.True(exploded >= 1);
		Assert.Equal(1000f - exploded * 2f * 40f, walker.Health, 2);

		// Walls hurt what stands in them, take the projectile meant for what is behind them, and wear away.
		Killable behind = Target("Behind", Ahead(wizard, -6f), 1000f);
		Cast(Magic(GameData.WallSpell), wizard, Ahead(wizard, -3f), 0f, Elements.Shield, Elements.Fire);
		MagicWall[] walls = All<MagicWall>();
		Assert.Equal(4, walls.Length);
		Killable inWall = Target("InWall", walls[0].transform.position, 1000f);
		Engine.Run(1f);
		Assert.True(inWall.Health < 1000f);
		UnityEngine.Object.Destroy(inWall.gameObject);
		Cast(Magic(GameData.ProjectileSpell), wizard, Ahead(wizard, -6f), 0.5f, Elements.Earth, Elements.Water);
		Engine.Run(2f);
		Assert.Equal(1000f, behind.Health);
		Assert.True(All<MagicWall>().Length < 4);
		Engine.Run(20f);
		Assert.Empty(All<MagicWall>());
	}

	[Fact]
	public void EachCasterKeepsAtMostTheMaxMinesAndWalls()
	{
		IEntity wizard = StartArena();
		for (int i = 0; i < 5; i++)
		{
			Cast(Magic(GameData.MineSpell), wizard, Ahead(wizard, 0f, 3f), 0f, Elements.Shield, Elements.Life);
			Cast(Magic(GameData.WallSpell), wizard, Ahead(wizard, -3f), 0f, Elements.Shield);
		}
		Engine.Step();
		Assert.Equal(Services.LogicData.MaxMines, All<MagicMine>().Length);
		Assert.Equal(Services.LogicData.MaxWalls, All<MagicWall>().Length);
	}

	// ---------------------------------------------------------------- self-cast and grab

	[Fact]
	public void SelfCastHitsOnlyTheCastersOwnWizard()
	{
		IEntity wizard = StartArena();
		IMagic selfCast = Services.LogicData.Magics.SelfCastSpell;
		Vector3 onWizard = new WorldPosition(wizard.Position.X, wizard.Position.Y + 0.35f);
		Assert.False(selfCast.CanInvoke(wizard, Ahead(wizard, 3f), Stack(Elements.Fire)));
		Assert.True(selfCast.CanInvoke(wizard, onWizard, Stack(Elements.Fire)));

		float health = wizard.CurrentHealth;
		Assert.Equal(MagicContinueMode.Succeeded, Cast(selfCast, wizard, onWizard, 0f, Elements.Fire, Elements.Fire).mode);
		Assert.Equal(health - 30f * Mathf.Sqrt(2f), wizard.CurrentHealth, 2);
	}

	[Fact]
	public void GrabLiftsAnEnemyAndSlamsItDown()
	{
		IEntity wizard = StartArena();
		GrabSpell grab = (GrabSpell)Services.LogicData.Magics.GrabSpell;
		List<Element> physical = Stack(Elements.Physical);
		Assert.Equal(MagicContinueMode.None, grab.Invoke(wizard, Ahead(wizard, 3f), physical).mode);

		EnemyBase goblin = (EnemyBase)UnityEngine.Object.Instantiate(GameData.Goblin, (Vector3)Ahead(wizard, 3f), Quaternion.identity);
		Engine.Run(0.2f);
		IEntity enemy = goblin;
		float health = enemy.CurrentHealth;
		Vector3 at = enemy.Position.ToHeight(0.8f);
		IMagic.InvokationData data = grab.Invoke(wizard, at, physical);
		Assert.Equal(MagicContinueMode.Continue, data.mode);
		Assert.True(goblin.IsGrabbed);

		// Lift it: while held it stays up, above where it stood.
		float feet = goblin.transform.position.y;
		for (int i = 0; i < 30; i++)
		{
			Engine.Step();
			Assert.True(grab.Update(wizard, at + Vector3.up, data));
		}
		Assert.True(goblin.transform.position.y > feet + 1.5f);

		// Drag it down onto the ground: it lands, the slam hurts it and the grab ends.
		bool holding = true;
		for (int i = 0; i < 30 && holding; i++)
		{
			Engine.Step();
			holding = grab.Update(wizard, at - Vector3.up, data);
		}
		Assert.False(holding);
		grab.Stop(wizard, data);
		Assert.True(enemy.CurrentHealth < health);
		Assert.False(goblin.IsGrabbed);
	}

	// ---------------------------------------------------------------- offensive magicks

	[Fact]
	public void TargetedMagicksStrikeAfterTheirCastingTime()
	{
		IEntity wizard = StartArena();
		Killable near = Target("Near", Ahead(wizard, 2f), 1000f);
		Killable far = Target("Far", Ahead(wizard, 5f), 1000f);

		// Thunderbolt: the nearest grounded entity around the caster.
		Cast(Magick(GameData.Thunderbolt), wizard, Ahead(wizard, 2f), 0f);
		Assert.Equal(300f, near.Health, 2);
		Assert.Equal(1000f, far.Health);

		// Explode: an explosion charges at an entity and blasts its surroundings.
		Cast(Magick(GameData.Explode), wizard, Ahead(wizard, 2f), 0f);
		Assert.Single(All<MagicExplosion>());
		Engine.Run(1.5f);
		Assert.Empty(All<MagicExplosion>());
		Assert.Equal(700f, far.Health, 2);

		// Meteor: falls on a networked entity (here the wizard) and explodes there.
		float before = wizard.CurrentHealth;
		Cast(Magick(GameData.Meteor), wizard, Ahead(wizard, 2f), 0f);
		Assert.Single(All<MagicMeteor>());
		Engine.Run(2f);
		Assert.Empty(All<MagicMeteor>());
		Assert.True(wizard.CurrentHealth < before);

		// Hel's touch: strikes spread over the level; whoever stands under one is halved.
		Cast(Magick(GameData.HelsTouch), wizard, Ahead(wizard, 2f), 0f);
		MagicTouch[] touches = All<MagicTouch>();
		Assert.Equal(5, touches.Length);
		Killable struck = Target("Struck", touches[0].transform.position, 1000f, statuses: true);
		// Cast again at once (as an item does) while the strikes are coming: it fizzles.
		Magick(GameData.HelsTouch).QuickInvoke(IMagic.MakeQuickInvokation(wizard, wizard.Position, Stack()));
		Assert.Equal(5, All<MagicTouch>().Length);
		Engine.Run(5f);
		Assert.Empty(All<MagicTouch>());
		Assert.Equal(500f, struck.MaxHealth, 2);
		Assert.Equal(500f - Services.LogicData.Elements.GetElementForType(Elements.Half).BaseDamage, struck.Health, 2);
	}

	[Fact]
	public void AreaMagicksHitAroundTheCasterOrEveryone()
	{
		IEntity wizard = StartArena();
		Killable near = Target("Near", Ahead(wizard, 2f), 1000f);
		Killable far = Target("Far", Ahead(wizard, 6f), 1000f);

		Cast(Magick(GameData.Helbite), wizard, wizard.Position, 0f);
		Assert.Equal(850f, near.Health, 2);
		Assert.Equal(1000f, far.Health);

		float wizardHealth = wizard.CurrentHealth;
		Cast(Magick(GameData.Scourge), wizard, wizard.Position, 0f);
		Assert.Equal(730f, near.Health, 2);
		Assert.Equal(880f, far.Health, 2);
		Assert.Equal(wizardHealth, wizard.CurrentHealth);

		wizard.DoHit(null, new HitData(DefaultLogicModifier.Global, Vector3.zero,
			Element.Combine(300f, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f, null));
		wizardHealth = wizard.CurrentHealth;
		Cast(Magick(GameData.Heal), wizard, wizard.Position, 0f);
		Assert.Equal(wizardHealth + 200f, wizard.CurrentHealth, 2);

		// Rain falls on every entity each hit time until it is over; a new weather replaces it.
		float before = near.Health;
		Cast(Magick(GameData.Rain), wizard, wizard.Position, 0f);
		Assert.Single(All<DamageWeather>());
		Engine.Run(2f);
		Assert.True(near.Health < before);
		Cast(Magick(GameData.Thunderstorm), wizard, wizard.Position, 0f);
		Engine.Step();
		Assert.Empty(All<DamageWeather>());
		Assert.Single(All<ThunderWeather>());
	}

	// The magicks the Market sells load from the element keys (no opposed pair, at most four, steam made last)
	// and a tap casts them.
	[Fact]
	public void TheMarketsMagicksCastFromTheirElementKeys()
	{
		Engine.RethrowExceptions = true;
		Arena.Start(null, profile =>
		{
			foreach (ItemId magick in GameData.Market.Shop.GetMagics())
				profile.UnlockItem(magick);
		});
		Services.WizardInput.StopScriptedMovement();
		IEntity wizard = Services.GetLocalWizard().ActualEntity;
		Killable target = Target("Target", Ahead(wizard, 2f), 1000f);

		CastByKeys(GameData.Thunderbolt, target.transform.position);
		Assert.Equal(300f, target.Health, 2);
		CastByKeys(GameData.Thunderstorm, target.transform.position);
		Assert.Single(All<ThunderWeather>());
		// Rain makes the wizard wet: thunder would hurt him now, so the other weathers come after.
		CastByKeys(GameData.Rain, target.transform.position);
		Assert.Single(All<DamageWeather>());
		// The rain hurts the wizard too; life tapped on him heals him.
		float health = wizard.CurrentHealth;
		Input.PressKey(KeyCode.W);
		Engine.Step();
		Input.ClickMouse(ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition(new WorldPosition(wizard.Position.X, wizard.Position.Y + 0.35f))));
		Engine.Run(0.5f);
		Assert.True(wizard.CurrentHealth > health, wizard.CurrentHealth + " from " + health);
		CastByKeys(GameData.MeteorShower, target.transform.position);
		Assert.Single(All<MeteorWeather>());
	}

	static readonly Dictionary<Elements, KeyCode> Keys = new Dictionary<Elements, KeyCode> { { Elements.Water, KeyCode.Q },
		{ Elements.Life, KeyCode.W }, { Elements.Shield, KeyCode.E }, { Elements.Cold, KeyCode.R }, { Elements.Thunder, KeyCode.A },
		{ Elements.Earth, KeyCode.D }, { Elements.Fire, KeyCode.F } };

	/// Presses the keys of the magick's elements (steam as water and fire), then taps the point.
	static void CastByKeys(ItemIdMagic magick, Vector3 at)
	{
		for (int i = 0; i < magick.NumElements; i++)
			foreach (KeyCode key in magick.GetElement(i) == Elements.Steam ? new[] { KeyCode.Q, KeyCode.F } : new[] { Keys[magick.GetElement(i)] })
			{
				Input.PressKey(key);
				Engine.Run(0.2f);
			}
		Input.ClickMouse(ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition(at)));
		Engine.Run(4f);
	}

	// ---------------------------------------------------------------- utility magicks

	[Fact]
	public void NullifyReviveSummonAndTeleport()
	{
		IEntity wizard = StartArena();
		// Nullify takes away the walls and mines.
		Cast(Magic(GameData.WallSpell), wizard, Ahead(wizard, -3f), 0f, Elements.Shield);
		Cast(Magic(GameData.MineSpell), wizard, Ahead(wizard, 0f, 3f), 0f, Elements.Shield, Elements.Life);
		Cast(Magick(GameData.Nullify), wizard, wizard.Position, 0f);
		Engine.Step();
		Assert.Empty(All<MagicWall>());
		Assert.Empty(All<MagicMine>());

		// Summon calls up an entity (outside an encounter, nothing limits it).
		int entities = All<BaseEntity>().Length;
		Cast(Magick(GameData.Summon), wizard, wizard.Position, 0f);
		Engine.Step();
		Assert.Equal(entities + 1, All<BaseEntity>().Length);

		// Teleport moves the wizard to the point and crushes the weak entity standing there.
		WorldPosition start = wizard.Position;
		Killable weak = Target("Weak", Ahead(wizard, 4f, 1f), 50f);
		Cast(Magick(GameData.Teleport), wizard, Ahead(wizard, 4f, 1f), 0f);
		Engine.Step();
		Assert.Equal(4f, wizard.Position.X - start.X, 2);
		Assert.True(weak.Health <= 0f);

		wizard.DoHit(null, new HitData(DefaultLogicModifier.Global, Vector3.zero,
			Element.Combine(5000f, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f, null));
		Assert.True(wizard.IsDead);
		// Revive cast without a caster (as a familiar or an item does) raises the nearest dead player.
		Magick(GameData.Revive).QuickInvoke(IMagic.MakeQuickInvokation(null, wizard.Position, Stack()));
		Engine.Step();
		Assert.False(wizard.IsDead);
		Assert.Equal(500f, wizard.CurrentHealth, 2);
	}

	// ---------------------------------------------------------------- helpers

	/// Boots, loads a level scene (level data and walkable ground) and runs until the player's wizard stands in it,
	/// out of the level's intro; returns the wizard, the caster of every test.
	static IEntity StartArena()
	{
		Engine.RethrowExceptions = true;
		LocalWizard wizard = Arena.Start();
		Services.WizardInput.StopScriptedMovement();
		return ((IWizard)wizard).ActualEntity;
	}

	static IMagic Magic(IMagicInfo info)
	{
		return Services.LogicData.Magics.GetMagicForInfo(info);
	}

	static IMagic Magick(ItemIdMagic item)
	{
		return Services.LogicData.Magics.ComboForMagic(item).Result;
	}

	static List<Element> Stack(params Elements[] types)
	{
		return Services.LogicData.Elements.GetElementsForTypes(types);
	}

	/// Casts as the player's input does: Invoke at the point; while the magic goes on, one Update a frame (held
	/// for the given time unless the magic always runs to its end), then Stop.
	static IMagic.InvokationData Cast(IMagic magic, IEntity caster, Vector3 at, float hold, params Elements[] elements)
	{
		IMagic.InvokationData data = magic.Invoke(caster, at, Stack(elements));
		if (data.mode != MagicContinueMode.Continue && data.mode != MagicContinueMode.AlwaysContinue)
			return data;
		for (float t = 0f; ; t += Engine.FrameTime)
		{
			Engine.Step();
			data.dt = Time.deltaTime;
			if (data.mode != MagicContinueMode.AlwaysContinue && t >= hold || !magic.Update(caster, at, data))
			{
				magic.Stop(caster, data);
				return data;
			}
		}
	}

	static T[] All<T>() where T : UnityEngine.Object
	{
		return Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(T)), o => (T)o);
	}

	static WorldPosition Ahead(IEntity caster, float x, float y = 0f)
	{
		return new WorldPosition(caster.Position.X + x, caster.Position.Y + y);
	}

	/// A target as a level places one: an entity with health (and statuses, weaknesses) that traces find by its collider.
	static Killable Target(string name, WorldPosition at, float health, Elements weak = Elements.None, Elements strong = Elements.None, bool statuses = false)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = at;
		go.AddComponent<NetworkView>();
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(1f, 2f, 1f);
		box.center = new Vector3(0f, 1f, 0f);
		Killable killable = go.AddComponent<Killable>();
		GameData.Set(GameData.Get(killable, "_info"), "_maxHealth", health, "_hitCooldownTime", 0f);
		if (statuses || weak != Elements.None || strong != Elements.None)
			GameData.Set(GameData.Get(go.AddComponent<Statusable>(), "_info"), "_weak", new[] { weak }, "_strong", new[] { strong });
		go.AddComponent<KillableEntity>();
		go.AddComponent<BaseEntity>();
		go.SetActive(true);
		return killable;
	}
}
