using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Entity type damage")]
public class EntityTypeDamageModifying : ModifyingBase
{
	[SerializeField]
	private EntityMatcher _entity;
	[SerializeField]
	private float _damagePercent;

	private float multiplier = 1f;

	public override float Enable(IEntity entity, float multiplier)
	{
		this.multiplier = multiplier;
		return 0f;
	}

	public float Modifier(IEntity entity)
	{
		if (_entity == null || !_entity.Match(entity))
			return 0f;
		return _damagePercent * multiplier;
	}
}
