/*
 * Fires OnFire when the level reports a death whose event id, victim, killer and death info all
 * match the configured matchers. It counts matching deaths so that firing happens only inside a
 * window. It hooks the level's kill event in Start and unhooks it in OnDestroy, so the level data
 * must exist by the time Start runs.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Advanced entity death")]
public class AdvKilledEntityListener : LevelEventListenerBase
{
	[SerializeField]
	private int _eventId = -1;
	[SerializeField]
	private EntityMatcher _target;
	[SerializeField]
	private EntityMatcher _killer;
	[SerializeField]
	private DeathMatcher _death;
	[SerializeField]
	private int _countMin;
	[SerializeField]
	private int _countMax;
	private LevelData levelData;
	private int fireCounter;

	public override event LevelEventListenerBase.FireFunc OnFire;

	private void Start()
	{
		this.levelData = Services.LevelManager.LevelData;
		this.levelData.OnKilledEntity += new LevelData.OnKilledEntityEventFunc(this.OnDeath);
	}

	private void OnShouldReset()
	{
		this.Start();
	}

	private void OnDestroy()
	{
		if (null != this.levelData)
		{
			this.levelData.OnKilledEntity -= new LevelData.OnKilledEntityEventFunc(this.OnDeath);
		}
	}

	private void OnDeath(int id, IEntity victim, IEntity killer, KillableBase.DeathInfo deathInfo)
	{
		if (this.OnFire != null && id == this._eventId && this.CanFire && this._target.Match(victim) && this._death.Matches(deathInfo) && this._killer.Match(killer))
		{
			this.fireCounter++;
			// Fires from the countMin-th match up to countMax, where a countMax of zero or less
			// means no upper bound; with min 2 and max 3, match 1 is skipped and matches 2 and 3
			// fire.
			if (this.fireCounter >= this._countMin && (this._countMax <= 0 || this.fireCounter <= this._countMax))
			{
				this.OnFire();
			}
			// Reaching a positive countMax removes the listener, so it cannot fire past the
			// window.
			if (this._countMax > 0 && this.fireCounter >= this._countMax)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
