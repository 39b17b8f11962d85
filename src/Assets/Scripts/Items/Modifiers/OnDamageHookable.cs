/*
 * Base for modifiers fired with an attacker and its hit data.
 */
using UnityEngine;

public abstract class OnDamageHookable : ModifyingBase
{
	public abstract void Fire(IEntity attacker, HitData hitData);
}
