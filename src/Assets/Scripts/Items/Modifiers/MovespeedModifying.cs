/*
 * Stores the multiplier passed to Enable and returns the configured speed percent scaled by it.
 * For example, 20 with multiplier 1.5 gives 30.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Movespeed")]
public class MovespeedModifying : ModifyingBase
{
    [SerializeField]
    private float _speedPercent;
    private float multiplier = 1f;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.multiplier = multiplier;
        return 0.0f;
    }

    public float Modifier()
    {
        return this._speedPercent * this.multiplier;
    }
}
