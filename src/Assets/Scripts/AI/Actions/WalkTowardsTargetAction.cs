/*
 * Drives an enemy action that walks the owner toward a point for a randomised time: either a
 * jittered spot next to the closest wizard or a random spot inside the level bounds. CanEnable
 * gates the action, Enable stores the owner, and DoStartAction picks the point, sets the mover's
 * target and speed and disables the listed colliders. UpdateAction keeps going until the timer
 * ends or the mover stops, and DoStop restores speed and colliders. On a networked server,
 * collider changes are mirrored to the other peers through an RPC.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Enemy Behaviors/Walk Towards Target")]
public class WalkTowardsTargetAction : EnemyActionBase
{
    private enum Target
    {
        Player,
        Random
    }

    [SerializeField]
    private float _walkTimeMin = 0.5f;

    [SerializeField]
    private float _walkTimeMax = 0.5f;

    [SerializeField]
    private float _offsetRadius = 0.75f;

    [SerializeField]
    private float _maxTargetDistance = 30.0f;

    [SerializeField]
    private float _speedMultiplier = 1.0f;

    [SerializeField]
    private Target _target;

    [SerializeField]
    private int _walkVariation;

    [SerializeField]
    private Collider[] _collidersToDisable;

    private BehaviorableBase owner;
    private MoveableBase moveable;
    private Positionable positionable;

    private Timer moveTimer;

    /// <summary>
    /// Created only on a networked server, so offline and on clients collider changes stay local.
    /// </summary>
    private RpcWrapper<bool> enableCollidersRPC;

    private void Awake()
    {
        moveable = GetComponent<MoveableBase>();
        positionable = GetComponent<Positionable>();

        if (Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsServer)
        {
            enableCollidersRPC = new RpcWrapper<bool>(networkView, ActionWalkTowards_EnableColliders);
        }
    }

    [RPC]
    private void ActionWalkTowards_EnableColliders(bool enable)
    {
        foreach (Collider col in _collidersToDisable)
        {
            col.enabled = enable;
        }
    }

    /// <summary>
    /// Toggles the colliders locally and, when the RPC wrapper exists, sends the same state to the
    /// other peers; with no colliders listed nothing is toggled or sent.
    /// </summary>
    private void EnableColliders(bool enable)
    {
        if (_collidersToDisable != null && _collidersToDisable.Length > 0)
        {
            foreach (Collider col in _collidersToDisable)
            {
                col.enabled = enable;
            }

            if (enableCollidersRPC != null)
                enableCollidersRPC.Call(RPCMode.Others, enable);
        }
    }

    public override void Enable(BehaviorableBase owner)
    {
        // Must run before DoStartAction, which uses owner to turn and animate.
        this.owner = owner;
    }

    protected override void DoStartAction()
    {
        WorldPosition target = new WorldPosition();

        if (_target == Target.Player)
        {
            IWizard player = Services.GetClosestWizard(positionable.Position, true);

            // With no wizard, a 0.1 s timer is set and no new target is given, so UpdateAction
            // ends once that short timer finishes.
            if (player == null)
            {
                moveTimer = new Timer(0.1f);
                return;
            }

            target = player.Position;
            // With the default radius 0.75, X shifts by up to ±0.75 and Y by up to ±0.225, since
            // the Y offset is scaled by 0.3.
            target.X += UnityEngine.Random.Range(-_offsetRadius, _offsetRadius);
            target.Y += UnityEngine.Random.Range(-_offsetRadius, _offsetRadius) * 0.3f;
        }
        else if (_target == Target.Random)
        {
            Rect bounds = Services.LevelManager.LevelBounds;
            target.X = UnityEngine.Random.Range(bounds.xMin, bounds.xMax);
            target.Y = UnityEngine.Random.Range(bounds.yMin, bounds.yMax);
        }

        Vector3 dir = target - positionable.Position;

        // With both defaults at 0.5 the walk lasts exactly 0.5 s; widen the range to get
        // variation.
        moveTimer = new Timer(UnityEngine.Random.Range(_walkTimeMin, _walkTimeMax));
        moveable.Target = target;

        // Only the horizontal component of the direction decides facing.
        owner.TurnTo(dir.x);
        owner.PlayAnimation(BaseGraphics.AnimationType.Move, _walkVariation);

        moveable.SpeedMultiplier = _speedMultiplier;
        // Colliders stay off for the whole walk and come back in DoStop.
        EnableColliders(false);
    }

    protected override void DoStop(bool forced)
    {
        moveable.ResetSpeedMultiplier();
        moveable.IsMoving = false;
        // Runs on forced and normal stops alike, so colliders are restored either way.
        EnableColliders(true);
    }

    public override bool UpdateAction(float time)
    {
        moveTimer.Update(time);

        // True keeps the action running; it ends when the timer expires or the mover reports it is
        // no longer moving.
        return !moveTimer.Done && moveable.IsMoving;
    }

    public override bool ShouldOverride
    {
        get { return false; }
    }

    public override bool CanEnable
    {
        get
        {
            // Random walks need no wizard and are always allowed.
            if (_target == Target.Random)
                return true;

            IWizard target = Services.GetClosestWizard(positionable.Position, true);

            if (target != null)
            {
                // Squared distances avoid a square root: the default 30 compares against 900.
                return (WorldPosition.DistanceSquared(target.Position, positionable.Position) < _maxTargetDistance * _maxTargetDistance);
            }
            else
                return false;
        }
    }
}
