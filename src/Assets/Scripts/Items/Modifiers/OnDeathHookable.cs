/*
 * Base for modifiers that return a result for an attacker's fatal hit.
 */
using UnityEngine;

public abstract class OnDeathHookable : ModifyingBase
{
	public abstract OnDeathModifierResult Fire(IEntity attacker, HitData hitData);
}
