/*
 * Scales the object by a curve over a set time, starting from its scale at Start. Each
 * DoFixedUpdate call advances a timer, samples the curve at the clamped fraction and multiplies
 * the base scale by it. When the time runs out, it either wraps the timer or disables the
 * component.
 */
using UnityEngine;

/// <summary>
/// Simple class that scales the current object according to an anim curve.
/// </summary>
public class ScalingObject : PauseableUpdateBehaviour 
{

    // Scale time in seconds.
    [SerializeField]
    private float _scaleTime = 1.0f;

    // Scaling curve.
    [SerializeField]
    private AnimationCurve _scaleCurve = null;

    [SerializeField]
    private bool _worldPosition = true;
    [SerializeField]
    private bool _isBackground;

    [SerializeField]
    private bool _loop;


    private Vector3 baseScale;
    private float timer = 0.0f;


	void Start()
    {
        if (_worldPosition)
        {
            if (_isBackground)
            {
                transform.position = ((WorldPosition)transform.position).ToBackground();
            }
            else
            {
                transform.position = (WorldPosition)transform.position;
            }
        }

        baseScale = transform.localScale;
        // Applies the curve's value at 0 straight away, before the first timed step.
        transform.localScale = baseScale * _scaleCurve.Evaluate(0.0f);
    }

    protected override void DoFixedUpdate()
    {        
        timer += Time.deltaTime;

        float t = Mathf.Min(1.0f, timer / _scaleTime);
        transform.localScale = baseScale * _scaleCurve.Evaluate(t);

        if (timer >= _scaleTime)
        {
            if (_loop)
            {
                // Subtracting keeps any overshoot; with a time of 1 and a timer of 1.02, the next
                // cycle starts at 0.02.
                timer -= _scaleTime;
            }
            else
            {
                enabled = false;
            }
        }
    }
}
