/*
 * Copies each configured child effect under itself, starts every copy with the same power, and
 * reports ready once each copy is gone or ready itself. StartEffect and StartDirEffect build the
 * copies the same way. They differ only in passing a scalar or a vector power to the copies. One
 * of them must run before the first fixed update, because the ready check walks the copy array.
 */
using UnityEngine;

public class QuickCompoundEffect : BaseQuickEffect
{
    [SerializeField]
    private BaseQuickEffect[] _effects;

    private BaseQuickEffect[] instantiatedEffects;
    private bool isDone = false;

    public override bool ReadyToBeRemoved
    {
        get
        {
            return isDone;
        }
    }

    protected override void DoFixedUpdate()
    {
        // With no configured effects the loop is empty, and the effect is ready on its first fixed
        // step.
        isDone = true;
        foreach (BaseQuickEffect effect in instantiatedEffects)
        {
            if (effect != null && !effect.ReadyToBeRemoved)
            {
                isDone = false;
                break;
            }
        }
        base.DoFixedUpdate();
    }

    protected internal override void StartEffect(float power)
    {
        instantiatedEffects = new BaseQuickEffect[_effects.Length];
        
        Vector3 effectPos = transform.position;
        Quaternion effectRot = transform.rotation;
        
        for (int i = 0; i < _effects.Length; i++)
        {
            // A child prefab's own position and rotation act as offsets from this effect. For
            // example, this effect at (2,0,0) and a prefab at (0,1,0) give (2,1,0).
            Vector3 pos = effectPos + _effects[i].transform.position;
            Quaternion rot = effectRot * _effects[i].transform.rotation;
            instantiatedEffects[i] = (BaseQuickEffect)Instantiate(_effects[i], pos, rot);
            instantiatedEffects[i].transform.parent = transform;
        }
        
        // Every copy exists and is parented before any of them is started.
        foreach (BaseQuickEffect effect in instantiatedEffects)
        {
            effect.StartEffect(power);
        }
        
        // This is cleared last, so a start call resets any true value left by an earlier fixed
        // step.
        isDone = false;
    }

    protected internal override void StartDirEffect(Vector3 power)
    {
        instantiatedEffects = new BaseQuickEffect[_effects.Length];

        Vector3 effectPos = transform.position;
        Quaternion effectRot = transform.rotation;

        for (int i = 0; i < _effects.Length; i++)
        {
            Vector3 pos = effectPos + _effects[i].transform.position;
            Quaternion rot = effectRot * _effects[i].transform.rotation;
            instantiatedEffects[i] = (BaseQuickEffect)Instantiate(_effects[i], pos, rot);
            instantiatedEffects[i].transform.parent = transform;
        }

        foreach (BaseQuickEffect effect in instantiatedEffects)
        {
            effect.StartDirEffect(power);
        }

        isDone = false;
    }
}
