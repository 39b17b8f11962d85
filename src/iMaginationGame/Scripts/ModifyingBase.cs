/*
 * Returns the element mask for the requested weak, strong or immune mode by passing the matching
 * inspector array to Element.FromElementsArray, and returns none for any other mode.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Weaknesses")]
public class WeaknessModifying : ModifyingBase {
	[SerializeField] private Elements[] _weak;
	[SerializeField] private Elements[] _strong;
	[SerializeField] private Elements[] _immune;

	public Elements GetModifier(WeaknessModifierMode mode) {
		switch (mode) {
		case WeaknessModifierMode.Weak:
			return Element.FromElementsArray(_weak);
		case WeaknessModifierMode.Strong:
			return Element.FromElementsArray(_strong);
		case WeaknessModifierMode.Immune:
			return Element.FromElementsArray(_immune);
		}

		return Elements.None;
	}
}
