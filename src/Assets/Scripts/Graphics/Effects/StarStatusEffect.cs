/*
 * Cycles a material color through _colors and fades it in from black on start and back out on
 * stop. StartEffect takes the EffectColor from the params and starts the fade timer. Each fixed
 * update blends neighbouring colors by cycle position and scales them toward black by the fade
 * progress. After StopEffect the fade runs backward over half the time; then the EffectColor is
 * stopped and released.
 */
using UnityEngine;

public class StarStatusEffect : BaseEffect
{
    private EffectColor changeColor;
    private Color startColor;

    [SerializeField]
    private float _fadeTime = 0.2f;

    [SerializeField]
    private Color[] _colors;

    [SerializeField]
    private float _cycleTime = 2.0f;

    private Timer fadeTimer;

    private float timer = 0f;

    private bool reverse = false;

    protected override bool ReadyToBeRemoved
    {
        get { return fadeTimer.Done == true; }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        changeColor = effectParams.baseMaterial.color;
        startColor = Color.black;

        fadeTimer = new Timer(_fadeTime);

        reverse = false;
        timer = 0f;
    }

    protected override void StopEffect()
    {
        reverse = true;
        enabled = true;
        fadeTimer = new Timer(_fadeTime * 0.5f);
    }

    protected override void DoFixedUpdate()
    {
        if (changeColor != null)
        {
            timer = Utility.Cycle(timer + Time.deltaTime, 0f, _cycleTime);
            // The cycle position becomes a fractional color index; 4 colors, _cycleTime 2 and
            // timer 1.25 give 2.5, halfway from color 2 to color 3.
            float val = (timer / _cycleTime) * _colors.Length;

            int startIndex = (int)val;
            int endIndex = startIndex + 1;

            // Guards a timer equal to _cycleTime, which would index past the end.
            if (startIndex >= _colors.Length)
            {
                startIndex = 0;
                endIndex = 0;
                val = 0;
            }

            // The last color blends back into the first, so the cycle loops smoothly.
            if (endIndex >= _colors.Length)
            {
                endIndex = 0;
            }

            val -= startIndex;

            Color baseColor = _colors[startIndex] + ((_colors[endIndex] - _colors[startIndex]) * val);

            fadeTimer.Update(Time.deltaTime);
            float mu = fadeTimer.Percent;
            if (reverse)
            {
                mu = 1f - mu;

                if (fadeTimer.Done)
                {
                    changeColor.Stop();
                    changeColor = null;
                    
                    return;
                }
            }

            // mu 0 gives black and mu 1 gives the full cycle color.
            changeColor.SetColor(startColor + ((baseColor - startColor) * mu));
        }
        else
        {
            fadeTimer.Stop();
        }

        base.DoFixedUpdate();
    }
}
