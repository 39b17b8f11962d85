/*
 * Weather object that spawns meteors at random points inside the level bounds, at random
 * intervals, for a set lifetime. StartWeather sets both timers and creates the opening effect.
 * Each fixed update counts the timers down and spawns a local meteor. When networking is in use,
 * it also asks the other peers by RPC to spawn one at the same position. Harmless weather spawns
 * nothing.
 */
using System;
using UnityEngine;

public class MeteorWeather : MagicWeatherObject
{
	[SerializeField]
	private float _minTimePerMeteor = 1f;

	[SerializeField]
	private float _maxTimePerMeteor = 3f;

	[SerializeField]
	private float _spawnHeight = 15f;

	[SerializeField]
	private BaseEffect _startEffect;

	[SerializeField]
	private MagicMeteor _meteorPrefab;

	private float timer;

	private float meteorTimer;

	private bool harmless;

	private RpcWrapper<Vector3> createEffectRpc;

	private IBaseEffect weatherEffect;

	[RPC]
	private void RPC_CreateMeteorEffect(Vector3 pos)
	{
		((MagicMeteor)UnityEngine.Object.Instantiate(_meteorPrefab)).StartMeteor(pos, true);
	}

	protected override void Awake()
	{
		base.Awake();
		// The RPC wrapper exists only when networking is in use; offline, the null wrapper makes
		// spawning skip the remote call.
		if (Services.NetworkManager.NetworkInUse)
		{
			createEffectRpc = new RpcWrapper<Vector3>(base.networkView, RPC_CreateMeteorEffect);
		}
	}

	protected override void OnDestroy()
	{
		if (weatherEffect != null)
		{
			weatherEffect.StopEffect();
		}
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
		meteorTimer = UnityEngine.Random.Range(_minTimePerMeteor, _maxTimePerMeteor);
		weatherEffect = Services.Factory.CreateEffect(_startEffect, new BaseEffectParams
		{
			owner = base.gameObject
		}, pos, 1f);
	}

	protected override void DoFixedUpdate()
	{
		timer -= Time.deltaTime;
		meteorTimer -= Time.deltaTime;
		if (!harmless)
		{
			if (meteorTimer <= 0f)
			{
				WorldPosition position = new WorldPosition();
				Rect levelBounds = Services.LevelManager.LevelBounds;
				// Allows up to 21 attempts to find a point outside every level hole, since the
				// post-decrement lets the body rerun while tries counts down from 20 to 1. If
				// every attempt lands in a hole, the last point is used anyway.
				int tries = 20;
				do
				{
					position.X = UnityEngine.Random.Range(levelBounds.xMin, levelBounds.xMax);
					position.Y = UnityEngine.Random.Range(levelBounds.yMin, levelBounds.yMax);
					if (!LevelHole.IsInHole((Vector3)position))
					{
						break;
					}
				}
				while (tries-- > 0);
				Vector3 pos = (Vector3)position;
				// The meteor starts _spawnHeight above the chosen ground point, 15 units by
				// default.
				pos.y += _spawnHeight;
				if (createEffectRpc != null)
				{
					// Remote peers start their copy with true as the second StartMeteor argument,
					// while the local copy gets false.
					createEffectRpc.Call(RPCMode.Others, pos);
				}
				((MagicMeteor)UnityEngine.Object.Instantiate(_meteorPrefab)).StartMeteor(pos, false);
				meteorTimer = UnityEngine.Random.Range(_minTimePerMeteor, _maxTimePerMeteor);
			}
			// This check sits inside the harmless test, so harmless weather is never destroyed by
			// its own countdown.
			if (timer <= 0f)
			{
				DoDestroy();
			}
		}
	}
}
