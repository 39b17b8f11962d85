/*
 * A straight-line projectile that travels from its start for its whole lifetime and traces a line
 * each tick to hit entities. A normal projectile stops on its first hit; a piercing one keeps
 * going and hits on a timer. Fire sets up the hit data, path, ignore list and hit handler.
 * DoFixedUpdate moves the projectile along the path by timer percentage and resolves hits. A
 * static list of live projectiles lets GetClosest find incoming shots, which ShieldFamiliar uses.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleProjectile : RangedProjectileBase
{
	#region Designer values
	[SerializeField]
	float _speed = 10.0f;
	[SerializeField]
	float _lifetime = 5.0f;
	[SerializeField]
	float _flyHeight = 0.5f; // added after calcus
	[SerializeField]
	float _width = 0.1f;
	[SerializeField]
	BaseQuickEffect _dieEffect;
	[SerializeField]
	SoundClip _hitSound;
	[SerializeField]
	bool _forceGib = false;
	[SerializeField]
	bool _knockdown = false;
	[SerializeField]
	bool _rotateToDirection = false;
	[SerializeField]
	float _spinSpeed = 0.0f;
	[SerializeField]
	float _traceHeight = 0.0f;
	[SerializeField]
	float _pierceTime = 0.2f;
	[SerializeField]
	int _attackDataId = 12500;
	[SerializeField]
	bool _isPiercing = false;
	#endregion

	List<QuickElement> hitData;
	HitData hit;
	GameObject ignoreEntRef;
	Vector3 startPoint = Vector3.zero;
	Vector3 moveDist = Vector3.zero;
	IEntity ignoreEnt;
	IEntity additionalIgnore;
	Timer moveTimer = null;
	HitData.HitOptions hitOpts = new HitData.HitOptions(false, 0, false);
	float pierceTimer = 0;
	bool didHitEnt = false;

	bool isHarmless = false;

	MagicUtility.OnHitEntityFunc onHitFunc = null;

	private static List<SimpleProjectile> allProjectiles = new List<SimpleProjectile>();

	protected override void Awake()
	{
		base.Awake();

		allProjectiles.Add(this);
	}

	public void SetHitData(ILogicModifier modifier, Vector3 S, List<QuickElement> dmg)
	{
		hitData = dmg;
		// The designer flags are copied into the shared hitOpts on every call, before the HitData
		// is built.
		hitOpts.forceGib = _forceGib;
		hitOpts.knockdown = _knockdown;
		hitOpts.attackId = _attackDataId;
		hit = new HitData(modifier, S, hitData, HitData.HitMode.Normal, 0.0f, hitOpts);
	}

	public override void Fire(IEntity caster, List<QuickElement> damage, Vector3 start, Vector3 target, bool harmless = false)
	{
		ILogicModifier modifier = DefaultLogicModifier.Global;
		if(caster != null)
		{
			modifier = caster.LogicModifier;
			ignoreEntRef = caster.GameObject;
		}
		SetHitData(modifier, start, damage);
		
		startPoint = start;
		moveDist = target - start;
		float dist = moveDist.magnitude;
		// The vector is stretched to the full distance covered over the lifetime, so the
		// projectile flies past its target; a target 4 units away at speed 10 for 5 s gives a path
		// 50 units long.
		moveDist *= _speed / dist * _lifetime;
		// The fly height is visual only; DoFixedUpdate strips it again when tracing.
		start.y += _flyHeight;
		transform.position = start;

		// The caster is never hit by its own projectile; a null caster falls back to the global
		// modifier and ignores nothing.
		ignoreEnt = caster;
		didHitEnt = false;

		moveTimer = new Timer(_lifetime);

		if(_rotateToDirection)
		{
			Utility.TurnObjectTo(gameObject, target);
		}

		isHarmless = harmless;

		// Piercing projectiles use a handler that can hit many entities; others use one that stops
		// after the first.
		if(_isPiercing)
			onHitFunc = HitEntities;
		else
			onHitFunc = HitFirstEntity;
	}

	public override void Die(Vector3 position)
	{
		Destroy(gameObject);
	}

	protected override void OnDestroy()
	{
		onHitFunc = null;
		// Removing the projectile from the list keeps GetClosest from returning destroyed
		// projectiles.
		allProjectiles.Remove(this);
		base.OnDestroy();
	}

	public override void AddIgnoreEnt(IEntity ent)
	{
		additionalIgnore = ent;
	}

	private bool HitFirstEntity(IEntity ent, HitData hit)
	{
		// The caster is reported as the attacker only while its GameObject is alive; Unity treats
		// a destroyed object as null.
		IEntity entData = ignoreEntRef != null ? ignoreEnt : null;

		// didHitEnt limits a non-piercing projectile to one victim, even when a single trace
		// crosses several entities.
		if(ent != ignoreEnt && !didHitEnt && ent != additionalIgnore)
		{
			HitResult res = ent.DoHit(entData, hit);
			if(res.Mode != HitResult.HitMode.Ignored)
			{
				didHitEnt = true;
				return true;
			}
		}

		return false;
	}

	private bool HitEntities(IEntity ent, HitData hit)
	{
		IEntity entData = ignoreEntRef != null ? ignoreEnt : null;

		if(ent != ignoreEnt && ent != additionalIgnore)
		{
			HitResult res = ent.DoHit(entData, hit);
			if(res.Mode != HitResult.HitMode.Ignored)
			{
				return true;
			}
		}

		return false;
	}

	protected override void DoFixedUpdate()
	{
		if(_spinSpeed != 0)
		{
			transform.Rotate(new Vector3(0, 0, _spinSpeed * Mathf.Deg2Rad));
		}

		if(moveTimer != null)
		{
			moveTimer.Update(Time.deltaTime);
			Vector3 newPos = transform.position;
			// The trace starts from the current position, moved from fly height down to trace
			// height.
			newPos.y -= _flyHeight;
			newPos.y += _traceHeight;

			// The position comes from interpolating along the path rather than stepping it; at 10%
			// of a 50-unit path the projectile is 5 units from its start.
			Vector3 nextPos = startPoint + moveDist * moveTimer.Percent;
			Vector3 cbt = nextPos;
			cbt.y += _traceHeight;
			if(!isHarmless)
			{
				hit.Position = newPos;
				if(_isPiercing)
				{
					pierceTimer -= Time.deltaTime;
					// A piercing projectile only traces every _pierceTime seconds, so it cannot
					// strike repeatedly on every tick.
					if(pierceTimer <= 0)
					{
						if(MagicUtility.TraceLine(newPos, ref cbt, _width, hit, onHitFunc)) 
						{
							if(_hitSound != null)
								Services.SoundManager.PlayPositionedSound(_hitSound, cbt);
						}
						pierceTimer = _pierceTime;
					}
				}
				else
				{
					if(MagicUtility.TraceLine(newPos, ref cbt, _width, hit, onHitFunc)) 
					{
						if(_dieEffect != null)
						{
							// Lifts the effect from trace height to the projectile's visual
							// height.
							cbt.y += _flyHeight - _traceHeight;
							Services.Factory.CreateQuickEffect(_dieEffect, cbt, 1.0f);
						}
						if(_hitSound != null)
							Services.SoundManager.PlayPositionedSound(_hitSound, cbt);

						SendDestroy(transform.position);
						Destroy(gameObject);
						return;
					}
				}
			}

			newPos = nextPos;
			newPos.y += _flyHeight;
			transform.position = newPos;

			// Harmless copies are not removed at the end of their lifetime; they wait for the
			// owner's destroy RPC.
			if(!isHarmless && moveTimer.Done)
			{
				SendDestroy(transform.position);
				Destroy(gameObject);
				return;
			}
		}
	}

	public static SimpleProjectile GetClosest(Vector3 P, IEntity ignoreEnt, bool checkVel, bool ignorePiercing)
	{
		if(allProjectiles.Count == 0)
			return null;

		// This starting bound is large enough that any live projectile within 100000 units can be
		// chosen.
		float cDistSqr = 10000000000.0f;
		SimpleProjectile proj = null;
		// The loop scans backwards over the registry and returns null when it is empty or nothing
		// qualifies.
		for(int i = allProjectiles.Count - 1; i >= 0; --i)
		{
			SimpleProjectile thisProj = allProjectiles[i];
			if(ignorePiercing && thisProj._isPiercing)
				continue;
			// Skips projectiles fired by ignoreEnt, such as the owner's own shots.
			if(ignoreEnt == null || thisProj.ignoreEnt != ignoreEnt)
			{
				Vector3 delta = thisProj.transform.position - P;

				// Skips projectiles moving away from P; with P at the origin and a start at
				// (10,0,0), a projectile at (5,0,0) gives a dot product of −25 and is kept.
				if(checkVel && Vector3.Dot(delta, thisProj.transform.position - thisProj.startPoint) > 0)
					continue;

				float newCDist = delta.sqrMagnitude;
				if(newCDist < cDistSqr)
				{
					proj = thisProj;
					cDistSqr = newCDist;
				}
			}
		}
		return proj;
	}
}
