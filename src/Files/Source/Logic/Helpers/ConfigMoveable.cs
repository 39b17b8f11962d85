/*
 * Movement component configured from a shared EntityData asset, with Info set before the base
 * Awake runs.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Moveable (Config)")]
public class ConfigMoveable : MoveableBase
{
	[SerializeField]
	private EntityData _configData = null;

	protected override void Awake()
	{
		base.Info = this._configData.Moveable;
		base.Awake();
	}
}
