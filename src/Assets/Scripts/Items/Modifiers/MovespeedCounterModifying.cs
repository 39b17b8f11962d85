/*
 * Passes the incoming multiplier, further scaled by the level-counter curve, to the move-speed
 * modifier. The curve is evaluated once, at Enable.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Movespeed (counter)")]
public class MovespeedCounterModifying : MovespeedModifying
{
    [SerializeField]
    private LevelCounterCoupler _counterData;

    public override float Enable(IEntity entity, float multiplier)
    {
        return base.Enable(entity, multiplier * this._counterData.GetMultiplier());
    }
}
