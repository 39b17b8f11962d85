/*
 * Magic-variable component whose serialized info block is set before the base Awake runs.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Magic vars")]
public class MagicVars : MagicVarsBase
{
	[SerializeField]
	private MagicVarsBase.MagicVarsInfo _info;

	protected override void Awake()
	{
		base.Info = this._info;
		base.Awake();
	}
}
