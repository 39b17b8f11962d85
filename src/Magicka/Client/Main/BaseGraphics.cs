/*
 * Abstract contract for the visual side of an entity: subclasses play, speed up, pause and stop
 * animations, show or hide the model, kill and revive it, and expose named transforms. Callers can
 * pass an AnimationFunc that a subclass may invoke when an animation or revival finishes. Virtual
 * members here carry neutral defaults (no ragdoll or transforms, white color, scale 1, and no-op
 * sound, turning and hide-list handling), so a subclass overrides only what it supports. Every
 * abstract member must be implemented by each concrete subclass.
 */
using UnityEngine;

/// <summary>
/// This class provides an abstract base class for "graphical" parts
/// of the game. The class is supposed to be attached to a separate
/// game object that handles drawing of models.
/// 
/// It also handles playing animations.
/// </summary>
public abstract class BaseGraphics : PauseableUpdateBehaviour
{
    // Delegates

    public delegate void AnimationFunc();

    // Enumerations

    public enum AnimationType
    {
        None = 0,
        Idle = 1,
        Move = 2,
        Attack = 3,
        Cast = 4,
        CastEnd = 5,
        Quickcast = 6,
        Die = 7,
        Resurrect = 8,
        Pain = 9,
        Knockdown = 10,
        Getup = 11,
    }

    public enum TransformType
    {
        Base = 0,

        Staff = 1,

        Hat = 2,

        /// <summary>
        /// Self shares the value 0 with Base, so asking GetTransform for Self is the same request
        /// as asking for Base.
        /// </summary>
        Self = Base
    }

    public enum DeathMode
    {
        None,
        Die,
        Gib,
        Shatter
    }

    public enum SoundType
    {
        AttackHit,
    }

    // Properties
    public abstract Transform Target { set; }

    public abstract GameObject VisibilityCallbackObject { set; }

    public virtual Ragdoll Ragdoll
    {
        get { return null; }
    }

    public abstract BaseEffectParams EffectData { get; }

    public abstract Material MainMaterial { set; }

    public virtual Transform GetTransform(TransformType type)
    {
        return null;
    }

    // Methods

    public abstract void PlayAnimation(AnimationType type, int variation = 0, AnimationFunc onDone = null);
    public abstract void SetAnimationSpeed(float speed);
    public abstract void ScaleMoveAnimationSpeed(float scale);
    public abstract void PauseAnimations(bool pause);
    public abstract void StopAllAnimations();

    public virtual Color BaseColor
    {
        get { return Color.white; }
        // The setter discards the value, so reading BaseColor back after a set still yields white
        // unless a subclass overrides both accessors.
        set {}
    }

    public virtual float BaseScale
    {
        get { return 1f; }
        set {}
    }

    public virtual void PlaySound(SoundType type)
    {
    }

    public virtual void AddToHideThings(GameObject go, bool add)
    {
        
    }

    public virtual void TurnTo(float direction) {}

    public abstract void Show(bool show);

    public abstract bool HasDeathMode(DeathMode mode);

    public abstract void Kill(int variation, DeathMode mode = DeathMode.None);

    public abstract void Kill(int variation, DeathMode mode, Vector3 power);

    public abstract bool IsDead { get; }

    public abstract void Revive(AnimationFunc onDone = null);

    public abstract void Remove();

    public abstract void ForcePosition();
}
