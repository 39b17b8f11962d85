/*
 * A flying familiar that watches for the nearest opposing entity near its owner and shoots a
 * projectile at it on a cooldown. Awake turns the designer damage entries into combined element
 * data once. Each fixed tick, DoFixedUpdate counts down fireTimer and, when a target is in range,
 * calls DoFire, which starts the attack animation and arms a delayed shot. After _fireCycleTime
 * the shot is released through FireProjectile, which spawns the projectile via
 * RangedProjectileBase.MakeProjectile and excludes the familiar itself from its hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileFamiliar : FlyingFamiliar 
{
    [Serializable]
	public class AttackData
	{
		#region Designer values
		[SerializeField]
		float _baseDamage = 10.0f;
		[SerializeField]
		Elements _damageType = Elements.Physical;
		#endregion
		public float BaseDamage { get { return _baseDamage; } }
		public Elements DamageType { get { return _damageType; } }
	}

	#region Designer values
	[SerializeField]
	float _maxEnemyDist = 5.0f;
	[SerializeField]
	float _fireTime = 2.0f;
	[SerializeField]
	float _fireCycleTime = 0.25f;
	[SerializeField]
	Vector3 _spawnOffset = Vector3.zero;
	[SerializeField]
	RangedProjectileBase _projectilePrefab;
	[SerializeField]
	AttackData[] _attackData;
	#endregion

	List<QuickElement> damageData;
	float fireTimer;
	Vector3 wantedTarget;
	float fireUpdateTimer;
	bool isFiring;

	protected override void Awake()
	{
		base.Awake();
		List<Element> elements = new List<Element>(_attackData.Length);
		List<float> scales = new List<float>(_attackData.Length);
		ElementOwner owner = Services.LogicData.Elements;
		for(int i = 0; i < _attackData.Length; ++i)
		{
			Element element = owner.GetElementForType(_attackData[i].DamageType);
			elements.Add(element);
			// The scale is relative to the element's own base damage: a designer value of 10
			// against an element base of 5 gives a scale of 2.
			scales.Add(_attackData[i].BaseDamage / element.BaseDamage);
		}
		damageData = Element.Combine(scales, elements, DefaultLogicModifier.Global);
	}

	public override void Attach(Transform trans)
	{
		base.Attach(trans);
	}

	protected override void Resurrected()
	{
		base.Resurrected();
	}

	void FireProjectile()
	{
		Vector3 spawnOffset = _spawnOffset;
		// Mirrors the horizontal spawn offset with the owner's graphics, so a flipped owner
		// (negative x scale) spawns the shot on the other side.
		spawnOffset.x *= owner.Graphics.transform.localScale.x;
		RangedProjectileBase rpb = RangedProjectileBase.MakeProjectile(_projectilePrefab, owner, transform.position + spawnOffset, wantedTarget, damageData);
		// Without this the new projectile could hit the familiar that launched it.
		rpb.AddIgnoreEnt(this);
	}

	void DoFire(Vector3 target)
	{
		graphics.PlayAnimation(BaseGraphics.AnimationType.Attack);
		isFiring = true;
		fireUpdateTimer = _fireCycleTime;
		wantedTarget = target;
	}

	protected override void DoFixedUpdate()
	{
		UpdateFlying(1.0f);
		if(owner != null)
		{
			Vector3 ownerPos = owner.Position;
			// Targets the opposite side: an Enemy owner hunts Players, and any other owner type
			// hunts Enemies.
			EntityType ownerType = EntityType.Enemy;
			if(ownerType == owner.Type)
				ownerType = EntityType.Player;

			BaseEntity besneer = BaseEntity.GetClosestOfType(ownerPos, ownerType);
			if(besneer != null)
			{
				Vector3 bzBAH = besneer.transform.position - ownerPos;
				if(bzBAH.sqrMagnitude < _maxEnemyDist * _maxEnemyDist)
				{
					graphics.TurnTo(bzBAH.x);
					// fireTimer starts at 0, so the first shot goes out as soon as the timer has
					// dropped below zero with a target in range.
					if(fireTimer < 0)
					{
						fireTimer = _fireTime;
						DoFire(besneer.transform.position);
					}
				}
			}
			// The timer keeps running down even with no target in range, so a target that enters
			// range after a long idle period is fired on immediately.
			fireTimer -= Time.deltaTime;
		}

		if(isFiring)
		{
			// While the wind-up is running, the familiar keeps facing the locked target position
			// rather than the live enemy.
			float turny = wantedTarget.x - transform.position.x;
			graphics.TurnTo(turny);
			fireUpdateTimer -= Time.deltaTime;
			// The shot leaves _fireCycleTime after the animation starts, for example 0.25 s, and
			// isFiring is cleared so it fires only once per DoFire.
			if(fireUpdateTimer <= 0)
			{
				FireProjectile();
				isFiring = false;
			}
		}
	}
}
