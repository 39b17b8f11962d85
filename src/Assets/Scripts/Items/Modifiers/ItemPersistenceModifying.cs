/*
 * Stores the multiplier passed to Enable and returns the configured persistence chance scaled by
 * it; before Enable the multiplier is 1.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Item persistence")]
public class ItemPersistenceModifying : ModifyingBase
{
	[SerializeField]
	private float _persistenceChance;

	private float multiplier = 1f;

	public override float Enable(IEntity entity, float multiplier)
	{
		this.multiplier = multiplier;
		return 0f;
	}

	public float Modifier()
	{
		return _persistenceChance * multiplier;
	}
}
