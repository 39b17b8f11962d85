/*
 * Default modifier behaviour: Enable returns 0, while Disable and the fixed update do nothing.
 */
using UnityEngine;

public abstract class ModifyingBase : PauseableUpdateBehaviour
{
    public virtual float Enable(IEntity entity, float multiplier)
    {
        return 0f;
    }

    public virtual void Disable()
    {
    }

    protected override void DoFixedUpdate()
    {
    }
}
