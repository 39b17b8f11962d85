/*
 * Quick effect that, on start, asks the camera service to shake with the configured time,
 * frequency, speed and X and Y ranges, ignoring power. It reports ready for removal at once, so
 * its next update destroys it.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public class CamshakeQuickEffect : BaseQuickEffect
{
    [SerializeField]
    private MinMaxRange _rangeX;

    [SerializeField]
    private MinMaxRange _rangeY;

    [SerializeField]
    private float _shakeTime = 0.5f;

    [SerializeField]
    private float _shakeFreq = 5.0f;

    [SerializeField]
    private float _shakeSpeed = 3.0f;

    public override bool ReadyToBeRemoved
    {
        get { return true; }
    }

    protected internal override void StartEffect(float power)
    {
        Services.Camera.StartShake(_shakeTime, _shakeFreq, _shakeSpeed, _rangeX, _rangeY);
    }
}
