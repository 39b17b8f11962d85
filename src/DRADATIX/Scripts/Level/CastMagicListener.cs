/*
 * Fires OnFire when the level reports a cast whose event id, caster, magic and element list match
 * the configured matchers. It hooks the level's magic event in Start and unhooks it in OnDestroy,
 * counting matching casts so that firing only happens inside the countMin..countMax window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Cast magic")]
public class CastMagicListener : LevelEventListenerBase
{
	[SerializeField]
	private int _eventId = -1;
	[SerializeField]
	private EntityMatcher _entity;
	[SerializeField]
	private MagicMatcher _magic;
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
		this.levelData.OnMagic += new LevelData.OnMagicEventFunc(this.OnCastMagic);
	}

	private void OnShouldReset()
	{
		this.Start();
	}

	private void OnDestroy()
	{
		if (null != this.levelData)
		{
			this.levelData.OnMagic -= new LevelData.OnMagicEventFunc(this.OnCastMagic);
		}
	}

	private void OnCastMagic(int id, IEntity entity, IMagicInfo magic, List<Element> elements)
	{
		if (this.OnFire != null && id == this._eventId && this.CanFire && this._entity.Match(entity) && this._magic.Match(magic, elements))
		{
			this.fireCounter++;
			// A countMax of zero or less leaves no upper bound; with min 1 and max 0, every match
			// fires.
			if (this.fireCounter >= this._countMin && (this._countMax <= 0 || this.fireCounter <= this._countMax))
			{
				this.OnFire();
			}
			// Destroying the object here also unhooks it from the level through OnDestroy.
			if (this._countMax > 0 && this.fireCounter >= this._countMax)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
