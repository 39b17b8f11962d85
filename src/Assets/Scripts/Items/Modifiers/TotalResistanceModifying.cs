/*
 * Supplies a resistance modifier scaled by the multiplier from Enable, and reports whether a
 * status condition overlaps any configured prevented status.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Total resistance")]
public class TotalResistanceModifying : ModifyingBase
{
    [SerializeField]
    private float _value;
    [SerializeField]
    private StatusConditions[] _preventStatuses;
    private float multiplier = 1f;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.multiplier = multiplier;
        return 0.0f;
    }

    public float Modifier()
    {
        // The sign is flipped, so a value of 0.2 with multiplier 1 returns −0.2.
        return -this._value * this.multiplier;
    }

    public bool PreventStatus(StatusConditions condition)
    {
        if (this._preventStatuses != null)
        {
            foreach (StatusConditions preventStatus in this._preventStatuses)
            {
                // The check is a bitwise overlap, so a combined condition is prevented if any of
                // its flags is listed. A null or empty list prevents nothing.
                if ((preventStatus & condition) != StatusConditions.None)
                    return true;
            }
        }
        return false;
    }
}
