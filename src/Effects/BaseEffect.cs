/*
 * Declares effect priority levels and the contract for effects that start with parameters and a
 * power, stop, and report when they can be removed.
 */
using UnityEngine;

public enum EffectPriority
{
    Default,
    Enemy,
    Familiar,
    Wizard
}

public interface IBaseEffect
{
    bool IsRunning { get; }

    bool ReadyToBeRemoved { get; }

    Transform Transform { get; }

    void StartEffect(BaseEffectParams effectParams, float power);

    void StopEffect();

    void SetRange(Vector3 from, Vector3 to);

    void SetPercent(float percent);
}
