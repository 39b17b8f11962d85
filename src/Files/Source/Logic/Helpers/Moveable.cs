/*
 * Movement component whose serialized info block is set before the base Awake runs.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Moveable")]
public class Moveable : MoveableBase
{
	[SerializeField]
	private MoveableBase.MoveableInfo _info;

	protected override void Awake()
	{
		base.Info = this._info;
		base.Awake();
	}
}
