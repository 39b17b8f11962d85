/*
 * Holds the outcome of an on-death hook; results fold together through Add, which ORs the mode
 * bits and sums the minimum health.
 */
using UnityEngine;

/// <summary>The result of an on-death hook.</summary>
public struct OnDeathModifierResult
{
    public OnDeathModifierResultType mode;
    public float minHealth;

    public OnDeathModifierResult(OnDeathModifierResultType m, float h)
    {
        this.mode = m;
        this.minHealth = h;
    }

    private static OnDeathModifierResult normal = new OnDeathModifierResult(OnDeathModifierResultType.Normal, 0);

    public void Add(OnDeathModifierResult other)
    {
        mode |= other.mode;
        minHealth += other.minHealth;
    }

    public static OnDeathModifierResult Normal
    {
        get
        {
            // Returns a copy of the stored struct, so callers cannot change the shared default.
            return normal;
        }
    }
}
