using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EntitiesTests
{
	/// Boots to the main menu (the profile set up as given), then loads a level scene holding the level data and
	/// walkable ground, and runs until the player's wizard stands in it; then ends the intro as a level script does.
	static LocalWizard StartArena(Action<IProfile> profile = null)
	{
		Engine.RethrowExceptions = true;
		LocalWizard wizard = Arena.Start(null, profile);
		Services.WizardInput.StopScriptedMovement();
		return wizard;
	}

	static void ClickWorld(Vector3 world)
	{
		Mouse.At("click", world);
	}

	/// A touch on the world point held for the time.
	static void TapWorld(Vector3 world, float hold)
	{
		Mouse.At("hold", world);
		Engine.Run(hold);
		Program.Act("release");
		Engine.Run(0.5f);
	}

	static void Press(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			Input.PressKey(key);
			Engine.Run(2);
		}
	}

	static Elements[] Stack()
	{
		List<Elements> stack = new List<Elements>();
		foreach (Element element in Services.WizardInput.CurrentStack)
			stack.Add(element.ElementType);
		return stack.ToArray();
	}

	/// An enemy spawned into the running level, as an encounter does.
	static EnemyBase Spawn(float x, float y = 2f, EnemyBase prefab = null)
	{
		EnemyBase enemy = (EnemyBase)UnityEngine.Object.Instantiate(prefab ?? GameData.Goblin, (Vector3)new WorldPosition(x, y), Quaternion.identity);
		Engine.Step();
		return enemy;
	}

	static HitData Hit(Elements element, float damage, HitData.HitMode mode = HitData.HitMode.Normal, Vector3 from = default(Vector3), float pushback = 0f)
	{
		Element e = Services.LogicData.Elements.GetElementForType(element);
		return new HitData(DefaultLogicModifier.Global, from, Element.Combine(damage / e.BaseDamage, e, DefaultLogicModifier.Global), mode, pushback);
	}

	[Fact]
	public void WizardWalksToTapsLoadsElementsFromTheButtonsCastsAtTheTapAndComesBackAfterDeath()
	{
		LocalWizard wizard = StartArena();
		Vector3 start = wizard.transform.position;
		ClickWorld(new Vector3(start.x + 3f, start.y, 0f));
		Engine.Run(2f);
		Assert.InRange(wizard.transform.position.x, start.x + 2.5f, start.x + 3.5f);

		Press(KeyCode.F, KeyCode.R);
		Assert.Empty(Stack());
		Press(KeyCode.Q, KeyCode.F, KeyCode.F, KeyCode.F, KeyCode.F);
		Assert.Equal(new[] { Elements.Water, Elements.Fire, Elements.Fire, Elements.Fire }, Stack());

		Press(KeyCode.R, KeyCode.R, KeyCode.R, KeyCode.F);
		Assert.Equal(new[] { Elements.Water, Elements.Fire }, Stack());
		EnemyBase goblin = Spawn(wizard.transform.position.x + 2f, wizard.transform.position.y);
		TapWorld(goblin.transform.position + Vector3.up, 0.4f);
		Assert.Empty(Stack());
		Assert.True(goblin.GetComponent<StatusableBase>().HasStatus(StatusConditions.Wet));
		Assert.True(((IEntity)goblin).CurrentHealth < 60f, "health " + ((IEntity)goblin).CurrentHealth);

		wizard.GetComponent<KillableBase>().DoHitLogic(null, Hit(Elements.Physical, 5000f));
		Assert.True(wizard.IsDead);
		Assert.True(Boot.RunUntil(() => Services.GetLocalWizard() != null && (LocalWizard)Services.GetLocalWizard() != wizard
			&& Services.State == GlobalState.Level, 10f));
		Assert.False(Services.GetLocalWizard().IsDead);
	}

	[Fact]
	public void HitsScaleByWeaknessAndImmunityShieldsAbsorbPushbackMovesAndDeathFiresTheLevelEvents()
	{
		LocalWizard wizard = StartArena();
		EnemyBase goblin = Spawn(35f);
		IEntity entity = goblin;
		KillableBase killable = goblin.GetComponent<KillableBase>();
		var deaths = new List<IEntity>();
		var kills = new List<IEntity>();
		Services.LevelManager.LevelData.OnDeath += (id, dead, attacker, hit) => deaths.Add(dead);
		Services.LevelManager.LevelData.OnKilledEntity += (id, dead, killer, info) => kills.Add(killer);

		entity.DoHit(null, Hit(Elements.Physical, 10f));
		Assert.Equal(50f, entity.CurrentHealth);
		entity.DoHit(null, Hit(Elements.Earth, 10f));
		Assert.Equal(47.5f, entity.CurrentHealth);
		entity.DoHit(null, Hit(Elements.Thunder, 10f));
		Assert.Equal(47.5f, entity.CurrentHealth);
		entity.DoHit(null, Hit(Elements.Shield, 10f, HitData.HitMode.Spell));
		Assert.Equal(47.5f, entity.CurrentHealth);
		Assert.True(goblin.GetComponent<StatusableBase>().HasStatus(StatusConditions.Shielded));

		float x = goblin.transform.position.x;
		entity.DoHit(null, Hit(Elements.Physical, 7.5f, HitData.HitMode.Normal, goblin.transform.position - Vector3.right, 1f));
		Engine.Run(1.2f);
		Assert.True(goblin.transform.position.x > x + 0.05f, goblin.transform.position.x + " from " + x);
		Assert.Equal(40f, entity.CurrentHealth);
		Assert.Equal(40f / 60f, killable.HealthBar.transform.Find("Bar").localScale.x, 2);

		entity.DoHit(null, Hit(Elements.Fire, 10f));
		Assert.Equal(20f, entity.CurrentHealth);
		entity.DoHit(wizard, Hit(Elements.Physical, 200f));
		Assert.True(goblin.IsDead);
		Assert.Equal(new IEntity[] { goblin }, deaths);
		Assert.Equal(new IEntity[] { wizard }, kills);
		Assert.True(goblin.Graphics.IsDead);
		Assert.True(Boot.RunUntil(() => goblin == null, 3f));
	}

	[Fact]
	public void StatusesTransformCancelBurnAndHalve()
	{
		StartArena();
		EnemyBase goblin = Spawn(35f);
		IEntity entity = goblin;
		StatusableBase statuses = goblin.GetComponent<StatusableBase>();

		entity.DoHit(null, Hit(Elements.Water, 1f));
		Assert.True(statuses.HasStatus(StatusConditions.Wet));
		entity.DoHit(null, Hit(Elements.Cold, 1f));
		Assert.True(statuses.HasStatus(StatusConditions.Frozen));
		Assert.True(statuses.IsFrozen);
		float health = entity.CurrentHealth;
		entity.DoHit(null, Hit(Elements.Fire, 10f));
		Assert.False(statuses.HasStatus(StatusConditions.Frozen) || statuses.HasStatus(StatusConditions.Wet));
		Assert.False(statuses.IsFrozen);
		Assert.Equal(health, entity.CurrentHealth);

		entity.DoHit(null, Hit(Elements.Oil, 1f));
		Assert.True(statuses.HasStatus(StatusConditions.Oiled));
		entity.DoHit(null, Hit(Elements.Fire, 1f));
		Assert.True(statuses.HasStatus(StatusConditions.Burning));
		health = entity.CurrentHealth;
		Engine.Run(2f);
		Assert.True(entity.CurrentHealth <= health - 12f, entity.CurrentHealth + " from " + health);
		Engine.Run(2.5f);
		Assert.False(statuses.HasStatus(StatusConditions.Burning));
		health = entity.CurrentHealth;
		Engine.Run(1f);
		Assert.Equal(health, entity.CurrentHealth);

		entity.DoHit(null, Hit(Elements.Half, 1f));
		Assert.True(statuses.HasStatus(StatusConditions.Halved));
		Assert.Equal(30f, goblin.GetComponent<KillableBase>().MaxHealth);
	}

	[Fact]
	public void EnemyWalksToTheWizardHitsHimAndUnlocksItsBestiaryEntryWhenKilled()
	{
		LocalWizard wizard = StartArena();
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.GoblinItem));
		EnemyBase goblin = Spawn(wizard.transform.position.x + 6f, wizard.transform.position.y);
		Assert.True(Boot.RunUntil(() => ((IEntity)wizard).CurrentHealth < 1000f, 10f));
		Assert.InRange(goblin.transform.position.x - wizard.transform.position.x, -2f, 2f);
		Assert.Equal(990f, ((IEntity)wizard).CurrentHealth);

		goblin.DoHit(wizard, Hit(Elements.Physical, 100f));
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.GoblinItem));
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.KillAchievement));
	}

	[Fact]
	public void ArcherKeepsAwayFromTheWizardAndShootsHim()
	{
		LocalWizard wizard = StartArena();
		EnemyBase archer = Spawn(wizard.transform.position.x + 1.5f, wizard.transform.position.y, GameData.Archer);
		Assert.True(Boot.RunUntil(() => ((IEntity)wizard).CurrentHealth < 1000f, 10f));
		Assert.InRange(archer.transform.position.x - wizard.transform.position.x, 3f, 5f);
		Assert.Equal(992f, ((IEntity)wizard).CurrentHealth);
	}

	[Fact]
	public void ShamanCastsLightningAtTheWizardAndHealsItself()
	{
		LocalWizard wizard = StartArena();
		EnemyBase shaman = Spawn(wizard.transform.position.x + 4f, wizard.transform.position.y, GameData.Shaman);
		shaman.DoHit(wizard, Hit(Elements.Physical, 20f));
		Assert.True(Boot.RunUntil(() => ((IEntity)wizard).CurrentHealth < 1000f && ((IEntity)shaman).CurrentHealth > 20f, 15f),
			((IEntity)wizard).CurrentHealth + " " + ((IEntity)shaman).CurrentHealth);
	}

	[Fact]
	public void KilledEnemyDropsCoinsTheWizardPicksUp()
	{
		LocalWizard wizard = StartArena();
		int money = Services.LocalProfile.Money;
		EnemyBase goblin = Spawn(30f);
		goblin.DoHit(wizard, Hit(Elements.Physical, 100f));
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<MoneyDrop>().Length);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectsOfType<MoneyDrop>().Length == 0, 5f));
		Assert.Equal(money + 30, Services.LocalProfile.Money);
	}

	[Fact]
	public void EquipmentFromTheProfileAddsDamageResistanceSpeedAndPreventsStatusesItsTriggersAndAutocastsFire()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			foreach (ItemIdEquip item in new[] { GameData.FireStaff, GameData.GuardRobe, GameData.SwiftBoots })
			{
				profile.UnlockItem(item);
				profile.ActivateEquip(item);
			}
		});
		var magics = new List<IMagicInfo>();
		Services.LevelManager.LevelData.OnMagic += (id, caster, magic, elements) => { if (id == 77 && caster == (IEntity)wizard) magics.Add(magic); };
		IEntity me = wizard;
		Assert.Equal(1.5f, me.LogicModifier.ElementDamageModifier(Elements.Fire));
		Assert.Equal(1.5f, me.LogicModifier.MoveSpeedModifier());
		Assert.Equal(1500f, wizard.GetComponent<KillableBase>().MaxHealth);
		Assert.NotNull(me.Graphics.GetTransform(BaseGraphics.TransformType.Staff).GetComponentInChildren<ItemStaff>());
		Assert.Equal("GuardRobe", me.Graphics.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
		wizard.UpdateEquips();
		Assert.Equal(1500f, wizard.GetComponent<KillableBase>().MaxHealth);

		EnemyBase goblin = Spawn(30f);
		Element fire = Services.LogicData.Elements.GetElementForType(Elements.Fire);
		goblin.DoHit(wizard, new HitData(me.LogicModifier, wizard.transform.position, Element.Combine(10f, fire, me.LogicModifier), HitData.HitMode.Normal));
		Assert.Equal(30f, ((IEntity)goblin).CurrentHealth);

		me.DoHit(goblin, Hit(Elements.Physical, 100f));
		Assert.Equal(1450f, me.CurrentHealth);
		me.DoHit(goblin, Hit(Elements.Fire, 10f));
		Assert.False(wizard.GetComponent<StatusableBase>().HasStatus(StatusConditions.Burning));

		Vector3 start = wizard.transform.position;
		ClickWorld(start + new Vector3(6f, 0f, 0f));
		Engine.Run(1f);
		Assert.InRange(wizard.transform.position.x - start.x, 4f, 5f);

		Assert.True(Boot.RunUntil(() => magics.Contains(GameData.Heal.Magic), 3f));
	}

	[Fact]
	public void EquipmentScalesDamageByTargetTypeAndDistanceAndAddsStatusesToAttacks()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.UnlockItem(GameData.HunterCharm);
			profile.ActivateEquip(GameData.HunterCharm);
		});
		IEntity me = wizard;
		Element physical = Services.LogicData.Elements.GetElementForType(Elements.Physical);
		EnemyBase near = Spawn(wizard.transform.position.x + 1f, wizard.transform.position.y), far = Spawn(30f, wizard.transform.position.y);
		foreach (EnemyBase goblin in new[] { near, far })
			goblin.DoHit(wizard, new HitData(me.LogicModifier, wizard.transform.position, Element.Combine(10f, physical, me.LogicModifier), HitData.HitMode.Normal));
		Assert.Equal(40f, ((IEntity)near).CurrentHealth);
		Assert.Equal(50f, ((IEntity)far).CurrentHealth);
		Assert.True(near.GetComponent<StatusableBase>().HasStatus(StatusConditions.Wet));
	}

	[Fact]
	public void UseItemButtonCastsItsMagicAndConsumablesRunOut()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.AddConsumable(GameData.HealPotion, 2);
			profile.ActivateUseItem(GameData.HealPotion);
		});
		IEntity me = wizard;
		GameObject button = ((Component)GameData.Get(Services.HudGui.UseItemGui, "_image")).gameObject;
		Assert.True(button.activeInHierarchy);

		me.DoHit(null, Hit(Elements.Physical, 500f));
		UICamera.Click(button);
		Engine.Run(1f);
		Assert.True(me.CurrentHealth > 500f, "health " + me.CurrentHealth);
		Assert.Equal(1, GameData.HealPotion.ConsumeCount);
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.UseItemAchievement));

		Engine.Run(5f);
		UICamera.Click(button);
		Engine.Run(1f);
		Assert.Equal(0, GameData.HealPotion.ConsumeCount);
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.HealPotion));
		Assert.False(button.activeInHierarchy);
	}

	[Fact]
	public void UseItemWheelOpensWithTwoItemsAndUsesThePickedOne()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.AddConsumable(GameData.HealPotion, 2);
			profile.AddConsumable(GameData.FrostScroll, 1);
		});
		EnemyBase goblin = Spawn(wizard.transform.position.x + 1f, wizard.transform.position.y);
		UseItemGui gui = Services.HudGui.UseItemGui;
		UICamera.Click(((Component)GameData.Get(gui, "_image")).gameObject);
		Engine.Run(0.5f);
		Assert.True(gui.IsOpen);
		Transform wheel = gui.transform.Find("Wheel");
		Assert.Equal("1", wheel.GetChild(1).GetComponentInChildren<UILabel>().text);

		UICamera.Click(wheel.GetChild(1).gameObject);
		Engine.Run(1f);
		Assert.Equal(0, GameData.FrostScroll.ConsumeCount);
		Assert.Equal(2, GameData.HealPotion.ConsumeCount);
		Assert.True(((IEntity)goblin).CurrentHealth <= 0f, "goblin " + ((IEntity)goblin).CurrentHealth);
		Assert.False(gui.IsOpen);
	}

	[Fact]
	public void FairyFollowsItsOwnerAndRevivesHimWhenHeDies()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.UnlockItem(GameData.FairyCharm);
			profile.ActivateEquip(GameData.FairyCharm);
		});
		FairyFamiliar fairy = UnityEngine.Object.FindObjectOfType<FairyFamiliar>();
		Assert.NotNull(fairy);
		ClickWorld(wizard.transform.position + new Vector3(6f, 0f, 0f));
		Engine.Run(4f);
		Assert.InRange(fairy.transform.position.x, wizard.transform.position.x - 2f, wizard.transform.position.x + 2f);

		((IEntity)wizard).DoHit(null, Hit(Elements.Physical, 5000f));
		Assert.True(wizard.IsDead);
		Assert.True(Boot.RunUntil(() => !wizard.IsDead, 2.5f));
		Assert.Same(wizard, (LocalWizard)Services.GetLocalWizard());
		Assert.True(((IEntity)wizard).CurrentHealth > 0f);
	}

	[Fact]
	public void DangerousElementHurtsTheWizardInsteadOfLoadingAndADeathPreventingItemKeepsHimAlive()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.UnlockItem(GameData.LifeCharm);
			profile.ActivateEquip(GameData.LifeCharm);
		});
		IEntity me = wizard;
		me.DoHit(null, Hit(Elements.Water, 1f));
		float health = me.CurrentHealth;
		Press(KeyCode.A);
		Assert.Empty(Stack());
		Assert.True(me.CurrentHealth < health, me.CurrentHealth + " from " + health);

		me.DoHit(null, Hit(Elements.Physical, 5000f));
		Assert.False(wizard.IsDead);
		Assert.Equal(1f, me.CurrentHealth);
	}

	[Fact]
	public void EnemyKilledByAnotherEnemyLeavesTheBestiaryLocked()
	{
		StartArena();
		EnemyBase goblin = Spawn(30f), other = Spawn(32f);
		goblin.DoHit(other, Hit(Elements.Physical, 100f));
		Assert.True(goblin.IsDead);
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.GoblinItem));
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.KillAchievement));
	}

	[Fact]
	public void BatFamiliarShootsEnemiesNearItsOwner()
	{
		LocalWizard wizard = StartArena(profile =>
		{
			profile.UnlockItem(GameData.BatCharm);
			profile.ActivateEquip(GameData.BatCharm);
		});
		EnemyBase goblin = Spawn(wizard.transform.position.x + 4f, wizard.transform.position.y);
		Assert.True(Boot.RunUntil(() => ((IEntity)goblin).CurrentHealth < 60f, 5f));
	}

	[Fact]
	public void CastingFamiliarHealsItsHurtOwnerAndShieldFamiliarStrikesNearEnemies()
	{
		LocalWizard wizard = StartArena(profile => profile.ActivateEquip(GameData.CastingCharm));
		IEntity me = wizard;
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CastingFamiliar>());
		me.DoHit(null, Hit(Elements.Physical, 600f));
		float health = me.CurrentHealth;
		Assert.True(Boot.RunUntil(() => me.CurrentHealth > health, 6f));

		wizard = StartArena(profile => profile.ActivateEquip(GameData.ShieldCharm));
		EnemyBase goblin = Spawn(wizard.transform.position.x + 1f, wizard.transform.position.y);
		Assert.True(Boot.RunUntil(() => ((IEntity)goblin).CurrentHealth < 60f, 6f));
	}

	[Fact]
	public void TheTutorialLendsTheWizardItsCharms()
	{
		Boot.Start();
		Services.LoadScene(GameData.Tutorial);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.GetLocalWizard() != null));
		Engine.Run(0.5f);
		IEntity me = Services.GetLocalWizard().ActualEntity;
		EnemyBase goblin = Spawn(me.Position.X + 1f, me.Position.Y);
		goblin.DoHit(me, new HitData(me.LogicModifier, me.Position, Element.Combine(10f, Services.LogicData.Elements.GetElementForType(Elements.Physical), me.LogicModifier), HitData.HitMode.Normal));
		Assert.True(goblin.GetComponent<StatusableBase>().HasStatus(StatusConditions.Wet));
		me.DoHit(goblin, Hit(Elements.Physical, 5000f));
		Assert.False(((LocalWizard)Services.GetLocalWizard()).IsDead);
	}
}
