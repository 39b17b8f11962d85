/*
 * On every death hook, returns a prevent-death result carrying the configured minimum health,
 * whatever the attacker or hit.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Invincibility")]
public class InvincibilityModifying : OnDeathHookable
{
    [SerializeField]
    private float _minHealth = 1f;

    public override OnDeathModifierResult Fire(IEntity attacker, HitData hitData)
    {
        return new OnDeathModifierResult(OnDeathModifierResultType.PreventDeath, this._minHealth);
    }
}
