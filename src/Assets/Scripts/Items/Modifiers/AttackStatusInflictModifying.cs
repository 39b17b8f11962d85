using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Attack status inflict")]
public class AttackStatusInflictModifying : ModifyingBase
{
	[SerializeField]
	private StatusConditions[] _statuses;

	private StatusConditions statusMask;

	protected override void Awake()
	{
		base.Awake();
		foreach (StatusConditions status in _statuses)
			statusMask |= status;
	}

	/// <summary>
	/// The statuses added to every attack.
	/// </summary>
	public StatusConditions Modifier()
	{
		return statusMask;
	}
}
