/*
 * Enable merges the configured prevention flags into one mask, resetting it to None first so flags
 * from a previous Enable are not kept. TotalResultsPrevention returns that mask.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Level results")]
public class LevelResultsModifying : ModifyingBase
{
	[SerializeField]
	private ResultPreventionMode[] _flags;

	private ResultPreventionMode totalMode;

	public override float Enable(IEntity entity, float multiplier)
	{
		totalMode = ResultPreventionMode.None;
		for (int i = 0; i < _flags.Length; i++)
		{
			ResultPreventionMode resultPreventionMode = _flags[i];
			totalMode |= resultPreventionMode;
		}
		return 0f;
	}

	public ResultPreventionMode TotalResultsPrevention()
	{
		return totalMode;
	}
}
