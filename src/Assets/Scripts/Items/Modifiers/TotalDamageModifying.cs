/*
 * Supplies a damage adjustment, the configured value times the multiplier from Enable, through the
 * getter that matches the mode. The other getter returns 0, so adding both gives just the active
 * value.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Total damage")]
public class TotalDamageModifying : ModifyingBase
{
    public enum Mode
    {
        Percent,
        Absolute,
    }

    [SerializeField]
    private TotalDamageModifying.Mode _mode;
    [SerializeField]
    private float _value;
    private float multiplier = 1f;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.multiplier = multiplier;
        return 0.0f;
    }

    public float PercentModifier()
    {
        // For example, value 10 with multiplier 1.5 in Percent mode gives 15 here and 0 from
        // AbsoluteModifier.
        return this._mode == TotalDamageModifying.Mode.Percent ? this._value * this.multiplier : 0.0f;
    }

    public float AbsoluteModifier()
    {
        return this._mode == TotalDamageModifying.Mode.Absolute ? this._value * this.multiplier : 0.0f;
    }
}
