/*
 * Status component configured from the Statusable section of a shared EntityData asset; Info is
 * set after the base Awake, and GetInfo returns that section.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Statusable (config)")]
public class ConfigStatusable : StatusableBase
{
	[SerializeField]
	private EntityData _configData;

	protected override void Awake()
	{
		base.Awake();
		base.Info = this._configData.Statusable;
	}

	public override StatusableBase.StatusableInfo GetInfo()
	{
		return this._configData.Statusable;
	}
}
