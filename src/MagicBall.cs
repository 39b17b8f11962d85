/*
 * Flies a projectile a fixed distance from its spawn point toward a target, carrying element
 * visuals and tracing a swept line each fixed update to damage entities in its path. MakeBall
 * instantiates the ball over the network when one is in use, attaches the element effects and
 * starts the flight. SetHitData chooses one of three hit rules and builds the HitData that every
 * trace reuses. Remote copies are enabled through ReceiveEnable and stay harmless, so they only
 * move and show effects. The owning copy decides when the ball dies and tells peers through the
 * destroy RPC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicBall : MagicObject
{
	public delegate void ExplodeFunc(MagicBall ball);

	/// <summary>
	/// Picks which effect of an element's group to use: the full projectile or the mini projectile
	/// for multi balls.
	/// </summary>
	private delegate BaseEffect GetEffectFunc(Elements element);

	[SerializeField]
	private float _minSpeed = 1f;

	[SerializeField]
	private float _maxSpeed = 2f;

	[SerializeField]
	private float _width = 0.25f;

	/// <summary>
	/// Flight length in world units no matter how far away the target is; FlyTo rescales the
	/// direction to this length.
	/// </summary>
	[SerializeField]
	private float _distance = 18f;

	[SerializeField]
	private float _spinSpeed = 90f;

	/// <summary>
	/// Height of the visible ball above the ground line that traces use; it is subtracted before
	/// tracing and added back when placing the ball.
	/// </summary>
	[SerializeField]
	private float _flyHeight;

	[SerializeField]
	private bool _alwaysGib;

	[SerializeField]
	private bool _doOverkill = true;

	[SerializeField]
	private BaseQuickEffect _dieEffect;

	private Timer moveTimer;

	private Vector3 startPoint;

	private Vector3 moveDist;

	private MagicBall.ExplodeFunc onExplode;

	private IEntity ignoreEnt;

	/// <summary>
	/// Kept beside ignoreEnt so that IgnoreEntity yields null once that entity's GameObject has
	/// been destroyed.
	/// </summary>
	private GameObject ignoreEntRef;

	private MagicUtility.OnHitEntityFunc hitFunc;

	/// <summary>
	/// True on remote copies, which move and show effects but never trace damage or destroy
	/// themselves.
	/// </summary>
	private bool isHarmless;

	/// <summary>
	/// Set for overkill balls whose damage is not a single Earth element; their first hit runs
	/// onExplode instead of piercing.
	/// </summary>
	private bool shouldExplode;

	private bool didHitEnt;

	private List<QuickElement> hitData;

	private HitData hit;

	private List<IBaseEffect> effects;

	private RpcWrapper<Vector3, float, bool, byte[]> enableRPC;

	private RpcWrapper<bool> destroyRPC;

	private HitData.HitOptions hitOpts = new HitData.HitOptions(false, 0, false);

	public WorldPosition Position
	{
		get
		{
			return base.transform.position;
		}
		set
		{
			base.transform.position = value;
		}
	}

	public MagicBall.ExplodeFunc OnExplode
	{
		set
		{
			this.onExplode = value;
		}
	}

	public IEntity IgnoreEntity
	{
		get
		{
			IEntity result;
			// Unity's overloaded comparison makes a destroyed GameObject equal null, which this
			// check relies on.
			if (this.ignoreEntRef != null)
			{
				result = this.ignoreEnt;
			}
			else
			{
				result = null;
			}
			return result;
		}
		set
		{
			this.ignoreEnt = value;
			if (value != null)
			{
				this.ignoreEntRef = value.GameObject;
			}
			else
			{
				this.ignoreEntRef = null;
			}
		}
	}

	protected override void OnKilled()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private static BaseEffect GetBaseEffect(Elements element)
	{
		PrefabManager.EffectGroup effectsForElement = MagicUtility.GetEffectsForElement(element);
		if (effectsForElement != null)
		{
			return effectsForElement.Projectile;
		}
		return null;
	}

	private static BaseEffect GetMultiBaseEffect(Elements element)
	{
		PrefabManager.EffectGroup effectsForElement = MagicUtility.GetEffectsForElement(element);
		if (effectsForElement != null)
		{
			return effectsForElement.MiniProjectile;
		}
		return null;
	}

	private static List<BaseEffect> GetEffects(List<Elements> elements, MagicBall.GetEffectFunc func)
	{
		List<BaseEffect> effects = new List<BaseEffect>();
		using (List<Elements>.Enumerator enumerator = elements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Elements element = enumerator.Current;
				BaseEffect effect = func(element);
				if (effect != null)
				{
					effects.Add(effect);
				}
			}
		}
		return effects;
	}

	private static List<BaseEffect> GetEffects(List<QuickElement> elements, MagicBall.GetEffectFunc func)
	{
		List<BaseEffect> effects = new List<BaseEffect>();
		using (List<QuickElement>.Enumerator enumerator = elements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				QuickElement current = enumerator.Current;
				BaseEffect effect = func(current.ElementType);
				if (effect != null)
				{
					effects.Add(effect);
				}
			}
		}
		return effects;
	}

	/// <summary>
	/// Only builds visuals and flight; damage comes separately from SetHitData.
	/// </summary>
	public static MagicBall MakeBall(MagicBall prefab, ILogicModifier modifier, Vector3 position, List<QuickElement> elements, Vector3 target, float speedFactor, bool multi = false)
	{
		MagicBall magicBall;
		if (Services.NetworkManager.NetworkInUse)
		{
			magicBall = (MagicBall)UnityEngine.Network.Instantiate(prefab, position, Quaternion.identity, 3);
			// Sent right after the network spawn so peers build the same effects and flight path
			// for their harmless copy.
			magicBall.SendEnable(target, speedFactor, elements, multi);
		}
		else
		{
			magicBall = (MagicBall)UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
		}
		magicBall.enabled = true;
		if (multi)
		{
			magicBall.CreateEffects(MagicBall.GetEffects(elements, new MagicBall.GetEffectFunc(MagicBall.GetMultiBaseEffect)));
		}
		else
		{
			magicBall.CreateEffects(MagicBall.GetEffects(elements, new MagicBall.GetEffectFunc(MagicBall.GetBaseEffect)));
		}
		magicBall.FlyTo(target, speedFactor);
		return magicBall;
	}

	public void SetHitData(ILogicModifier modifier, List<QuickElement> dmg, int attackId, StatusConditions additionalStatus = StatusConditions.None)
	{
		this.hitData = dmg;
		if (this._doOverkill)
		{
			// A lone Earth element pierces and loses damage on each hit; any other mix explodes on
			// its first hit.
			if (dmg.Count == 1 && dmg[0].ElementType == Elements.Earth)
			{
				this.hitFunc = new MagicUtility.OnHitEntityFunc(this.HitEntityOverkill);
			}
			else
			{
				this.hitFunc = new MagicUtility.OnHitEntityFunc(this.HitEntityNotCaster);
				this.shouldExplode = true;
			}
		}
		else
		{
			this.hitFunc = new MagicUtility.OnHitEntityFunc(this.HitFirstEntity);
		}
		if (this._doOverkill)
		{
			this.hitOpts.knockdown = true;
		}
		this.hitOpts.forceGib = this._alwaysGib;
		this.hitOpts.additionalStatus = additionalStatus;
		this.hitOpts.attackId = attackId;
		// Built once; TraceDamage moves its Position to the segment start before every trace.
		this.hit = new HitData(modifier, base.transform.position, this.hitData, HitData.HitMode.Normal, 0f, this.hitOpts);
	}

	public void CreateEffects(List<BaseEffect> baseEffects)
	{
		BaseEffectParams owner = default(BaseEffectParams);
		owner.owner = base.gameObject;
		this.effects = new List<IBaseEffect>();
		foreach (BaseEffect current in baseEffects)
		{
			IBaseEffect item = Services.Factory.CreateEffect(current, owner, base.transform.position, 1f, null);
			this.effects.Add(item);
		}
	}

	public void FlyTo(Vector3 target, float speedFactor = 1f)
	{
		Utility.TurnObjectTo(base.gameObject, target);
		this.startPoint = base.transform.position;
		this.moveDist = target - this.startPoint;
		// Keeps the direction but forces the length to _distance; a target 6 units away with
		// distance 18 scales the vector by 3.
		this.moveDist *= this._distance / this.moveDist.magnitude;
		// speedFactor 0 gives the minimum speed and 1 the maximum; with the defaults, 0.5 gives
		// 1.5, so the 18-unit flight lasts 12 s.
		float f = Mathf.Lerp(this._minSpeed, this._maxSpeed, speedFactor);
		this.moveTimer = new Timer(this._distance / f);
	}

	private bool HitEntityNotCaster(IEntity ent, HitData hit)
	{
		return ent != this.ignoreEnt && ent.DoHit(this.IgnoreEntity, hit).Mode != HitResult.HitMode.Ignored;
	}

	private bool HitEntityOverkill(IEntity ent, HitData hit)
	{
		if (ent != this.ignoreEnt)
		{
			// A pierced-out ball with no damage left hits nothing more.
			if (this.hitData[0].Damage > 0f)
			{
				HitResult hitResult = ent.DoHit(this.IgnoreEntity, hit);
				if (hitResult.Mode != HitResult.HitMode.Ignored)
				{
					// Damage 10 with overkill 4 leaves 6 for the next target; an overkill of 0 or
					// less is stored as is, so the damage is spent and TraceDamage destroys the
					// ball.
					float damageLeft = hitResult.Overkill;
					if (damageLeft > 0f)
					{
						damageLeft = Mathf.Max(0f, this.hitData[0].Damage - hitResult.Overkill);
					}
					this.hitData[0] = new QuickElement(this.hitData[0], damageLeft);
					return true;
				}
			}
		}
		return false;
	}

	private bool HitFirstEntity(IEntity ent, HitData hit)
	{
		// didHitEnt limits this rule to the first accepted hit; later entities are passed over.
		if (ent != this.ignoreEnt && !this.didHitEnt && ent.DoHit(this.IgnoreEntity, hit).Mode != HitResult.HitMode.Ignored)
		{
			this.didHitEnt = true;
			return true;
		}
		return false;
	}

	[RPC]
	private void ReceiveEnable(Vector3 target, float speedFactor, bool multi, byte[] elementData)
	{
		// Only element types arrive, not damage values, which suits a copy that is marked harmless
		// below.
		List<Elements> elements = ElementOwner.DeserializeElementTypeList(elementData);
		if (multi)
		{
			this.CreateEffects(MagicBall.GetEffects(elements, new MagicBall.GetEffectFunc(MagicBall.GetMultiBaseEffect)));
		}
		else
		{
			this.CreateEffects(MagicBall.GetEffects(elements, new MagicBall.GetEffectFunc(MagicBall.GetBaseEffect)));
		}
		this.FlyTo(target, speedFactor);
		this.isHarmless = true;
		base.enabled = true;
	}

	private void SendEnable(Vector3 target, float speedFactor, List<QuickElement> elements, bool multi)
	{
		this.enableRPC.Call(RPCMode.Others,
			target,
			speedFactor,
			multi,
			ElementOwner.SerializeElementTypeList(elements));
	}

	[RPC]
	private void ReceiveDestroy(bool withEffect)
	{
		if (withEffect && this._dieEffect != null)
		{
			Services.Factory.CreateQuickEffect(this._dieEffect, base.transform.position, 1f, null);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void SendDestroy(bool withEffect)
	{
		if (Services.NetworkManager.NetworkInUse)
		{
			this.destroyRPC.Call(RPCMode.Others,
				withEffect);
		}
		// The sender also runs the receiver itself, so the die effect and destruction happen on
		// every side.
		this.ReceiveDestroy(withEffect);
	}

	protected override void Awake()
	{
		base.Awake();
		// Group 3 matches the group passed to Network.Instantiate in MakeBall.
		base.networkView.group = 3;
		this.enableRPC = new RpcWrapper<Vector3, float, bool, byte[]>(base.networkView, new Action<Vector3, float, bool, byte[]>(this.ReceiveEnable));
		this.destroyRPC = new RpcWrapper<bool>(base.networkView, new Action<bool>(this.ReceiveDestroy));
		// Stays disabled until MakeBall or ReceiveEnable enables it after setting up the flight.
		base.enabled = false;
	}

	protected override void OnDestroy()
	{
		if (this.effects != null)
		{
			using (List<IBaseEffect>.Enumerator enumerator = this.effects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IBaseEffect current = enumerator.Current;
					if (current != null)
					{
						// Stops the attached element effects when the ball goes away.
						current.StopEffect();
					}
				}
			}
		}
		base.OnDestroy();
	}

	private bool TraceDamage(Vector3 sP, Vector3 tP)
	{
		this.hit.Position = sP;
		// TraceLine takes tP by reference, so after a hit tP is where the ball is then placed,
		// raised by the fly height.
		if (MagicUtility.TraceLine(sP, ref tP, this._width, this.hit, this.hitFunc))
		{
			// Exploding balls call onExplode and die without the die effect; piercing Earth balls
			// die with the effect only once their damage reaches 0; non-overkill balls die with
			// the effect on any hit.
			if (this._doOverkill)
			{
				if (this.shouldExplode)
				{
					tP.y += this._flyHeight;
					base.transform.position = tP;
					if (this.onExplode != null)
					{
						this.onExplode(this);
					}
					this.SendDestroy(false);
					return true;
				}
				if (this.hitData[0].Damage <= 0f)
				{
					tP.y += this._flyHeight;
					base.transform.position = tP;
					this.SendDestroy(true);
					return true;
				}
			}
			else
			{
				tP.y += this._flyHeight;
				base.transform.position = tP;
				this.SendDestroy(true);
				return true;
			}
		}
		return false;
	}

	protected override void DoFixedUpdate()
	{
		if (this._spinSpeed != 0f)
		{
			base.transform.Rotate(new Vector3(0f, 0f, this._spinSpeed * Mathf.Deg2Rad), Space.Self);
		}
		if (this.moveTimer != null)
		{
			this.moveTimer.Update(Time.deltaTime);
			Vector3 groundPos = base.transform.position;
			groundPos.y -= this._flyHeight;
			// Position follows the timer's progress; at 0.25 of an 18-unit flight the ball is 4.5
			// units from its start.
			Vector3 nextGroundPos = this.startPoint + this.moveDist * this.moveTimer.Percent;
			if (!this.isHarmless && this.TraceDamage(groundPos, nextGroundPos))
			{
				return;
			}
			Vector3 position = nextGroundPos;
			position.y += this._flyHeight;
			base.transform.position = position;
			// At the end of the flight only the owner destroys the ball, without the die effect;
			// remote copies wait for the destroy RPC.
			if (!this.isHarmless && this.moveTimer.Done)
			{
				this.SendDestroy(false);
			}
		}
	}
}
