/*
 * Charged area blast that does nothing until ArmExplosion stores the hit, position and a charge
 * timer. Each fixed update then counts the timer down and optionally tints a faded material by its
 * progress. When the timer finishes it traces the area once, spawns an effect and destroys itself.
 * While armed with damage on, it also runs periodic fire traces at a set rate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicExplosion : MagicObject
{
	[SerializeField]
	private float _chargeTime = 2f;

	[SerializeField]
	private float _traceRadius = 1f;

	[SerializeField]
	private Vector3 _traceOffset = Vector3.zero;

	[SerializeField]
	private float _fireTracesPerSecond = 0.5f;

	[SerializeField]
	private float _fireTraceRadius = 1f;

	[SerializeField]
	private Vector3 _fireTraceOffset = Vector3.zero;

	[SerializeField]
	private Elements _fireTraceElement = Elements.Fire;

	[SerializeField]
	private float _fireTraceDamage = 1f;

	[SerializeField]
	private BaseQuickEffect _effect;

	[SerializeField]
	private bool _fadeColor;

	[SerializeField]
	private Color _chargeColor = Color.red;

	private Material alphaMaterial;

	private Timer chargeTimer;

	private HitData hit;

	private HitData fireHit;

	private float fireTimer;

	private IEntity attacker;

	private GameObject attackerRef;

	private IEntity traceEnt;

	private MagicUtility.OnHitEntityFunc traceFunc;

	private bool doDamage = true;

	protected override void OnKilled()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// The attacker is replaced only for a non-null entity. The fire damage scale is
	/// _fireTraceDamage divided by the element's BaseDamage, so 1 against a base of 2 gives 0.5.
	/// </summary>
	public void ArmExplosion(IEntity entity, Vector3 position, HitData hit, bool doDamage)
	{
		if (entity != null)
		{
			this.attacker = entity;
			this.attackerRef = entity.GameObject;
		}
		this.hit = hit;
		base.transform.position = position;
		this.chargeTimer = new Timer(this._chargeTime);
		this.doDamage = doDamage;
		if (this._fireTracesPerSecond > 0f)
		{
			Element elementForType = Services.LogicData.Elements.GetElementForType(this._fireTraceElement);
			List<QuickElement> data = Element.Combine(this._fireTraceDamage / elementForType.BaseDamage, elementForType, DefaultLogicModifier.Global);
			this.fireHit = new HitData(DefaultLogicModifier.Global, position, data, HitData.HitMode.Normal, 0f, null);
			// The interval is the reciprocal of the rate, so 0.5 traces per second means one every
			// 2 seconds.
			this.fireTimer = 1f / this._fireTracesPerSecond;
		}
		// One delegate is built here and reused by both the blast trace and the fire traces.
		this.traceFunc = new MagicUtility.OnHitEntityFunc(this.HitEveryone);
	}

	private bool HitEveryone(IEntity entity, HitData hit)
	{
		// This counts as a hit unless ignored, using whatever traceEnt the caller set just before
		// tracing.
		return entity.DoHit(this.traceEnt, hit).Mode != HitResult.HitMode.Ignored;
	}

	private void Explode()
	{
		if (this.doDamage)
		{
			MagicExplosion explosion = this;
			IEntity entity;
			// Unity's null check on the GameObject also treats a destroyed attacker as null, so
			// the blast is then credited to no one.
			if (this.attackerRef != null)
			{
				entity = this.attacker;
			}
			else
			{
				entity = null;
			}
			explosion.traceEnt = entity;
			MagicUtility.TraceAreaLevelCollider(this._traceRadius, base.transform.position + this._traceOffset, this.hit, this.traceFunc);
		}
		// The effect spawns even when doDamage is false.
		Services.Factory.CreateQuickEffect(this._effect, base.transform.position, 1f, null);
	}

	protected override void Awake()
	{
		base.Awake();
		if (this._fadeColor)
		{
			MeshRenderer componentInChildren = base.GetComponentInChildren<MeshRenderer>();
			// Reading material gives this renderer its own copy, which OnDestroy destroys.
			this.alphaMaterial = componentInChildren.material;
			this.alphaMaterial.color = Color.clear;
		}
	}

	protected override void OnDestroy()
	{
		this.traceFunc = null;
		if (this.alphaMaterial != null)
		{
			UnityEngine.Object.Destroy(this.alphaMaterial);
		}
		base.OnDestroy();
	}

	protected override void DoFixedUpdate()
	{
		if (this.doDamage && this._fireTracesPerSecond > 0f)
		{
			this.fireTimer -= Time.deltaTime;
			if (this.fireTimer <= 0f)
			{
				// Fire traces are never credited to the attacker.
				this.traceEnt = null;
				MagicUtility.TraceAreaLevelCollider(this._fireTraceRadius, base.transform.position + this._fireTraceOffset, this.fireHit, this.traceFunc);
				this.fireTimer = 1f / this._fireTracesPerSecond;
			}
		}
		// The timer stays null until ArmExplosion and again after the blast, so an unarmed object
		// only runs fire traces.
		if (this.chargeTimer != null)
		{
			this.chargeTimer.Update(Time.deltaTime);
			if (this.alphaMaterial != null)
			{
				Color chargeColor = this._chargeColor;
				chargeColor.a = this.chargeTimer.Percent;
				this.alphaMaterial.color = chargeColor;
			}
			if (this.chargeTimer.Done)
			{
				// The timer is cleared first so the blast runs only once.
				this.chargeTimer = null;
				this.Explode();
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
