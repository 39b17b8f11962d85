/*
 * Runs a timed, targeted explosion. DoInvoke starts a cast and stores a per-cast countdown keyed
 * by a state id. DoUpdate counts it down and, on the local side only, calls Fire when it reaches
 * zero. Fire chooses a target: the caster if the click landed on them, else the best-scoring
 * nearby entity, else a random spot outside holes. It then sends the target's x and y to remote
 * copies and spawns a damaging explosion object, while ReceiveEvent rebuilds that point remotely
 * and spawns a non-damaging one. checkEntity, targetingValue and closestEntity are scratch fields
 * that Fire resets before each search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExplodeMagic : IMagic
{
	/// <summary>
	/// One damage component set in the inspector: a flat damage amount and the element it is dealt
	/// as.
	/// </summary>
	[Serializable]
	public class AttackData
	{
		[SerializeField]
		private float _baseDamage = 10f;

		[SerializeField]
		private Elements _damageType = Elements.Physical;

		public float BaseDamage
		{
			get
			{
				return _baseDamage;
			}
		}

		public Elements DamageType
		{
			get
			{
				return _damageType;
			}
		}
	}

	/// <summary>
	/// Inspector settings shared by every cast; the attack list is turned into combined damage once
	/// in the constructor, so later changes to it do not reach this.damage.
	/// </summary>
	[Serializable]
	public class MagicInfo
	{
		[SerializeField]
		private AttackData[] _attackData = null;

		[SerializeField]
		private float _castingTime = 1f;

		[SerializeField]
		private int _castMode = 0;

		[SerializeField]
		private InfoObject _nameInfo = null;

		[SerializeField]
		private float _maxEffectRadius = 8f;

		[SerializeField]
		private float _clickRadius = 0.75f;

		[SerializeField]
		private bool _useAlternateTargeting = false;

		[SerializeField]
		private Vector3 _gibDirScale = Vector3.one;

		[SerializeField]
		private MagicExplosion _explosionObject = null;

		public AttackData[] GetAttackData()
		{
			return _attackData;
		}

		public float CastingTime
		{
			get
			{
				return _castingTime;
			}
		}

		public int CastMode
		{
			get
			{
				return _castMode;
			}
		}

		public float MaxEffectRadius
		{
			get
			{
				return _maxEffectRadius;
			}
		}

		public float ClickRadius
		{
			get
			{
				return _clickRadius;
			}
		}

		public Vector3 GibDirScale
		{
			get
			{
				return _gibDirScale;
			}
		}

		public InfoObject NameInfo
		{
			get
			{
				return _nameInfo;
			}
		}

		public bool UseAlternateTargeting
		{
			get
			{
				return _useAlternateTargeting;
			}
		}

		public MagicExplosion ExplosionObject
		{
			get
			{
				return _explosionObject;
			}
		}
	}

	/// <summary>
	/// Per-cast data, holding only the remaining charge time in seconds.
	/// </summary>
	private struct State
	{
		public float timer;
	}

	private ExplodeMagic.MagicInfo info;

	private Vector3 castPosition;

	/// <summary>
	/// Built once in the constructor and reused by every hit this object creates.
	/// </summary>
	private List<QuickElement> damage;

	/// <summary>
	/// Active casts keyed by the id DoInvoke returns; local ids come from GetFreeStateId, network
	/// ids are used as given.
	/// </summary>
	private Dictionary<int, ExplodeMagic.State> currentStates = new Dictionary<int, ExplodeMagic.State>();

	private HitData.HitOptions hitOptions = new HitData.HitOptions(false, 0);

	private IEntity checkEntity;

	/// <summary>
	/// Best Explode score seen during a target search; Fire resets it to 0, so only entities
	/// scoring 0 or more can be chosen.
	/// </summary>
	private float targetingValue;

	private IEntity closestEntity;

	private bool onNetwork;

	public override bool CanSwitchElements
	{
		get
		{
			return false;
		}
	}

	public override InfoObject NameInfo
	{
		get
		{
			return info.NameInfo;
		}
	}

	public ExplodeMagic(IMagicInfo magicInfo, ExplodeMagic.MagicInfo info) : base(magicInfo)
	{
		this.info = info;
		// Every hit from this magic knocks down and uses the configured gib direction scale.
		this.hitOptions.knockdown = true;
		this.hitOptions.gibDirScale = info.GibDirScale;
		this.hitOptions.attackId = magicInfo.AttackId;
		ExplodeMagic.AttackData[] attackData = info.GetAttackData();
		List<Element> elementList = new List<Element>(attackData.Length);
		List<float> strengths = new List<float>(attackData.Length);
		ElementOwner elements = Services.LogicData.Elements;
		for (int i = 0; i < attackData.Length; i++)
		{
			ExplodeMagic.AttackData data = attackData[i];
			Element elementForType = elements.GetElementForType(data.DamageType);
			elementList.Add(elementForType);
			// Strength is the wanted damage divided by the element's own base damage, e.g. 10
			// damage of an element whose BaseDamage is 5 gives strength 2.
			strengths.Add(data.BaseDamage / elementForType.BaseDamage);
		}
		this.damage = Element.Combine(strengths, elementList, DefaultLogicModifier.Global);
	}

	/// <summary>
	/// Trace callback that matches only the entity Fire stored as the caster.
	/// </summary>
	private bool HitOnlyCaster(IEntity entity, HitData hit)
	{
		return entity == this.checkEntity;
	}

	/// <summary>
	/// Trace callback that skips the caster and entities of type None, keeping the highest Explode
	/// score; because the test is &gt;=, a later entity with an equal score replaces an earlier
	/// one.
	/// </summary>
	private bool HitNotCaster(IEntity entity, HitData hit)
	{
		if (entity != this.checkEntity && entity.Type != EntityType.None)
		{
			float value = entity.VariableForMagic(MagicVariables.Explode);
			if (value >= this.targetingValue)
			{
				this.closestEntity = entity;
				this.targetingValue = value;
				return true;
			}
		}
		return false;
	}

	private Vector3 GetTargetPosition(IEntity caster, Vector3 castPos)
	{
		// This hit only drives the traces; it uses the caster's modifier, or the global one
		// without a caster.
		HitData hit = new HitData((caster == null) ? DefaultLogicModifier.Global : caster.LogicModifier, this.castPosition, this.damage, HitData.HitMode.Normal, 0f, this.hitOptions);
		Vector3 result = castPos;
		// A click within ClickRadius of the caster targets the caster itself.
		if (MagicUtility.TraceArea(this.info.ClickRadius, this.castPosition, hit, new MagicUtility.OnHitEntityFunc(this.HitOnlyCaster)))
		{
			result = (Vector3)caster.Position;
		}
		else
		{
			this.closestEntity = null;
			// Nearby targets are searched around the caster when there is one, else around the
			// click point.
			Vector3 center = (caster != null) ? ((Vector3)caster.Position) : this.castPosition;
			if (!MagicUtility.TraceArea(this.info.MaxEffectRadius, center, hit, new MagicUtility.OnHitEntityFunc(this.HitNotCaster)))
			{
				// With no target, pick a random point: a unit direction in the plane, y squashed
				// to 30 percent, scaled by a random distance up to MaxEffectRadius, so direction
				// (0.6, 0.8) at distance 5 gives offset (3, 1.2). The post-decrement check allows
				// up to 21 attempts, and if all land in a hole the last one is used.
				int tries = 20;
				do
				{
					result.x = UnityEngine.Random.Range(-1f, 1f);
					result.y = UnityEngine.Random.Range(-1f, 1f);
					result.z = 0f;
					result.Normalize();
					result.y *= 0.3f;
					result *= UnityEngine.Random.Range(0f, this.info.MaxEffectRadius);
					result += center;
					if (!LevelHole.IsInHole(result))
					{
						break;
					}
				}
				while (tries-- > 0);
			}
			else
			{
				result = (Vector3)this.closestEntity.Position;
			}
		}
		return result;
	}

	/// <summary>
	/// Picks the non-caster entity with the highest Indignation score, ties going to the later one;
	/// since the best starts at 0, any entity scoring 0 or more qualifies, and the normal search
	/// runs only when none does.
	/// </summary>
	private Vector3 GetAlternateTargetPosition(IEntity caster, Vector3 castPos)
	{
		float bestValue = 0f;
		IEntity target = null;
		foreach (BaseEntity current in BaseEntity.AllEntities())
		{
			IEntity other = current.Entity;
			if (other != this.checkEntity)
			{
				float value = other.VariableForMagic(MagicVariables.Indignation);
				if (value >= bestValue)
				{
					target = other;
					bestValue = value;
				}
			}
		}
		if (target != null)
		{
			return (Vector3)target.Position;
		}
		return this.GetTargetPosition(caster, castPos);
	}

	private void CreateExplosion(ILogicModifier modifier, IEntity entity, Vector3 exploPos, bool doDamage)
	{
		MagicExplosion magicExplosion = UnityEngine.Object.Instantiate(this.info.ExplosionObject) as MagicExplosion;
		HitData hitData = new HitData(modifier, exploPos, this.damage, HitData.HitMode.Normal, 0f, this.hitOptions);
		magicExplosion.ArmExplosion(entity, exploPos, hitData, doDamage);
	}

	/// <summary>
	/// With getPos false the stored castPosition is used as is; checkEntity and targetingValue must
	/// be set before the searches because their callbacks read them.
	/// </summary>
	private void Fire(IEntity caster, bool getPos = true)
	{
		Vector3 target = this.castPosition;
		if (getPos)
		{
			this.checkEntity = caster;
			this.targetingValue = 0f;
			if (!this.info.UseAlternateTargeting)
			{
				target = this.GetTargetPosition(caster, target);
			}
			else
			{
				target = this.GetAlternateTargetPosition(caster, target);
			}
		}
		// Only x and y are sent, as two 4-byte floats in 8 bytes under event id 0, which
		// ReceiveEvent expects.
		byte[] sentData = new byte[8];
		float[] values = new float[]
		{
			target.x,
			target.y
		};
		Buffer.BlockCopy(values, 0, sentData, 0, 8);
		this.SendEvent(0, 0, sentData);
		this.CreateExplosion((caster == null) ? DefaultLogicModifier.Global : caster.LogicModifier, caster, target, true);
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		ExplodeMagic.State state = default(ExplodeMagic.State);
		// castPosition is one field for all casts, so Fire aims from whichever position was set
		// last.
		this.castPosition = position;
		caster.Caster.StartCast(this.info.CastMode);
		// Charge time scales with the Chargetime modifier clamped at 0: a 1 second cast with
		// modifier 1.5 lasts 1.5 seconds, and a negative modifier fires on the first update.
		state.timer = this.info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(this.SpawnerObject, MagicModifierType.Chargetime, elements));
		int stateId = magicId;
		if (!network)
		{
			stateId = MagicUtility.GetFreeStateId<ExplodeMagic.State>(this.currentStates);
		}
		// Dictionary.Add throws if this id is already active, e.g. a repeated network id.
		this.currentStates.Add(stateId, state);
		return new IMagic.InvokationData
		{
			magicId = stateId,
			network = network,
			mode = MagicContinueMode.AlwaysContinue
		};
	}

	public override void QuickInvoke(IMagic.QuickInvokationData data)
	{
		base.QuickInvoke(data);
		this.castPosition = data.position;
		// attackIdVar is set only for this Fire and then cleared so normal casts use 0.
		this.hitOptions.attackIdVar = data.attackIdVar;
		this.Fire(data.caster, true);
		this.hitOptions.attackIdVar = 0;
	}

	public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
	{
		ExplodeMagic.State state = this.currentStates[data.magicId];
		state.timer -= data.dt;
		// Network copies only count down and wait for ReceiveEvent; returning false after firing
		// ends the cast without writing the expired timer back.
		if (state.timer <= 0f && !data.network)
		{
			this.Fire(caster, true);
			return false;
		}
		this.currentStates[data.magicId] = state;
		return true;
	}

	public override void ReceiveEvent(int magicId, int id, byte[] data)
	{
		if (id == 0)
		{
			float[] dst = new float[2];
			Buffer.BlockCopy(data, 0, dst, 0, 8);
			// z was not sent, so the point is rebuilt from x and y through WorldPosition.
			WorldPosition world = new WorldPosition(dst[0], dst[1]);
			this.CreateExplosion(DefaultLogicModifier.Global, null, (Vector3)world, false);
		}
	}

	public override void DoStop(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		// Stop and cancel both end the cast animation and drop this cast's timer.
		MagicUtility.ClearState<ExplodeMagic.State>(ref this.currentStates, data.magicId);
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		MagicUtility.ClearState<ExplodeMagic.State>(ref this.currentStates, data.magicId);
	}
}
