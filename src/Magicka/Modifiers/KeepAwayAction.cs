/*
 * Enemy action that walks the enemy to a point a set distance from its nearest target, for a
 * random time. DoStartAction starts the move animation, speed multiplier and timer, and turns off
 * the listed colliders. UpdateAction re-aims each frame and says whether to keep going, and DoStop
 * restores idle, speed and colliders. CanEnable allows the action when the enemy is out of bounds.
 * It also allows it when the closest wizard is outside a band around _wantedDistance but within
 * _maxTargetDistance. On a networked server, collider changes are mirrored to other peers by RPC.
 */
using System;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Makes an enemy move to keep a wanted distance from the closest target for a random time, then finishes.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Keep Away")]
public class KeepAwayAction : EnemyActionBase
{
    #region Private Fields

    /// <summary>
    /// The minimum number of seconds to walk.
    /// </summary>
    [SerializeField]
    private float _walkTimeMin = 0.5f;

    /// <summary>
    /// The maximum number of seconds to walk.
    /// </summary>
    [SerializeField]
    private float _walkTimeMax = 0.5f;

    /// <summary>
    /// The walk animation variation to use.
    /// </summary>
    [SerializeField]
    private int _walkVariation = 0;

    [SerializeField]
    private float _wantedDistance = 5f;
    [SerializeField]
    private float _maxTargetDistance = 30f;
    /// <summary>
    /// Half-width of the band around _wantedDistance inside which CanEnable returns false.
    /// </summary>
    [SerializeField]
    private float _targetBorder = 0.5f;

    [SerializeField]
    private float _speedMultiplier = 1f;

    [SerializeField]
    private Collider[] _collidersToDisable;

    [SerializeField]
    private bool _alwaysFaceTarget;

    private BehaviorableBase owner;
    private Positionable positionable;
    private MoveableBase moveable;
    private Timer moveTimer;

    /// <summary>
    /// Created only on a networked server; when null, EnableColliders acts locally only.
    /// </summary>
    private RpcWrapper<bool> enableCollidersRPC;
    #endregion

    #region EnemyActionBase implementation

    private void Awake()
    {
        this.positionable = GetComponent<Positionable>();
        this.moveable = GetComponent<MoveableBase>();

        if (Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsServer)
        {
            enableCollidersRPC = new RpcWrapper<bool>(networkView, ActionKeepAway_EnableColliders);
        }
    }

    /// <summary>
    /// Runs on other peers and applies the same change as EnableColliders, without broadcasting
    /// again.
    /// </summary>
    [RPC]
    private void ActionKeepAway_EnableColliders(bool enable)
    {
        foreach (Collider c in _collidersToDisable)
        {
            c.enabled = enable;
        }
    }

    private void EnableColliders(bool enable)
    {
        if (_collidersToDisable != null && _collidersToDisable.Length > 0)
        {
            foreach (Collider c in _collidersToDisable)
            {
                c.enabled = enable;
            }
            if (enableCollidersRPC != null)
                enableCollidersRPC.Call(RPCMode.Others, enable);
        }
    }

    public override void Enable(BehaviorableBase owner)
    {
        this.owner = owner;
    }
    protected override void DoStartAction()
    {
        this.owner.PlayAnimation(BaseGraphics.AnimationType.Move, _walkVariation);
        this.moveable.SpeedMultiplier = _speedMultiplier;
        this.moveTimer = new Timer(UnityEngine.Random.Range(_walkTimeMin, _walkTimeMax));
        // Colliders stay off while moving away; DoStop turns them back on.
        EnableColliders(false);
    }

    protected override void DoStop(bool forced)
    {
        this.owner.PlayAnimation(BaseGraphics.AnimationType.Idle, 0);
        this.moveable.ResetSpeedMultiplier();
        this.moveable.IsMoving = false;
        EnableColliders(true);
    }

    public override bool UpdateAction(float time)
    {
        this.moveTimer.Update(time);
        IEntity e = GetClosestTarget(positionable.Position);
        // With no target the action ends at once.
        if (e == null)
        {
            return false;
        }
        WorldPosition target = e.Position;
        // The offset is the target-to-enemy direction, with y scaled by 0.3 before normalizing,
        // then sized to _wantedDistance. For example, enemy (10,2), target (4,2) and wanted 5 give
        // (6,0) → (1,0) → (5,0), so the destination is (9,2).
        Vector2 toMe = positionable.Position - target; toMe.y *= 0.3f; toMe.Normalize();
        toMe *= _wantedDistance;
        target.X = target.X + toMe.x;
        target.Y = target.Y + toMe.y;
        Rect r = Services.LevelManager.LevelBounds;
        // Clamping keeps the destination inside the level bounds.
        target.X = Mathf.Clamp(target.X, r.xMin, r.xMax);
        target.Y = Mathf.Clamp(target.Y, r.yMin, r.yMax);
        moveable.Target = target;
        // Faces the destination; with _alwaysFaceTarget it faces the target instead, since -toMe.x
        // points back toward it.
        if (!_alwaysFaceTarget)
            owner.TurnTo(target.X - positionable.Position.X);
        else
            owner.TurnTo(-toMe.x);
        return !this.moveTimer.Done;
    }

    public override bool ShouldOverride
    {
        get { return false; }
    }

    public override bool CanEnable
    {
        get 
        {
            bool rv = positionable.IsInBounds(positionable.Position);
            // An enemy outside the bounds may always start this action.
            if (!rv)
                return true;
            IWizard target = Services.GetClosestWizard(positionable.Position, true);
            if (target != null)
            {
                WorldPosition pos = target.Position;
                Vector2 targetDir = positionable.Position - pos; targetDir.y *= 0.3f;
                float dist2 = targetDir.x*targetDir.x + targetDir.y*targetDir.y;

                // Squared band limits avoid a square root. For example, wanted 5 and border 0.5
                // enable the action when the scaled distance is at most 4.5, or at least 5.5 and
                // below _maxTargetDistance.
                float badRange = _wantedDistance - _targetBorder;
                badRange *= badRange;

                float outerRange = _wantedDistance + _targetBorder;
                outerRange *= outerRange;
                if (rv)
                    rv = dist2 <= badRange || dist2 >= outerRange;
                else
                    rv = true;
                return rv && dist2 < _maxTargetDistance*_maxTargetDistance;
            }
            // Without a wizard to keep away from, the action cannot start.
            return false;
        }
    }
    #endregion
}

#pragma warning restore 169, 649
