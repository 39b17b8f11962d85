using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Element resistance")]
public class ElementResistanceModifying : ModifyingBase
{
	[SerializeField]
	private Elements[] _elements;
	[SerializeField]
	private float _resistance;

	private Elements elementMask;
	private float multiplier = 1f;

	public override float Enable(IEntity entity, float multiplier)
	{
		this.multiplier = multiplier;
		return 0f;
	}

	protected override void Awake()
	{
		base.Awake();
		foreach (Elements element in _elements)
			elementMask |= element;
	}

	/// <summary>
	/// The part of the damage of the element that is taken away.
	/// </summary>
	public float Modifier(Elements element)
	{
		if ((element & elementMask) == Elements.None)
			return 0f;
		return _resistance * multiplier;
	}
}
