/*
 * Drives an EffectColor from the effect parameters' base material, blending it from black toward
 * _targetColor over _fadeTime while running and back over half that time after stopping.
 * StopEffect switches to reverse with a fresh timer. When that timer finishes, the color handle is
 * stopped and dropped, and removal follows the timer's Done.
 */
using UnityEngine;

//export class=ColdEffect
public class ColdEffect : BaseEffect
{
    [SerializeField]
    private float _fadeTime;

    [SerializeField]
    private Color _targetColor;

    private Timer freezeTimer;
    private Color startColor;

    private EffectColor changeColor;
    
    private bool reverse;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            // freezeTimer exists only after StartEffect, so this must not be read before the
            // effect starts.
            return freezeTimer.Done;
        }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        changeColor = effectParams.baseMaterial.color;
        startColor = Color.black;
        freezeTimer = new Timer(_fadeTime);
        reverse = false;
    }

    protected override void StopEffect()
    {
        reverse = true;
        enabled = true;
        freezeTimer = new Timer(_fadeTime * 0.5f);
    }

    protected override void DoFixedUpdate()
    {
        if (changeColor != null)
        {
            freezeTimer.Update(Time.deltaTime);

            if (reverse)
            {
                // Reverse blends by 1 - Percent: at Percent 0.25 the color is three quarters of
                // the way from black to _targetColor.
                changeColor.SetColor(startColor + (_targetColor - startColor) * (1.0f - freezeTimer.Percent));
                if (freezeTimer.Done)
                {
                    changeColor.Stop();
                    changeColor = null;
                    return;
                }
            }
            else
            {
                if (!freezeTimer.Done)
                {
                    changeColor.SetColor(startColor + (_targetColor - startColor) * freezeTimer.Percent);
                }
            }
        }
        else
        {
            freezeTimer.Stop();
        }
        base.DoFixedUpdate();
    }
}
