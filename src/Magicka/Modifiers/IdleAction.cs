using System;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Makes an enemy stand idle for a random time, then finishes.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Idle")]
public class IdleAction : EnemyActionBase
{
    #region Private Fields

    /// <summary>
    /// The minimum number of second to idle.
    /// </summary>
    [SerializeField]
    private float _idleTimeMin = 0.5f;

    /// <summary>
    /// The maximum number of seconds to idle.
    /// </summary>
    [SerializeField]
    private float _idleTimeMax = 0.5f;

    /// <summary>
    /// The idle animation variation to use.
    /// </summary>
    [SerializeField]
    private int _idleVariation = 0;
    [SerializeField]
    private float _boundsBorder = 0f;

    private BehaviorableBase owner;
    private MoveableBase moveable;
    private Positionable positionable;

    private Timer idleTimer;
    #endregion

    #region EnemyActionBase implementation

    private void Awake()
    {
        this.moveable = GetComponent<MoveableBase>();
        this.positionable = GetComponent<Positionable>();
    }

    public override void Enable(BehaviorableBase owner)
    {
        this.owner = owner;
    }
    protected override void DoStartAction()
    {
        this.owner.PlayAnimation(BaseGraphics.AnimationType.Idle, _idleVariation);
        this.idleTimer = new Timer(UnityEngine.Random.Range(_idleTimeMin, _idleTimeMax));

        this.moveable.IsMoving = false;
    }

    protected override void DoStop(bool forced)
    {
        this.moveable.IsMoving = false;
    }

    public override bool UpdateAction(float time)
    {
        this.idleTimer.Update(time);

        return !this.idleTimer.Done;
    }

    public override bool ShouldOverride
    {
        get { return false; }
    }

    public override bool CanEnable
    {
        get
        {
            Rect level = Services.LevelManager.LevelBounds;
            WorldPosition pos = positionable.Position;
            return pos.X > level.xMin - _boundsBorder && pos.X < level.xMax + _boundsBorder;
        }
    }

    #endregion
}

#pragma warning restore 169, 649
