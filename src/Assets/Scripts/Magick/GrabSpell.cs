/*
 * Lets a caster grab an entity near the click point, drag it along the cursor ray, and slam it for
 * speed-based damage when it lands. DoInvoke traces ClickRadius for the first grabbable that
 * accepts the ray. DoUpdate moves it and, once it is on the ground, deals any damage and ends the
 * grab, and DoStop or DoCancel then release it. A fast landing also sets off the nested
 * ExplosionSpell at the object's position. grabbable must be cleared after each grab because
 * HitEntity only takes a new one while it is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrabSpell : IMagic
{
	[Serializable]
	public class SpellInfo
	{
		[SerializeField]
		private ExplosionSpell.SpellInfo _exploInfo;

		[SerializeField]
		private float _clickRadius = 0.25f;

        [SerializeField]
		private AnimationClip _data;

		[SerializeField]
		private AnimationCurve _damageCurve;

		[SerializeField]
		private float _explosionSpeed = 2f;

		[SerializeField]
		private int _castMode = 0;

		[SerializeField]
		private BaseEffect _grabEffect;

		[SerializeField]
		private BaseQuickEffect _grabFizzleEffect;

		public float ClickRadius
		{
			get
			{
				return _clickRadius;
			}
		}

		public ExplosionSpell.SpellInfo ExploInfo
		{
			get
			{
				return _exploInfo;
			}
		}

		public AnimationClip SlamData
		{
			get
			{
				return _data;
			}
		}

		public AnimationCurve DamageDurve
		{
			get
			{
				return _damageCurve;
			}
		}

		public float ExplosionSpeed
		{
			get
			{
				return _explosionSpeed;
			}
		}

		public int CastMode
		{
			get
			{
				return _castMode;
			}
		}

		public BaseEffect GrabEffect
		{
			get
			{
				return _grabEffect;
			}
		}

		public BaseQuickEffect GrabFizzleEffect
		{
			get
			{
				return _grabFizzleEffect;
			}
		}
	}

	private IGrabbable grabbable;

	private IEntity grabEnt;

	private Ray ray;

	private List<Element> elements;

	private IMagic explosion;

	private GrabSpell.SpellInfo spellInfo;

	private IGrabSpellData spellData;

	private IBaseEffect grabEffect;

	private bool hitGrabbable;

	/// <summary>
	/// Only meaningful while something is held.
	/// </summary>
	public Vector3 TargetObjectPosition
	{
		get
		{
            return grabbable.RawPosition;
		}
	}

	public GrabSpell(GrabSpell.SpellInfo spellInfo, IGrabSpellData spellData) : base(null)
	{
		this.spellInfo = spellInfo;
		this.spellData = spellData;
		// No IMagicInfo is passed, so the inner explosion keeps the default attack id.
		this.explosion = new ExplosionSpell(null, spellInfo.ExploInfo, false);
	}

	/// <summary>
	/// hitGrabbable records that a grabbable was found even when it refused; only a successful
	/// TryGrab stores the target and returns true.
	/// </summary>
	private bool HitEntity(IEntity entity, HitData hit)
	{
		IGrabbable grabbable = entity.Grabbable;
		if (this.grabbable == null && grabbable != null)
		{
			this.hitGrabbable = true;
			if (grabbable.TryGrab(this.ray))
			{
				this.grabbable = grabbable;
				this.grabEnt = entity;
				return true;
			}
		}
		return false;
	}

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
			return null;
		}
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		IMagic.InvokationData result = default(IMagic.InvokationData);
		result.network = network;
		this.hitGrabbable = false;
		HitData hit = new HitData();
		this.ray = ((WorldPosition)position).ToTraceRay();
		// Three outcomes: a grab continues the spell, a refused grab shows the fizzle effect and
		// counts as succeeded, and no grabbable ends with mode None.
		if (MagicUtility.TraceArea(this.spellInfo.ClickRadius, (Vector3)(WorldPosition)position, hit, new MagicUtility.OnHitEntityFunc(this.HitEntity)))
		{
			caster.Caster.StartCast(this.spellInfo.CastMode);
			this.elements = elements;
			if (this.spellInfo.GrabEffect != null)
			{
				BaseEffectParams @params = default(BaseEffectParams);
				@params.owner = this.grabbable.EffectObject;
				this.grabEffect = Services.Factory.CreateEffect(this.spellInfo.GrabEffect, @params);
			}
			result.mode = MagicContinueMode.Continue;
		}
		else if (this.hitGrabbable)
		{
			Services.Factory.CreateQuickEffect(this.spellInfo.GrabFizzleEffect, position, 1f);
			result.mode = MagicContinueMode.Succeeded;
		}
		else
		{
			result.mode = MagicContinueMode.None;
		}
		return result;
	}

	public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
	{
		if (!this.grabbable.UpdateGrab(((WorldPosition)position).ToTraceRay()))
		{
			return false;
		}
		if (this.grabbable.IsOnGround)
		{
			float magnitude = this.grabbable.Velocity.magnitude;
			// Damage is the curve value at the current speed, e.g. a curve giving 5 at speed 3
			// deals 5; a value of 0 or less deals nothing.
			float damage = this.spellInfo.DamageDurve.Evaluate(magnitude);
			if (damage > 0f)
			{
				HitData.HitOptions options = new HitData.HitOptions(false, 0);
				options.knockdown = this.spellData.SlamKnockdown;
				HitData hit = new HitData(caster.LogicModifier, position, Element.Combine(damage, this.elements, caster.LogicModifier), HitData.HitMode.Normal, 0f, options);
				// At ExplosionSpeed or faster an explosion is also set off at the object, with the
				// grabbed entity passed as caster.
				if (magnitude >= this.spellInfo.ExplosionSpeed)
				{
					this.explosion.Invoke(this.grabEnt, (Vector3)this.grabbable.WorldPosition, this.elements);
				}
				this.grabEnt.DoHit(caster, hit);
			}
			// Touching the ground ends the grab whether or not damage was dealt.
			return false;
		}
		return true;
	}

	public override void DoStop(IEntity caster, IMagic.InvokationData data)
	{
		if (this.grabEffect != null)
		{
			this.grabEffect.StopEffect();
			this.grabEffect = null;
		}
		// Release and clear grabbable so the next cast's HitEntity can grab again; DoCancel does
		// the same.
		this.grabbable.ReleaseGrab();
		caster.Caster.StopCast();
		this.grabbable = null;
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
		if (this.grabEffect != null)
		{
			this.grabEffect.StopEffect();
			this.grabEffect = null;
		}
		this.grabbable.ReleaseGrab();
		caster.Caster.StopCast();
		this.grabbable = null;
	}
}
