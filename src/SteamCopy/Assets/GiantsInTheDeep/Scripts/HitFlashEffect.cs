/*
 * Flashes a material's color from black to _targetColor and back over _flashTime, using two
 * half-length timers. After the return half it stops the color change and destroys its own game
 * object, so ReadyToBeRemoved can always report true.
 */
using UnityEngine;

public class HitFlashEffect : BaseEffect
{
	[SerializeField]
	private Color _targetColor;
	[SerializeField]
	private float _flashTime;

	private EffectColor changeColor;
	private Timer freezeTimer;
	private Color startColor;
	private bool reverse;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            return true;
        }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
		changeColor = effectParams.baseMaterial.color;
        startColor = Color.black;
		// This is the first half. For example, a _flashTime of 0.2 gives 0.1 s going to the target
		// color and 0.1 s coming back.
		freezeTimer = new Timer (_flashTime * 0.5f);
    }

    protected override void StopEffect()
    {
		changeColor.Stop();
		changeColor = null;
    }

    protected override void DoFixedUpdate()
    {
		if( changeColor != null )
		{
			freezeTimer.Update (Time.deltaTime);

			// In the return half the lerp runs backward from the target color toward black as the
			// new timer fills.
			if (reverse)
			{
				changeColor.SetColor(Color.Lerp(startColor, _targetColor, 1f - freezeTimer.Percent));
				
				if( freezeTimer.Done )
				{
					changeColor.Stop();
					changeColor = null;
					Destroy (gameObject);
					return;
				}
			}
			else
			{
				changeColor.SetColor(Color.Lerp(startColor, _targetColor, freezeTimer.Percent));

				if( freezeTimer.Done )
				{
					freezeTimer = new Timer (_flashTime * 0.5f);
					reverse = true;
				}
			}
		}
		else
		{
			// After StopEffect has cleared the color change, only the timer is stopped here.
			freezeTimer.Stop();
		}

        base.DoFixedUpdate();
    }
}
