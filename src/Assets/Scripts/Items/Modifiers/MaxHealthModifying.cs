/*
 * While enabled, sets the entity's KillableBase total health scale to the configured modifier
 * times the multiplier. Disable puts back the scale saved at Enable. An entity without a
 * KillableBase is left unchanged.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Max health")]
public class MaxHealthModifying : ModifyingBase
{
    [SerializeField]
    private float _modifier = 1f;
    private float previousModifier;
    private KillableBase killable;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.killable = entity.GameObject.GetComponent<KillableBase>();
        if ((UnityEngine.Object)this.killable != (UnityEngine.Object)null)
        {
            // The current scale is saved so that Disable can restore it.
            this.previousModifier = this.killable.TotalHealthScale;
            this.killable.TotalHealthScale = this._modifier * multiplier;
        }
        return 0.0f;
    }

    public override void Disable()
    {
        if (!((UnityEngine.Object)this.killable != (UnityEngine.Object)null))
            return;
        this.killable.TotalHealthScale = this.previousModifier;
    }
}
