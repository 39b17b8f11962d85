/*
 * Health component whose settings come from the Killable section of a shared EntityData asset;
 * Info is set after the base Awake, and GetInfo returns the same section.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Killable (Config)")]
public class ConfigKillable : KillableBase
{
	[SerializeField]
	private EntityData _configData = null;

	protected override void Awake()
	{
		base.Awake();
		base.Info = this._configData.Killable;
	}

	public override KillableBase.KillableInfo GetInfo()
	{
		return this._configData.Killable;
	}
}
