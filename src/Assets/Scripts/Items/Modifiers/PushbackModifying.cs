/*
 * Stores the multiplier passed to Enable and returns the configured pushback addition scaled by
 * it; before Enable the multiplier is 1.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Pushback")]
public class PushbackModifying : ModifyingBase
{
	[SerializeField]
	private float _addPercent;

	private float multiplier = 1f;

	public override float Enable(IEntity entity, float multiplier)
	{
		this.multiplier = multiplier;
		return 0f;
	}

	public float Modifier()
	{
		return _addPercent * multiplier;
	}
}
