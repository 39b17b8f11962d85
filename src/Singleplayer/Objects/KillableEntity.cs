/*
 * Adapts a plain object to IEntity by forwarding hits, health, immunity and magic variables to
 * optional KillableBase, StatusableBase and MagicVarsBase components on the same object, with
 * neutral defaults when a component is absent. Start subscribes to the killable's death event.
 * With knockback enabled, Start also takes the velocity callback; without it, Start disables the
 * component so FixedUpdate runs only after OnDeath switches it back on. FixedUpdate applies
 * knockback and, once death is flagged, spawns the death effect and death magic before destroying
 * the object.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Killable entity")]
public class KillableEntity : MonoBehaviour, IEntity 
{
	#region Designer settings
	[SerializeField]
	bool _useKnockback;
	[SerializeField]
	float _knockbackFriction = 0.8f;
	[SerializeField]
	float _minDeathPower = 0.25f;
	[SerializeField]
	float _maxDeathPower = 2.0f;
	[SerializeField]
	bool _toWorldPosition = true;
	[SerializeField]
	BaseQuickEffect _deathEffect;
	[SerializeField]
	IMagicInfo _deathMagic;
	[SerializeField]
	Elements[] _deathMagicElements;
	#endregion

	KillableBase killable;
	StatusableBase statusable;
	MagicVarsBase magicVars;
	Vector3 gibScale = Vector3.one;
	Vector2 velocity = new Vector2();
	bool shouldDie = false;
	float deathPower = 0.0f;

	HitResult IEntity.DoHit(IEntity attacker, HitData data)
	{
		// Without a KillableBase the object cannot be damaged; every hit is reported as ignored.
		if(killable == null)
			return new HitResult(HitResult.HitMode.Ignored);
		else
			return killable.DoHitLogic(attacker, data, false);
	}
	HitResult IEntity.TestHit(IEntity attacker, HitData data)
	{
		if(killable == null)
			return new HitResult(HitResult.HitMode.Ignored);
		else
			return killable.TestHitLogic(attacker, data);
	}
	void IEntity.SetPosition(WorldPosition pos)
	{
		transform.position = pos;
	}
	bool IEntity.IsImmune(Elements element) 
	{ 
		if(statusable != null)
			return statusable.IsImmune(element);
		return false;
	}
	bool IEntity.IsWeak(Elements element) 
	{
		if(statusable != null)
			return statusable.IsWeak(element); 
		return false;
	}
	float IEntity.CurrentHealth { get { if(killable == null) return 0; return killable.Health; } }
	float IEntity.CurrentHealthPercent { get { if(killable == null) return 0; return killable.HealthPercent; } }
	void IEntity.Stop() {}
	void IEntity.UpdateEquips() {}
	void IEntity.ScaleMaxHealth(float scale)
	{
		if(killable == null)
			return;
		killable.ScaleMaxHealth(scale);
	}
	float IEntity.VariableForMagic(MagicVariables magic)
	{
		if(magicVars != null)
			return magicVars.VariableForMagic(magic);
		return 0.0f;
	}

	/// <summary>
	/// The object always reports as a Dummy with no subtype, regardless of its components.
	/// </summary>
	EntityType IEntity.Type { get { return EntityType.Dummy; } }
	EntitySubType IEntity.SubType { get { return EntitySubType.None; } }
	WorldPosition IEntity.Position { get { return transform.position; } }
	GameObject IEntity.GameObject { get { return gameObject; } }
	BaseEffectParams IEntity.EffectData { get { return new BaseEffectParams(); } }
	ICaster IEntity.Caster { get { return null; } }
	IGrabbable IEntity.Grabbable { get { return null; } }
	NetworkEntity IEntity.NetworkEntity { get { return null; } }
	bool IEntity.IsOnGround { get { return true; } }
	/// <summary>
	/// The entity never reports dead; death is handled by destroying the object in FixedUpdate
	/// instead.
	/// </summary>
	bool IEntity.IsDead { get { return false; } }
	BaseGraphics IEntity.Graphics { get { return null; } }
	ILogicModifier IEntity.LogicModifier { get { return DefaultLogicModifier.Global; } }

	/// <summary>
	/// Only records the death; the effects and destruction happen on the next FixedUpdate.
	/// </summary>
	void OnDeath(float deathPower, Vector3 gibDirScale, KillableBase.DeathInfo deathInfo)
	{
		gibScale = gibDirScale;
		shouldDie = true;

		this.deathPower = deathPower;

		// Needed because Start disables the component when knockback is off, and FixedUpdate must
		// run for the death to be processed.
		enabled = true;
	}

	void AddVelocity(Vector2 velocity)
	{
		// Impulses accumulate and are decayed by friction in FixedUpdate.
		this.velocity += velocity;
	}

	void Awake()
	{
		killable = GetComponent<KillableBase>();
		magicVars = GetComponent<MagicVarsBase>();
		statusable = GetComponent<StatusableBase>();

		// Network group 3 matches the group used for projectiles.
		if(networkView != null)
			networkView.group = 3;
	}

	void Start()
	{
		if(_toWorldPosition)
		{
			// Round-trips the position through WorldPosition so the object starts on the world's
			// position grid.
			transform.position = (WorldPosition)transform.position;
		}
		if(killable != null)
		{
			killable.OnDeath += OnDeath;
			if(!_useKnockback)
			{
				// With knockback off there is no per-tick work until death.
				enabled = false;
			}
			else
			{
				killable.OnAddVelocity = AddVelocity;
			}
		}
	}

	void FixedUpdate()
	{
		// knockback
		if(_useKnockback)
		{
			Vector2 posDiff = velocity * Time.deltaTime;
			// Friction is defined per 1/60 s, so decay per second does not depend on the fixed
			// step; at a 0.02 s step, 0.8 becomes 0.8^1.2 ≈ 0.765 per tick.
			float vModifier = Mathf.Pow(_knockbackFriction, 60.0f * Time.fixedDeltaTime);
			velocity *= vModifier;
			transform.position = (WorldPosition)transform.position + (WorldPosition)posDiff;
		}

		// death
		if(shouldDie)
		{
			if(_deathEffect != null)
			{
				// deathPower acts as the interpolation factor and Mathf.Lerp clamps it to 0..1;
				// 0.5 gives 0.25 + 0.5 × 1.75 = 1.125.
				float power = Mathf.Lerp(_minDeathPower, _maxDeathPower, deathPower);
				Services.Factory.CreateQuickEffect(_deathEffect, ((IEntity)(this)).Position ,gibScale * power);
			}
			if(_deathMagic != null)
			{
				// Only one peer casts the death magic: with no network view, with networking off,
				// or on the owning peer.
				if(networkView == null || !Services.NetworkManager.NetworkInUse || networkView.isMine)
				{
					List<Element> elements = Services.LogicData.Elements.GetElementsForTypes(_deathMagicElements);
					IMagic.QuickInvokationData data = IMagic.MakeQuickInvokation(DummyEntity.Global, transform.position, elements);
					data.attackIdVar = 1;
					Services.LogicData.Magics.GetMagicForInfo(_deathMagic).QuickInvoke(data);
				}
			}
			
			// The object is removed in the same tick that its death is processed.
			Destroy(gameObject);
		}
	}
}
