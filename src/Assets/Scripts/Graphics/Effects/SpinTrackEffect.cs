/*
 * Moves a child effect along a spinning, wobbling orbit around this object, which is parented to
 * the effect's owner. Each fixed update picks a target point on the orbit and moves a lagging
 * point part of the way there, then passes the new and previous points to the child through
 * SetRange. StartEffect randomizes the radius, speeds and starting phases and creates the child at
 * a start offset scaled by the owner. StopEffect switches to an ending phase in which the target
 * is this object's own position and wobbleTimer counts down; when it runs out the child is stopped
 * and removal is allowed.
 */
using System;
using UnityEngine;

public class SpinTrackEffect : BaseEffect
{
    [SerializeField]
    private BaseEffect _effectObject;

    [SerializeField]
    private Vector3 _startOffset = Vector3.zero;

    [SerializeField]
    private Vector3 _offsetMin = Vector3.zero;

    [SerializeField]
    private Vector3 _offsetMax = Vector3.zero;

    [SerializeField]
    private float _minRadius = 0.5f;

    [SerializeField]
    private float _maxRadius = 0.5f;

    [SerializeField]
    private float _spinSpeedMin = 0.5f;

    [SerializeField]
    private float _spinSpeedMax = 2f;

    [SerializeField]
    private float _wobbleSpeedMin = 0f;

    [SerializeField]
    private float _wobbleSpeedMax = 0.5f;

    [SerializeField]
    private float _xAngleMin = -45f;

    [SerializeField]
    private float _xAngleMax = 45f;

    [SerializeField]
    private float _trackFactor = 2f;

    [SerializeField]
    private float _endTime = 0.125f;

    private IBaseEffect effect;

    private Vector3 lastPosition;

    private Vector3 dir = Vector3.zero;
    private float spinSpeed = 0f;
    private float spinTimer = 0f;
    private float wobbleSpeed = 0f;
    private float wobbleTimer = 0f;

    private bool ending = false;

    protected override bool ReadyToBeRemoved
    {
        // After StopEffect, wobbleTimer counts down from _endTime, so removal waits for that
        // countdown.
        get { return wobbleTimer <= 0f; }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power = 1)
    {
        transform.parent = effectParams.owner.transform;

        // One random value drives all three axes, so the offset lies on the straight line from
        // _offsetMin to _offsetMax; min (0,0,0), max (0,1,0) and value 0.25 give (0,0.25,0).
        transform.localPosition = _offsetMin + ((_offsetMax - _offsetMin) * UnityEngine.Random.value);
        
        Vector3 ownerScale = effectParams.owner.transform.localScale;

        // The start offset is scaled per axis by the owner's local scale; (1,2,0) with scale
        // (2,2,1) becomes (2,4,0).
        Vector3 offset = _startOffset;
        offset.x *= ownerScale.x;
        offset.y *= ownerScale.y;
        offset.z *= ownerScale.z;

        lastPosition = effectParams.owner.transform.position + offset;

        spinSpeed = Mathf.Lerp(_spinSpeedMin, _spinSpeedMax, UnityEngine.Random.value);
        wobbleSpeed = Mathf.Lerp(_wobbleSpeedMin, _wobbleSpeedMax, UnityEngine.Random.value);
        // Both phases start at random points in 0..1, so instances begin at different places on
        // the orbit.
        spinTimer = UnityEngine.Random.value;
        wobbleTimer = UnityEngine.Random.value;
        // The radius vector lies along x and is rotated into the orbit each update.
        dir = new Vector3(Mathf.Lerp(_minRadius, _maxRadius, UnityEngine.Random.value), 0f, 0f);

        // The child is created at the starting point and is then positioned only through SetRange.
        effect = Services.Factory.CreateEffect(_effectObject, effectParams, lastPosition, power, null);

        ending = false;
    }

    protected override void StopEffect()
    {
        // wobbleTimer is reused as the ending countdown.
        wobbleTimer = _endTime;

        ending = true;
    }

    protected override void DoFixedUpdate()
    {
        Vector3 pos = Vector3.zero;

        if (ending)
        {
            // pos stays zero while ending, so the tracked point closes in on this object's
            // position.
            wobbleTimer -= Time.deltaTime;
            if (wobbleTimer <= 0f)
            {
                if (effect.IsRunning)
                {
                    effect.StopEffect();
                }

                // Returns before SetRange, so the stopped child is not moved again.
                base.DoFixedUpdate();

                return;
            }
        }
        else
        {
            spinTimer += spinSpeed * Time.deltaTime;
            wobbleTimer += wobbleSpeed * Time.deltaTime;

            // Wrapping keeps each phase in 0..1, one full turn; a single step corrects only one
            // cycle per update.
            if (spinTimer > 1f)
            {
                spinTimer--;
            }
            else if (spinTimer < 0f)
            {
                spinTimer++;
            }

            if (wobbleTimer > 1f)
            {
                wobbleTimer--;
            }
            else if (wobbleTimer < 0f)
            {
                wobbleTimer++;
            }

            // Phase 0..1 maps to -180..180 degrees about the up axis; 0.75 gives 90.
            Quaternion spinRotation = Quaternion.AngleAxis(-180f + (spinTimer * 360f), Vector3.up);
            // The sine of the wobble phase is remapped to 0..1 and picks the tilt; phase 0.25
            // gives _xAngleMax, 0.75 gives _xAngleMin.
            float angle = Mathf.Lerp(_xAngleMin, _xAngleMax, 0.5f + 0.5f * Mathf.Sin(2 * Mathf.PI * wobbleTimer));
            Quaternion wobbleRotation = Quaternion.AngleAxis(angle, Vector3.forward);
            // The tilt about forward is applied first, then the spin about up.
            wobbleRotation = spinRotation * wobbleRotation;

            pos = wobbleRotation * dir;

            // Halving z flattens the orbit in depth.
            pos.z *= 0.5f;
        }

        Vector3 oldPos = lastPosition;

        // Speed is proportional to the gap, so the point eases toward the target; a 1 unit gap
        // with _trackFactor 2 and a 0.02 step moves it 0.04.
        Vector3 vel = ((transform.position + pos) - lastPosition) * _trackFactor;

        lastPosition += vel * Time.deltaTime;

        // The child spans the step just taken, from the new point back to the previous one.
        effect.SetRange(lastPosition, oldPos);

        base.DoFixedUpdate();
    }

    /// <summary>
    /// Draws the current orbit target in the editor with the same math as DoFixedUpdate.
    /// </summary>
    void OnDrawGizmos()
    {
        Quaternion spinRotation = Quaternion.AngleAxis(-180f + (spinTimer * 360f), Vector3.up);
        float angle = Mathf.Lerp(_xAngleMin, _xAngleMax, 0.5f + 0.5f * Mathf.Sin(2 * Mathf.PI * wobbleTimer));
        Quaternion wobbleRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        wobbleRotation = spinRotation * wobbleRotation;

        Vector3 pos = wobbleRotation * dir;

        pos.z *= 0.5f;

        if (transform.parent != null)
        {
            Gizmos.DrawSphere(transform.position + pos, 0.1f);
        }
    }
}
