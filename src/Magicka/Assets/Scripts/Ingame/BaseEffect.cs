/*
 * Base for long-running effects driven through IBaseEffect, whose explicit members wrap the
 * protected hooks and add sound around them. Starting runs the subclass hook, then plays an
 * optional start sound and a main sound tied to the owner's transform. Stopping runs the hook,
 * stops the main sound, plays an end sound, spawns an optional quick effect and marks the effect
 * stopped. DoFixedUpdate then destroys the object once the subclass reports ReadyToBeRemoved.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public abstract class BaseEffect : PauseableUpdateBehaviour, IBaseEffect
{
    [SerializeField]
    private SoundClip _startSound;

    [SerializeField]
    private SoundClip _mainSound;

    [SerializeField]
    private bool _queueMainSound;

    [SerializeField]
    private SoundClip _endSound;

    [SerializeField]
    private BaseQuickEffect _onEndEffect;

    private IResourcePool<BaseEffect> owningPool;

    private ISound mainSound;
    /// <summary>
    /// Set by SetRange; when true, the end sound plays at startRange instead of the current
    /// position.
    /// </summary>
    private bool gotRange;
    private bool stopped;

    private Vector3 startRange = Vector3.zero;

    protected abstract bool ReadyToBeRemoved { get; }

    protected abstract void StartEffect(BaseEffectParams effectParams, float power);
    protected abstract void StopEffect();

    bool IBaseEffect.IsRunning
    {
        get { return !stopped; }
    }

    bool IBaseEffect.ReadyToBeRemoved
    {
        get { return ReadyToBeRemoved; }
    }

    Transform IBaseEffect.Transform
    {
        get { return transform; }
    }

    void IBaseEffect.StartEffect(BaseEffectParams effectParams, float power)
    {
        StartEffect(effectParams, power);

        ISound playedMainSound = null;

        if (_startSound != null)
        {
            playedMainSound = Services.SoundManager.PlayPositionedSound(_startSound, transform.position);
        }

        if (_mainSound != null)
        {
            // Queuing needs a start sound that was actually played; without one, the main sound is
            // created with true instead of being queued.
            if (_queueMainSound && playedMainSound != null)
            {
                mainSound = Services.SoundManager.CreateTransformSound(_mainSound, effectParams.owner.transform, false);
                mainSound.PlayQueued(playedMainSound);
            }
            else
            {
                mainSound = Services.SoundManager.CreateTransformSound(_mainSound, effectParams.owner.transform, true);
            }
        }

        stopped = false;
    }

    void IBaseEffect.StopEffect()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so
        // stopping an already destroyed effect returns early.
        if (this == null)
            return;

        StopEffect();

        if (mainSound != null)
        {
            mainSound.Stop();
        }

        if (_endSound != null)
        {
            if (gotRange)
            {
                Services.SoundManager.PlayPositionedSound(_endSound, startRange);
            }
            else
            {
                Services.SoundManager.PlayPositionedSound(_endSound, transform.position);
            }
        }
        if (_onEndEffect != null)
        {
            Services.Factory.CreateQuickEffect(_onEndEffect, transform.position, 1.0f, null);
        }

        stopped = true;

        // Removal is checked in DoFixedUpdate, which is why subclasses that disable themselves in
        // Awake set enabled back to true in their StopEffect hook.
        if (!enabled)
        {
            Debug.LogWarning("Enabled can't be false after StopEffect()", this);
        }
    }

    protected virtual void SetRange(Vector3 from, Vector3 to)
    {
    }

    void IBaseEffect.SetRange(Vector3 from, Vector3 to)
    {
        gotRange = true;
        startRange = from;

        SetRange(from, to);
    }

    protected virtual void SetPercent(float percent)
    {
    }

    void IBaseEffect.SetPercent(float percent)
    {
        SetPercent(percent);
    }

    protected override void DoFixedUpdate()
    {
        if (stopped && ReadyToBeRemoved)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Clones this effect, leaves the clone inactive and parents it under the factory's dynamic
    /// effect root.
    /// </summary>
    public virtual BaseEffect DeepCopy()
    {
        BaseEffect result = (BaseEffect)Instantiate(this);
        NGUITools.SetActive(result.gameObject, false);
        result.transform.parent = Services.Factory.DynamicEffectRoot;
        return result;
     }
}
