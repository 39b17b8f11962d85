/*
 * Health component configured from a serialized info block on the component; Info is set after the
 * base Awake, and GetInfo returns it.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Killable")]
public class Killable : KillableBase
{
	[SerializeField]
	private KillableBase.KillableInfo _info;

	protected override void Awake()
	{
		base.Awake();
		base.Info = this._info;
	}

	public override KillableBase.KillableInfo GetInfo()
	{
		return this._info;
	}
}
