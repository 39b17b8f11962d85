using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// Spells, magicks and elements (J25-J31): the player's wizard casts the magics the MagicOwner made from the
/// game data at targets standing in a level, the loop runs, and the targets' health tells what hit them.
public class MagicTests
{
	// ---------------------------------------------------------------- J25 elements and damage

	[Fact]
	public void ElementsCombineIntoDamageListsThatHitATarget()
	{
		Boot.Start();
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
	public void CombinedElementsCountTheirBasesAndLifeOnlyHealsPure()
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
		Boot.Start();
		Element fire = Services.LogicData.Elements.GetElementForType(Elements.Fire);
		List<QuickElement> damage = Element.Combine(10f / fire.BaseDamage, fire, DefaultLogicModifier.Global);
		Killable weak = Target("Weak", new WorldPosition(2f, 0f), 100f, Elements.Fire);
		Killable strong = Target("Strong", new WorldPosition(4f, 0f), 100f, Elements.None, Elements.Fire);
		foreach (Killable k in new[] { weak, strong })
			k.GetComponent<BaseEntity>().Entity.DoHit(null, new HitData(DefaultLogicModifier.Global, Vector3.zero, damage, HitData.HitMode.Normal, 0f, null));

		Assert.Equal(100f - 10f * fire.WeakMod, weak.Health, 3);
		Assert.Equal(100f - 10f * fire.StrongMod, strong.Health, 3);
	}

	// ---------------------------------------------------------------- helpers

	/// A target as a level places one: an entity with health (and weaknesses) that traces find by its collider.
	static Killable Target(string name, WorldPosition at, float health, Elements weak = Elements.None, Elements strong = Elements.None)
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
		if (weak != Elements.None || strong != Elements.None)
			GameData.Set(GameData.Get(go.AddComponent<Statusable>(), "_info"), "_weak", new[] { weak }, "_strong", new[] { strong });
		go.AddComponent<KillableEntity>();
		go.AddComponent<BaseEntity>();
		go.SetActive(true);
		return killable;
	}
}
