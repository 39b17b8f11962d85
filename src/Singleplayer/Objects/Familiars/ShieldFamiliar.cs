/*
 * A flying familiar that puts itself between its owner and the nearest threat, and can strike that
 * threat on a cooldown. Awake builds the strike's hitData once, and only when an element is
 * configured. In DoFixedUpdate, chasing the closest incoming projectile (when _huntProjectiles is
 * set) takes priority over guarding against the nearest opposing entity. If neither applies, the
 * familiar falls back to plain following flight. hitTimer persists across ticks to space out the
 * strikes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShieldFamiliar : FlyingFamiliar 
{
	#region Designer values
	[SerializeField]
	float _maxEnemyDist = 5.0f;
	[SerializeField]
	float _shieldDist = 1.0f;
	[SerializeField]
	float _hitTime = 4.0f;
	[SerializeField]
	float _hitDist = 1.0f;
	[SerializeField]
	float _huntSpeedMul = 2.5f;
	[SerializeField]
	Elements _hitElement = Elements.None;
	[SerializeField]
	float _hitDamage = 0.0f;
	[SerializeField]
	bool _knockdown = false;
	[SerializeField]
	bool _huntProjectiles = false;
	#endregion

	bool doHit;
	HitData hitData;
	float hitTimer;

	protected override void Awake()
	{
		base.Awake();

		// With Elements.None, doHit stays false and hitData is never built or used.
		if(_hitElement != Elements.None)
		{
			doHit = true;
			Element element = Services.LogicData.Elements.GetElementForType(_hitElement);
			// Damage is expressed as a multiple of the element's base damage, for example 20 / 10
			// gives 2.
			List<QuickElement> datums = Element.Combine(_hitDamage / element.BaseDamage, element, DefaultLogicModifier.Global);
			HitData.HitOptions hitOptions = new HitData.HitOptions(_knockdown, 0, false);
			hitData = new HitData(DefaultLogicModifier.Global, Vector3.zero, datums, HitData.HitMode.Normal, 0, hitOptions);
		}
	}

	public override void Attach(Transform trans)
	{
		base.Attach(trans);
	}

	protected override void Resurrected()
	{
		base.Resurrected();
	}

	void HitEntity(IEntity ent)
	{
		ent.DoHit(this, hitData);
	}

	protected override void DoFixedUpdate()
	{
		bool hasFoundTarget = false;
		if(owner != null)
		{
			Vector3 ownerPos = owner.Position;
			EntityType ownerType = EntityType.Enemy;
			if(owner.Type == ownerType)
				ownerType = EntityType.Player;

			if(_huntProjectiles)
			{
				// The arguments skip projectiles fired by the owner, projectiles moving away from
				// the owner and piercing projectiles, per SimpleProjectile.GetClosest.
				SimpleProjectile proj = SimpleProjectile.GetClosest(ownerPos, owner, true, true);
				if(proj != null)
				{
					Vector3 projPos = proj.transform.position;

					Vector3 bzBAH = projPos - ownerPos;
					graphics.TurnTo(bzBAH.x);
					UpdateFlying(projPos, _huntSpeedMul);
					hasFoundTarget = true;
				}
			}

			BaseEntity besneer = BaseEntity.GetClosestOfType(ownerPos, ownerType);
			// Guarding and striking both stop while a projectile is being hunted, because
			// hasFoundTarget is already true.
			if(!hasFoundTarget && besneer != null)
			{
				Vector3 bzBAH = besneer.transform.position - ownerPos;
				if(bzBAH.sqrMagnitude < _maxEnemyDist * _maxEnemyDist)
				{
					// check for wanted shield dist
					if(bzBAH.sqrMagnitude < _shieldDist * _shieldDist)
					{
						// When the enemy is already closer than the shield distance, the familiar
						// aims for the midpoint between owner and enemy.
						bzBAH *= 0.5f;
					}
					else
					{
						// Otherwise it aims _shieldDist toward the enemy, with the vertical part
						// flattened; an enemy at (4,0,3) with a shield distance of 1 gives
						// (0.8,0,0.45).
						bzBAH.Normalize();
						bzBAH *= _shieldDist;
						bzBAH.y *= 0.75f;
					}
					graphics.TurnTo(bzBAH.x);
					ownerPos = (WorldPosition)(ownerPos + bzBAH);
					// The offset is applied on top of the familiar's normal hover height.
					ownerPos.y += WantedHeight;
					UpdateFlying(ownerPos, 1.0f);
					hasFoundTarget = true;
				}

				// hit it!
				if(doHit)
				{
					// Strike range is measured from the familiar, not the owner, and is checked
					// even when the enemy is beyond _maxEnemyDist.
					bzBAH = transform.position - besneer.transform.position;
					if(bzBAH.sqrMagnitude < _hitDist * _hitDist && hitTimer <= 0.0f)
					{
						graphics.PlayAnimation(BaseGraphics.AnimationType.Attack);
						hitTimer = _hitTime;
						HitEntity(besneer.Entity);
					}
				}
			}
		}

		// The timer stops counting once it dips just below zero, which satisfies the hitTimer <= 0
		// readiness check.
		if(hitTimer >= 0)
			hitTimer -= Time.deltaTime;
		if(!hasFoundTarget)
			UpdateFlying(1.0f);
	}
}
