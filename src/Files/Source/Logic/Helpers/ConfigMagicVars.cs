/*
 * Magic-variable component configured from a shared EntityData asset, with Info set before the
 * base Awake runs.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Magic vars (Config)")]
public class ConfigMagicVars : MagicVarsBase
{
	[SerializeField]
	private EntityData _config;

	protected override void Awake()
	{
		base.Info = this._config.MagicVars;
		base.Awake();
	}
}
