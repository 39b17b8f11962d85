/*
 * Strikes lightning at random points within the level bounds, at random intervals, until its
 * duration runs out. StartWeather must run before the fixed updates: it sets both timers, spawns
 * the lasting visual effect, and builds the hit data and callback that each bolt uses. Each bolt
 * hits entities within _damageRadius and shows a bolt effect, either locally or through an RPC
 * when networking is in use. In harmless mode no bolts strike, and the timer does not destroy the
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThunderWeather : MagicWeatherObject
{
	/// <summary>
	/// Element whose damage is scaled so that a bolt deals _baseDamage.
	/// </summary>
	[SerializeField]
	private Elements _damageType = Elements.Thunder;

	[SerializeField]
	private float _baseDamage = 400f;

	[SerializeField]
	private float _damageRadius = 1f;

	[SerializeField]
	private float _minTimePerBolt = 1f;

	[SerializeField]
	private float _maxTimePerBolt = 3f;

	[SerializeField]
	private BaseEffect _startEffect;

	[SerializeField]
	private BaseQuickEffect _boltEffect;

	private float timer;

	private float boltTimer;

	private bool harmless;

	private HitData hitData;

	private MagicUtility.OnHitEntityFunc hitFunc;

	private RpcWrapper<Vector3> createEffectRpc;

	private IBaseEffect weatherEffect;

	[RPC]
	private void RPC_CreateThunderEffect(Vector3 pos)
	{
		Services.Factory.CreateQuickEffect(_boltEffect, pos, 1f);
	}

	protected override void Awake()
	{
		base.Awake();
		if (Services.NetworkManager.NetworkInUse)
		{
			// The wrapper exists only with networking; when it stays null, bolt effects are
			// created locally instead.
			createEffectRpc = new RpcWrapper<Vector3>(base.networkView, RPC_CreateThunderEffect);
		}
	}

	protected override void OnDestroy()
	{
		if (weatherEffect != null)
		{
			// Stops the effect started in StartWeather; it is null if StartWeather never ran.
			weatherEffect.StopEffect();
		}
		hitFunc = null;
		base.OnDestroy();
	}

	protected override void OnKilled()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public override void StartWeather(Vector3 pos, float lastingTime, int attackId, byte attackIdVar, bool harmless)
	{
		this.harmless = harmless;
		base.transform.position = pos;
		timer = lastingTime;
		boltTimer = UnityEngine.Random.Range(_minTimePerBolt, _maxTimePerBolt);
		weatherEffect = Services.Factory.CreateEffect(_startEffect, new BaseEffectParams
		{
			owner = base.gameObject
		}, pos, 1f);
		HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
		options.knockdown = true;
		options.attackId = attackId;
		options.attackIdVar = attackIdVar;
		Element elementForType = Services.LogicData.Elements.GetElementForType(_damageType);
		// The first argument is _baseDamage divided by the element's BaseDamage, e.g. 400 / 100 =
		// 4.
		List<QuickElement> element = Element.Combine(_baseDamage / elementForType.BaseDamage, elementForType, DefaultLogicModifier.Global);
		hitData = new HitData(DefaultLogicModifier.Global, pos, element, HitData.HitMode.Normal, 0f, options);
		hitFunc = HitEntity;
	}

	private bool HitEntity(IEntity entity, HitData hit)
	{
		// Counts as a hit unless the entity reports the hit as ignored; no source entity is
		// passed.
		return entity.DoHit(null, hit).Mode != HitResult.HitMode.Ignored;
	}

	protected override void DoFixedUpdate()
	{
		timer -= Time.deltaTime;
		boltTimer -= Time.deltaTime;
		if (!harmless && boltTimer <= 0f)
		{
			// Picks X and Y uniformly within the level bounds, giving a new spot for each bolt.
			Vector3 boltPos = new WorldPosition
			{
				X = UnityEngine.Random.Range(Services.LevelManager.LevelBounds.xMin, Services.LevelManager.LevelBounds.xMax),
				Y = UnityEngine.Random.Range(Services.LevelManager.LevelBounds.yMin, Services.LevelManager.LevelBounds.yMax)
			};
			MagicUtility.TraceAreaLevelCollider(_damageRadius, boltPos, hitData, hitFunc);
			if (createEffectRpc == null)
			{
				Services.Factory.CreateQuickEffect(_boltEffect, boltPos, 1f);
			}
			else
			{
				// RPCMode.All also runs the RPC on this machine, so no separate local effect is
				// created here.
				createEffectRpc.Call(RPCMode.All, boltPos);
			}
			// The next bolt comes after a fresh random delay between the minimum and maximum.
			boltTimer = UnityEngine.Random.Range(_minTimePerBolt, _maxTimePerBolt);
		}
		// Harmless weather is never destroyed by its timer here.
		if (!harmless && timer <= 0f)
		{
			DoDestroy();
		}
	}
}
