/*
 * Awake merges the configured element flags once. Modifier reports whether a given element shares
 * any flag with them, independent of Enable and the multiplier.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Prevent element danger")]
public class PreventElementDangerModifying : ModifyingBase
{
	[SerializeField]
	private Elements[] _elements;

	private Elements elementMask;

	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < _elements.Length; i++)
		{
			Elements elements = _elements[i];
			elementMask |= elements;
		}
	}

	public bool Modifier(Elements element)
	{
		return (element & elementMask) != 0;
	}
}
