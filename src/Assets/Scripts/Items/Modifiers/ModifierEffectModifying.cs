/*
 * Enable returns the configured factor times the incoming multiplier, unlike the other modifiers
 * shown here, which return 0.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Multiply modifiers")]
public class ModifierEffectModifying : ModifyingBase
{
	[SerializeField]
	private float _multiplier;

	public override float Enable(IEntity entity, float multiplier)
	{
		return _multiplier * multiplier;
	}
}
