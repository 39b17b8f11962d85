/*
 * Merges several child listeners into one. Each child's OnFire is routed to DoFire, which counts
 * fires from all children together and forwards its own OnFire inside the countMin..countMax
 * window. Children are hooked in Start and unhooked in OnDestroy.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Combine")]
public class CombinedListener : LevelEventListenerBase
{
	[SerializeField]
	private LevelEventListenerBase[] _listeners;
	[SerializeField]
	private int _countMin;
	[SerializeField]
	private int _countMax;
	private int fireCounter;

	public override event LevelEventListenerBase.FireFunc OnFire;

	private void Start()
	{
		if (this._listeners != null)
		{
			LevelEventListenerBase[] listeners = this._listeners;
			for (int i = 0; i < listeners.Length; i++)
			{
				LevelEventListenerBase levelEventListenerBase = listeners[i];
				levelEventListenerBase.OnFire += new LevelEventListenerBase.FireFunc(this.DoFire);
			}
		}
	}

	private void OnDestroy()
	{
		if (this._listeners != null)
		{
			LevelEventListenerBase[] listeners = this._listeners;
			for (int i = 0; i < listeners.Length; i++)
			{
				LevelEventListenerBase levelEventListenerBase = listeners[i];
				if (null != levelEventListenerBase)
				{
					levelEventListenerBase.OnFire -= new LevelEventListenerBase.FireFunc(this.DoFire);
				}
			}
		}
	}

	private void DoFire()
	{
		// Fires from different children add to one shared counter, so two children firing once
		// each reach a countMin of 2.
		if (this.CanFire && this.OnFire != null)
		{
			this.fireCounter++;
			if (this.fireCounter >= this._countMin && (this._countMax <= 0 || this.fireCounter <= this._countMax))
			{
				this.OnFire();
			}
			// A positive countMax destroys the combiner once it is reached, and OnDestroy then
			// detaches it from every child.
			if (this._countMax > 0 && this.fireCounter >= this._countMax)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
