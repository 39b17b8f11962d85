/*
 * An action that, when its listener fires, shakes the target transform. It attaches a new
 * CutsceneShaker to the target and starts it with the configured duration, frequency, speed and
 * x/y ranges, then optionally destroys itself.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Shake object")]
public class ShakeObjectAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private Transform _object;
	[SerializeField]
	private MinMaxRange _xRange;
	[SerializeField]
	private MinMaxRange _yRange;
	[SerializeField]
	private float _time = 4f;
	[SerializeField]
	private float _freq = 10f;
	[SerializeField]
	private float _speed = 4f;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoShakeAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoShakeAction);
		}
	}

	private void DoShakeAction()
	{
		// A fresh shaker component is added on every fire, so if the action is kept alive,
		// repeated fires leave several shakers on the target.
		CutsceneShaker cutsceneShaker = this._object.gameObject.AddComponent<CutsceneShaker>();
		cutsceneShaker.StartShake(this._time, this._freq, this._speed, this._xRange, this._yRange);
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
