/*
 * A lobbed projectile that follows a ballistic arc toward its target and explodes when it reaches
 * ground level, unless it is harmless. Fire computes the launch velocity. DoFixedUpdate integrates
 * motion and gravity, then checks for the ground plane, level holes and the fall-out depth.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombProjectile : RangedProjectileBase
{
	#region Designer values
	[SerializeField]
	float _speed = 10.0f;
	[SerializeField]
	float _gravity = -15.0f;
	[SerializeField]
	ExplosionSpellInfo _exploInfo;
	#endregion

	List<QuickElement> elements;
	bool isHarmless = false;
	Vector3 velocity = Vector3.zero;

	ExplosionSpell spell;

	protected override void Awake()
	{
		// The explosion magic is looked up before base.Awake registers the object.
		spell = (ExplosionSpell)(Services.LogicData.Magics.GetMagicForInfo(_exploInfo));
		base.Awake();
	}

	public override void Fire(IEntity caster, List<QuickElement> damage, Vector3 start, Vector3 target, bool harmless)
	{
		elements = new List<QuickElement>(damage);
		velocity = target - start;
		float dist = velocity.magnitude;
		velocity *= _speed / dist;
		float time = dist / _speed;
		// Vertical speed is set so the bomb returns to its launch height after the flight time;
		// distance 10 at speed 10 gives 1 s and, with gravity −15, an upward speed of 7.5. Any
		// height difference between start and target is overwritten.
		velocity.y = -_gravity * time * 0.5f;

		transform.position = start;
		isHarmless = harmless;
	}

	public override void Die(Vector3 position)
	{
		Destroy(gameObject);
	}

	void Explode()
	{
		spell.DoExplode(null, DefaultLogicModifier.Global, transform.position, null, elements, true);
		SendDestroy(transform.position);
		Destroy(gameObject);
	}

	protected override void DoFixedUpdate()
	{
		Vector3 pos = transform.position;
		pos += velocity * Time.deltaTime;
		velocity.y += _gravity * Time.deltaTime;
		transform.position = pos;

		float planeHeight = WorldPosition.GetGroundPlaneForDepth(pos.z);
		// Over a level hole the bomb keeps falling; it is removed at y < −10 without exploding.
		if(pos.y < planeHeight && !LevelHole.IsInHole(pos))
		{
			pos.y = planeHeight;
			transform.position = pos;
			// Harmless copies, such as remote ones, are clamped to the ground and wait for the
			// owner's destroy RPC.
			if(!isHarmless)
			{
				Explode();
			}
		}
		else if(pos.y < -10.0f)
		{
			SendDestroy(transform.position);
			Destroy(gameObject);
		}
	}
}
