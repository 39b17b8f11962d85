/*
 * When a damage hook's attacker and hit both pass the configured matchers, this modifier adds
 * every configured status to the entity's StatusableBase. Enable fetches that component, so Enable
 * must run before Fire.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Status on damage")]
public class StatusOnDamageModifying : OnDamageHookable
{
    [SerializeField]
    private EntityMatcher _attacker;
    [SerializeField]
    private AttackMatcher _attack;
    [SerializeField]
    private StatusConditions[] _statuses;
    private StatusableBase statusable;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.statusable = entity.GameObject.GetComponent<StatusableBase>();
        return base.Enable(entity, multiplier);
    }

    public override void Fire(IEntity attacker, HitData hitData)
    {
        // Both matchers must pass; if either fails, no status is added.
        if (!(this._attacker.Match(attacker) && this._attack.Matches(hitData)))
            return;
        foreach (StatusConditions status in this._statuses)
            this.statusable.AddStatus(status);
    }
}
