using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Damage distance")]
public class DamageDistanceModifying : ModifyingBase
{
	[SerializeField]
	private float _nearDistance = 1f;
	[SerializeField]
	private float _farDistance = 8f;
	[SerializeField]
	private float _nearPercent;
	[SerializeField]
	private float _farPercent;

	private float multiplier = 1f;

	public override float Enable(IEntity entity, float multiplier)
	{
		this.multiplier = multiplier;
		return 0f;
	}

	/// <summary>
	/// The damage change for a hit from P0 (the attacker) on P.
	/// </summary>
	public float Modifier(Vector3 P0, Vector3 P)
	{
		float distance = WorldPosition.Distance(P0, P);
		float t = Mathf.InverseLerp(_nearDistance, _farDistance, distance);
		return Mathf.Lerp(_nearPercent, _farPercent, t) * multiplier;
	}
}
