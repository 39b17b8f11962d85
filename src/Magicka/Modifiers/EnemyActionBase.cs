using System;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Encapsulates a behavior for an <see cref="Enemy"/>-object.
/// </summary>
public abstract class EnemyActionBase : MonoBehaviour
{
    #region Private Fields

    [SerializeField]
    private int _priority;
    /// <summary>
    /// The default of 1 gives an unscaled roll in [0,1].
    /// </summary>
    [SerializeField]
    private float _preference = 1f;
    [SerializeField]
    private int _group;
    [SerializeField]
    private EnemyActionBase _nextAction;
    [SerializeField]
    private EnemyActionBase[] _nextActionChoices;
    [SerializeField]
    private EnemyEventBase[] _onStart;
    [SerializeField]
    private EnemyEventBase[] _onEnd;
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets a value indicating whether this behavior can override another behavior when it's selected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can override another behavior; otherwise, <c>false</c>.
    /// </value>
    public abstract bool ShouldOverride { get; }

    /// <summary>
    /// Whether or not this behavior should be able to run, provided the script has passed other checks.
    /// </summary>
    /// <value><c>true</c> if this instance can be enabled; otherwise, <c>false</c>.</value>
    public abstract bool CanEnable { get; }
    #endregion

    #region Public Virtual Methods

    /// <summary>
    /// Enables the specified behavior.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public virtual void Enable(BehaviorableBase owner)
    {
    }

    /// <summary>
    /// Starts the behavior.
    /// </summary>
    protected virtual void DoStartAction()
    {
    }

    /// <summary>
    /// Stops the behavior.
    /// </summary>
    /// <param name="forced">Determines if the behavior was stopped because of a force.</param>
    protected virtual void DoStop(bool forced)
    {
    }

    /// <summary>
    /// Events are only enabled when they report CanUse. A null _onStart array skips them and still
    /// starts the action.
    /// </summary>
    public void StartAction()
    {
        if (_onStart != null)
        {
            foreach (EnemyEventBase eve in _onStart)
            {
                if (eve.CanUse)
                {
                    eve.Enable();
                }
            }
        }
        // The subclass start runs after the start events have been enabled.
        DoStartAction();
    }

    public void Stop(bool forced = false)
    {
        if (_onEnd != null)
        {
            foreach(EnemyEventBase eve in _onEnd)
            {
                if (eve.CanUse)
                {
                    eve.Disable();
                }
            }
        }
        // The subclass stop runs after the end events, for both forced and normal stops.
        DoStop(forced);
    }

    /// <summary>
    /// Updates the behavior.
    /// </summary>
    /// <param name="time">The number of elapsed seconds since the last call.</param>
    /// <returns>
    /// Returns <c>true</c> if the behavior is still active; otherwise it returns <c>false</c>.
    /// </returns>
    public virtual bool UpdateAction(float time)
    {
        // The base action reports itself finished on its first update, so subclasses must override
        // this to stay active.
        return false;
    }

    /// <summary>
    /// Writes the current state of the script to a <see cref="BitStream"/>.
    /// </summary>
    /// <param name="stream">The stream.</param>
    public virtual void WriteToStream(BitStream stream)
    {
    }

    /// <summary>
    /// Reads the state of the script from a <see cref="BitStream"/>.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="transportTime">The time it took for the data to reach the client.</param>
    public virtual void ReadFromStream(BitStream stream, float transportTime)
    {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets a value indicating whether this behavior can be forcibly stopped for any reason.
    /// </summary>
    public virtual bool CanBeStopped
    {
        get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="NetworkNullifyingController"/> can stop this behavior.
    /// </summary>
    public virtual bool CanBeNullified
    {
        // Actions are not nullifiable unless a subclass opts in.
        get { return false; }
    }

    /// <summary>
    /// Gets the priority of the behavior. Higher priority is more likely to get picked over others.
    /// </summary>
    public int Priority
    {
        get { return this._priority; }
    }

    /// <summary>
    /// Gets the preference of this action. Picked at random in the range [0,preference].
    /// Rolled once for each candidate new action, once for the current action.
    /// Then the scaled action priorities are compared, and a new action may be picked at random.
    /// </summary>
    /// <value>The preference.</value>
    public float Preference
    {
        get { return _preference; }
    }

    /// <summary>
    /// Gets the action group. When being overridden, only action of the same group
    /// may be returned unless <seealso cref="ShouldOverride"/> returns <c>true</c>.
    /// </summary>
    public int Group
    {
        get { return this._group; }
    }

    public EnemyActionBase NextAction
    {
        get
        {
            // With no choices configured, the single _nextAction is always returned. It may be
            // null.
            if (_nextActionChoices != null && _nextActionChoices.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so this rolls one slot
                // past the array. With 3 choices, each has a 1 in 4 chance, and a roll of 3 falls
                // through to _nextAction.
                int choice = UnityEngine.Random.Range(0, _nextActionChoices.Length + 1);
                if (choice < _nextActionChoices.Length)
                {
                    return _nextActionChoices[choice];
                }
            }
            return _nextAction;
        }
    }
    #endregion

    protected IEntity GetClosestTarget(WorldPosition P, bool withMonsterTargets = true)
    {
        IWizard closestTarget = Services.GetClosestWizard(P, true);
        // With no wizard found, this returns null even if monster targets exist.
        if (closestTarget == null)
        {
            return null;
        }
        if (withMonsterTargets)
        {
            MonsterTarget monsterTarget = MonsterTarget.GetClosestTarget(P);
            if (monsterTarget != null)
            {
                Vector3 toWizard = closestTarget.Position - P;
                Vector3 toMonsterTarget = monsterTarget.Entity.Position - P;
                float alignment = Vector3.Dot(toWizard, toMonsterTarget);
                // A monster target wins only when it lies on the same side as the wizard (positive
                // dot product) and is strictly nearer. Squared lengths compare the same as lengths
                // without a square root.
                if (alignment > 0f && toWizard.sqrMagnitude > toMonsterTarget.sqrMagnitude)
                {
                    return monsterTarget.Entity;
                }
            }
        }
        return closestTarget;
    }
}

#pragma warning restore 169, 649
