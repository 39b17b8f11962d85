/*
 * Fires OnFire once in Start, if anything has subscribed and CanFire allows it, then optionally
 * destroys itself.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Awakening")]
public class AwakeningListener : LevelEventListenerBase
{
	[SerializeField]
	private bool _destroyWhenDone;

	public override event LevelEventListenerBase.FireFunc OnFire;

	private void Start()
	{
		if (this.OnFire != null && this.CanFire)
		{
			this.OnFire();
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
