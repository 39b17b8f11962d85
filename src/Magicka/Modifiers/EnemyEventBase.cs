using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Encapsulates an event for an <see cref="Enemy"/>-object.
/// </summary>
public abstract class EnemyEventBase : MonoBehaviour
{
    #region Public Properties

    /// <summary>
    /// Gets a value indicating whether this action can be run.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can be used; otherwise, <c>false</c>.
    /// </value>
    public abstract bool CanUse { get; }
    #endregion

    #region Public Virtual Methods

    /// <summary>
    /// Initializes the specified <see cref="EnemyEventBase"/> with an owner.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public virtual void Init(BehaviorableBase owner)
    {
    }

    /// <summary>
    /// Enables this instance.
    /// </summary>
    public virtual void Enable()
    {
    }

    /// <summary>
    /// Disables this instance.
    /// </summary>
    public virtual void Disable()
    {
    }

    #endregion
}

#pragma warning restore 169, 649
