using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Element damage")]
public class ElementDamageModifying : ModifyingBase
{
	[SerializeField]
	private Elements[] _elements;
	[SerializeField]
	private float _damagePercent;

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

	public float Modifier(Elements element)
	{
		if ((element & elementMask) == Elements.None)
			return 0f;
		return _damagePercent * multiplier;
	}
}
