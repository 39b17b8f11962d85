/*
 * Shakes this object's position for a set time after StartShake is called. Each fixed step first
 * removes the offset added on the previous step, then eases a logical offset toward a target read
 * from the two ranges, and adds that offset back. The added offset is scaled by the time
 * remaining, so the shake fades to nothing.
 */
using UnityEngine;

public class CutsceneShaker : PauseableUpdateBehaviour
{
    private Vector2 actualShakeOffset;
    private float shakePositionTimer;
    private Vector2 wantedOffset;
    private MinMaxRange rangeX;
    private MinMaxRange rangeY;
    private float shakeFrequency;
    private Vector2 shakeLogicOffset;
    private float shakeSpeed;
    private float shakeTimerScale;

    private float shakeTimer = 1f;

    private Vector3 prevOffset;

    public void StartShake(float time, float frequency, float speed, MinMaxRange rangeX, MinMaxRange rangeY)
    {
        this.shakeSpeed = speed;
        this.rangeX = rangeX;
        this.rangeY = rangeY;
        base.enabled = true;
        this.shakeTimer = time;
        // Makes the fade scale run from 1 at the start down to 0 when the timer ends.
        this.shakeTimerScale = 1f / time;
        this.shakePositionTimer = 0f;
        // Stores a period rather than a rate, so a frequency of 20 picks a new target every 0.05
        // seconds.
        this.shakeFrequency = 1f / frequency;
        this.shakeLogicOffset = Vector2.zero;
    }

    protected override void DoFixedUpdate()
    {
        // Undoing last step's offset keeps shakes from piling up and returns the object to its
        // base position once the timer ends.
        transform.position -= prevOffset;
        prevOffset = Vector3.zero;

        if (this.shakeTimer <= 0f)
        {
            return;
        }

        this.shakePositionTimer -= Time.deltaTime;

        if (this.shakePositionTimer <= 0f)
        {
            this.wantedOffset.x = this.rangeX.Value;
            this.wantedOffset.y = this.rangeY.Value;

            // This leaves the timer between one and two periods; with a period of 0.05, a timer of
            // -0.01 becomes 0.09.
            while (this.shakePositionTimer < this.shakeFrequency)
            {
                this.shakePositionTimer += this.shakeFrequency;
            }
        }

        // Moves a share of the gap each step, scaled by speed and frame time, so the offset eases
        // toward the target.
        this.shakeLogicOffset += (this.wantedOffset - this.shakeLogicOffset) * this.shakeSpeed * Time.deltaTime;
        float scale = this.shakeTimer * this.shakeTimerScale;
        this.actualShakeOffset = this.shakeLogicOffset * scale;
        this.shakeTimer -= Time.deltaTime;

        prevOffset = actualShakeOffset;

        transform.position += prevOffset;
    }
}
