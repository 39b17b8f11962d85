/*
 * Base for short-lived effects. StartEffectAndSound plays the optional positioned sound and then
 * the subclass's start hook. DoFixedUpdate destroys the object as soon as the subclass reports
 * ReadyToBeRemoved, stopping any kept sound first.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public abstract class BaseQuickEffect : PauseableUpdateBehaviour
{
    [SerializeField]
    private SoundClip _soundEffect;

    private IResourcePool<BaseQuickEffect> owningPool;

    private ISound sound;

    public abstract bool ReadyToBeRemoved
    {
        get;
    }

    protected internal abstract void StartEffect(float power);

    protected internal virtual void StartDirEffect(Vector3 power)
    {
        // Uses the vector's length as scalar power, so (3, 4, 0) gives 5.
        StartEffect(power.magnitude);
    }

    internal void StartSound()
    {
        if (_soundEffect != null)
        {
            sound = Services.SoundManager.PlayPositionedSound(_soundEffect, transform.position);

            // Only a looping sound's handle is kept, because DoFixedUpdate has to stop it; other
            // sounds are left to finish.
            if (!_soundEffect.Loop)
            {
                sound = null;
            }
        }
    }

    internal void StartEffectAndSound(float power)
    {
        StartSound();
        StartEffect(power);
    }

    internal void StartEffectAndSound(Vector3 power)
    {
        StartSound();
        StartDirEffect(power);
    }

    protected override void DoFixedUpdate()
    {
        if (ReadyToBeRemoved)
        {
            if (sound != null)
            {
                sound.Stop();
            }
            Destroy(gameObject);
        }
    }
}
