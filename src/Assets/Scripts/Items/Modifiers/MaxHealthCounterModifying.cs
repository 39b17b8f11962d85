/*
 * Passes the incoming multiplier, further scaled by the level-counter curve, to the max-health
 * modifier. The curve is evaluated once, at Enable.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Max health (counter)")]
public class MaxHealthCounterModifying : MaxHealthModifying
{
    [SerializeField]
    private LevelCounterCoupler _counterData;

    public override float Enable(IEntity entity, float multiplier)
    {
        return base.Enable(entity, multiplier * this._counterData.GetMultiplier());
    }
}
