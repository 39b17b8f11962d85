/*
 * Wraps a wizard object behind IEntity and IWizard. Commands issued on one client are applied to
 * the wrapped wizard and mirrored to the other clients through networked RPCs, and the copies
 * there apply them to their own wrapped wizard. Most members just forward to the wrapped wizard.
 * Move requests and position syncs only raise flags, which FixedUpdate turns into packed move or
 * position messages. SetLocalWizard must run before anything else: Awake disables the component,
 * and FixedUpdate returns early until a wizard is attached.
 */
using System;
using UnityEngine;
using Coroutines;

[RequireComponent(typeof(NetworkView))]
public class RemoteWizard : MonoBehaviour, IEntity, IWizard
{
    [SerializeField]
    private float _maxDistance = 0.25f; // how far off can the position be, before we just snap into position?

    [SerializeField]
    private float _posSyncTime = 0.125f; // Send position updates to other clients at 8 hz.

    [SerializeField]
    private float _gfxMinSnap = 0.1f;

    [SerializeField]
    private float _gfxMaxSnap = 2f;

    #region Private Members

    /// <summary>
    /// Every forwarding member dereferences this, so calling any interface member before
    /// SetLocalWizard throws.
    /// </summary>
    private IWizard localWizard;
    private MoveableBase localMoveable;
    private ModelGraphics localGraphics;

    /// <summary>
    /// Holds the latest destination from MoveTo, RunTo or ForcePosition on this client; FixedUpdate
    /// packs it into the move message.
    /// </summary>
    private WorldPosition targetPosition;
    /// <summary>
    /// Overwritten by each incoming RPC with the sender's reported target or position.
    /// </summary>
    private WorldPosition lastKnownTarget;

    /// <summary>
    /// Sent with each move message so receivers choose RunTo over MoveTo; MoveTo, ForcePosition and
    /// PrepareToCast clear it.
    /// </summary>
    private bool running;
    /// <summary>
    /// Both flags are consumed and cleared in FixedUpdate, so several requests within one physics
    /// step collapse into a single message.
    /// </summary>
    private bool sendMoveUpdate;
    private bool sendPosUpdate;
    private bool linkHealthbarGraphics = false;

    /// <summary>
    /// Kept so OnDestroy can unregister the wizard from Services by the same index.
    /// </summary>
    private int wizardIndex;

    /// <summary>
    /// Carries the position and cast mode; a mode of -1 tells receivers to stop casting instead.
    /// </summary>
    private RpcWrapper<float, float, int> prepareToCastRpc;
    private RpcWrapper<float,float> forcePositionRpc;
    private RpcWrapper<Vector3, Vector3, bool> moveRpc;
    private RpcWrapper<Vector3, float> posRpc;
    private RpcWrapper<bool> collisionEnabledRpc;
    private RpcWrapper<bool> scriptedMovementRpc;

    /// <summary>
    /// Counts down on the owning client only, and re-arms the periodic position sync whenever it
    /// reaches zero.
    /// </summary>
    private float posSyncTimer = 0f;

    #endregion

    #region Event forwarding
    /// <summary>
    /// Subscribers attach directly to the wrapped wizard's events, so handlers fire no matter which
    /// client raised them.
    /// </summary>
    event WizardVoidFunc IWizard.OnDie
    {
        add { localWizard.OnDie += value; }
        remove { localWizard.OnDie -= value; }
    }

    event WizardBoolFunc IWizard.OnCancelMagic
    {
        add { localWizard.OnCancelMagic += value; }
        remove { localWizard.OnCancelMagic -= value; }
    }
    #endregion

    #region IWizard properties

    IEntity IWizard.ActualEntity { get { return localWizard;  } }

    bool IWizard.IsMoving { get { return localWizard.IsMoving; } }

    #endregion

    #region IEntity forwarding and properties

    EntityType IEntity.Type { get { return localWizard.Type; } }
    EntitySubType IEntity.SubType { get { return EntitySubType.None; } }
    WorldPosition IEntity.Position { get { return localWizard.Position; } }
    GameObject IEntity.GameObject { get { return localWizard.GameObject; } }
    bool IEntity.IsOnGround { get { return localWizard.IsOnGround; } }
    BaseEffectParams IEntity.EffectData { get { return localWizard.EffectData; } }
    ICaster IEntity.Caster { get { return localWizard.Caster; } }
    IGrabbable IEntity.Grabbable { get { return localWizard.Grabbable; } }
    NetworkEntity IEntity.NetworkEntity { get { return localWizard.NetworkEntity; } }
    bool IWizard.CanCast { get { return localWizard.CanCast; } }
    int IWizard.Index { get { return localWizard.Index; } set { localWizard.Index = value; } }
    KillableBase IWizard.KillableBase { get { return localWizard.KillableBase; } }

    bool IWizard.CollisionEnabled
    {
        get
        {
            return localWizard.CollisionEnabled;
        }
        set
        {
            localWizard.CollisionEnabled = value;
            // The local value changes first, then the same value is broadcast so the other copies
            // match.
            collisionEnabledRpc.Call(RPCMode.Others, value);
        }
    }

    bool IWizard.CanMoveTo(WorldPosition targetPosition)
    {
        return localWizard.CanMoveTo(targetPosition);
    }

    void IWizard.MoveTo(WorldPosition targetPosition)
    {
        this.targetPosition = targetPosition;
        running = false;

        localWizard.MoveTo(targetPosition);
        // Nothing is sent here: the move message goes out on the next FixedUpdate, using the
        // position and velocity at that moment.
        sendMoveUpdate = true;
    }

    void IWizard.RunTo(WorldPosition targetPosition)
    {
        this.targetPosition = targetPosition;
        running = true;

        localWizard.RunTo(targetPosition);
        sendMoveUpdate = true;
    }

    void IWizard.ForcePosition(WorldPosition position)
    {
        targetPosition = position;
        running = false;

        localWizard.ForcePosition(position);
        // Unlike moves, a forced position is broadcast immediately rather than deferred to
        // FixedUpdate.
        forcePositionRpc.Call(RPCMode.Others, position.X, position.Y);
    }

    bool IWizard.TestElementForDanger(Element element)
    {
        return localWizard.TestElementForDanger(element);
    }

    void IWizard.PrepareToCast(int mode)
    {
        localWizard.PrepareToCast(mode);
        running = false;

        WorldPosition pos = localWizard.Position;
        // The current position is sent so that receivers snap to it before they start casting.
        prepareToCastRpc.Call(RPCMode.Others, pos.X, pos.Y, mode);
    }

    void IWizard.StopCast()
    {
        localWizard.StopCast();

        WorldPosition pos = localWizard.Position;
        // Stopping reuses the prepare RPC, with the mode -1 as the stop marker.
        prepareToCastRpc.Call(RPCMode.Others, pos.X, pos.Y, -1);
    }

    void IWizard.StartScriptedMovement(bool disableStatuses)
    {
        localWizard.StartScriptedMovement(disableStatuses);
        scriptedMovementRpc.Call(RPCMode.Others, true);
    }

    void IWizard.StopScriptedMovement()
    {
        localWizard.StopScriptedMovement();
        scriptedMovementRpc.Call(RPCMode.Others, false);
    }

    HitResult IEntity.DoHit(IEntity attacker, HitData data)
    {
        return localWizard.DoHit(attacker, data);
    }

    HitResult IEntity.TestHit(IEntity attacker, HitData data)
    {
        return localWizard.TestHit(attacker, data);
    }

    /// <summary>
    /// Routed through the explicit IWizard.ForcePosition so the new position is also broadcast, not
    /// only applied locally.
    /// </summary>
    void IEntity.SetPosition(WorldPosition pos)
    {
        // Piggy back on this for now...
        ((IWizard)this).ForcePosition(pos);
    }

    bool IEntity.IsImmune(Elements element)
    {
        return localWizard.IsImmune(element);
    }

    bool IEntity.IsWeak(Elements element)
    {
        return localWizard.IsWeak(element);
    }

    float IEntity.CurrentHealth
    {
        get { return localWizard.CurrentHealth; }
    }

    float IEntity.CurrentHealthPercent
    {
        get { return localWizard.CurrentHealthPercent; }
    }

    void IEntity.UpdateEquips()
    {
        localWizard.UpdateEquips();
    }

    void IEntity.Stop()
    {
        localWizard.Stop();
    }

    void IEntity.ScaleMaxHealth(float scale)
    {
        localWizard.ScaleMaxHealth(scale);
    }

    float IEntity.VariableForMagic(MagicVariables magic)
    {
        return localWizard.VariableForMagic(magic);
    }

    BaseGraphics IEntity.Graphics
    {
        get { return localWizard.Graphics; }
    }

    ILogicModifier IEntity.LogicModifier
    {
        get { return localWizard.LogicModifier; }
    }

    public bool IsDead
    {
        get { return localWizard.IsDead; }
    }

    public bool IsReviving
    {
        get { return localWizard.IsReviving; }
    }
#endregion

    void Awake()
    {
        // Use group 5 to not conflict with LevelEntity, which uses 4
        networkView.group = 5;

        prepareToCastRpc = new RpcWrapper<float, float, int>(networkView, RPC_RemoteWizard_PrepareToCast);
        forcePositionRpc = new RpcWrapper<float, float>(networkView, RPC_RemoteWizard_ForcePosition);
        collisionEnabledRpc = new RpcWrapper<bool>(networkView, RPC_RemoteWizard_CollisionEnabled);
        scriptedMovementRpc = new RpcWrapper<bool>(networkView, RPC_RemoteWizard_ScriptedMovement);

        moveRpc = new RpcWrapper<Vector3, Vector3, bool>(networkView, RPC_RemoteWizard_DoMove);
        posRpc = new RpcWrapper<Vector3, float>(networkView, RPC_RemoteWizard_DoPosition);

        // FixedUpdate stays off until SetLocalWizard sets enabled back to true.
        enabled = false;
    }

    void OnDestroy()
    {
        Services.RemoveWizard(wizardIndex);
    }

    void FixedUpdate()
    {
        // No wizard attached yet, so there is nothing to sync.
        if (localWizard == null)
        {
            return;
        }

        // To avoid a crash when quiting Magicka.
        if ((Component)localWizard == null)
        {
            // The cast to Component uses Unity's overloaded null test, which is true for a
            // destroyed object even when the C# reference is not null; the reference is cleared
            // and this object destroyed so later steps never touch it.
            Debug.LogError("RemoteWizard's localWizard has been destroyed oh noes!");
            localWizard = null;
            Destroy(gameObject);
            return;
        }

        WorldPosition localPos = localWizard.Position;

        if (linkHealthbarGraphics)
        {
            // Special case, links healthbar to graphics.
            KillableBase killable = localWizard.GameObject.GetComponent<KillableBase>();
            // Done on the first physics step rather than in SetLocalWizard, per the note there.
            killable.LinkHealthBarToGraphics();
            linkHealthbarGraphics = false;
        }

        // Synchronize from host
        if (networkView.isMine)
        {
            // In FixedUpdate, Time.deltaTime is the fixed step. With 0.02 s steps and the 0.125 s
            // default, the timer first reaches zero or below after 7 steps (0.125 - 0.14 =
            // -0.015). It is then reset to the full value, dropping the overshoot, so a sync goes
            // out about every 0.14 s.
            posSyncTimer -= Time.deltaTime;

            if (posSyncTimer <= 0f)
            {
                posSyncTimer = _posSyncTime;
                sendPosUpdate = true;
            }
        }

        if (sendMoveUpdate)
        {
            // Six floats are packed into two Vector3s. The first holds current X, current Y and
            // target X; the second holds target Y, velocity x and velocity y.
            // RPC_RemoteWizard_DoMove unpacks them in exactly this order.
            Vector3 initVector = Vector3.zero;
            Vector3 targetVector = Vector3.zero;
            Vector3 velocity = localMoveable.rigidbody.velocity;

            initVector.x = localPos.X;
            initVector.y = localPos.Y;
            initVector.z = targetPosition.X;

            targetVector.x = targetPosition.Y;
            targetVector.y = velocity.x;
            targetVector.z = velocity.y;

            // The message goes to every other client from whichever client called MoveTo or RunTo
            // on this wrapper.
            moveRpc.Call(RPCMode.Others, initVector, targetVector, running);

            sendMoveUpdate = false;
        }

        if (sendPosUpdate)
        {
            // Four floats: current X, current Y and velocity x in the vector, with velocity y as
            // the separate float.
            Vector3 initVector = Vector3.zero;
            float vwm = 0f;
            Vector3 velocity = localMoveable.rigidbody.velocity;

            initVector.x = localPos.X;
            initVector.y = localPos.Y;
            initVector.z = velocity.x;

            vwm = velocity.y;

            posRpc.Call(RPCMode.Others, initVector, vwm);
            sendPosUpdate = false;
        }
    }

    #region RPC functions

    [RPC]
    void RPC_RemoteWizard_DoMove(Vector3 V0, Vector3 V1, bool run)
    {
        // Reverses the packing done in FixedUpdate; any change to one side must be mirrored in the
        // other.
        Vector2 initPosition = new Vector2(V0.x, V0.y); // Initial position
        Vector2 target = new Vector2(V0.z, V1.x); // Target position
        Vector2 velocity = new Vector2(V1.y, V1.z); // Velocity (on the host computer)

        // Compare initPosition to position always === 0. Also, takes advantage of anti-teleport to keep as accurate as possible.
        float dt = 0f;
        initPosition += velocity * dt;

        // Quick distance check.
        WorldPosition localPos = localWizard.Position;
        // Squared distances avoid a square root. With the 0.25 default the limit is 0.0625: being
        // 0.3 off gives 0.09 and warps, while 0.2 off gives 0.04 and is left to the normal
        // movement toward the target.
        if (WorldPosition.DistanceSquared(localPos, (WorldPosition)initPosition) > (_maxDistance * _maxDistance))
        {
            // Big mistake => warp
            localWizard.ForcePosition((WorldPosition)initPosition);
        }

        // Change direction - everything is dilligently serviced by Magicka's lovely 
        // built in movement.
        if (run)
        {
            // The wrapped wizard is called directly rather than through this wrapper, so
            // sendMoveUpdate stays false and no echo message is sent back.
            localWizard.RunTo((WorldPosition)target);
        }
        else
        {
            localWizard.MoveTo((WorldPosition)target);
        }

        lastKnownTarget = (WorldPosition)target;
    }

    [RPC]
    void RPC_RemoteWizard_DoPosition(Vector3 V0, float Vw)
    {
        Vector2 initPosition = new Vector2(V0.x, V0.y); // Initial position
        Vector2 velocity = new Vector2(V0.z, Vw); // Velocity (on the host computer)

        // Compare initPosition to position always === 0. Also, takes advantage of anti-teleport to keep as accurate as possible.
        initPosition += velocity * 0f; //deltaTime

        // Quick distance check.
        WorldPosition localPos = localWizard.Position;
        // Same threshold as for move messages; smaller drift is left uncorrected.
        if (WorldPosition.DistanceSquared(localPos, (WorldPosition)initPosition) > (_maxDistance * _maxDistance))
        {
            // Big mistake => warp
            localWizard.ForcePosition((WorldPosition)initPosition);
        }

        lastKnownTarget = (WorldPosition)initPosition;
    }

    [RPC]
    void RPC_RemoteWizard_PrepareToCast(float x, float y, int mode)
    {
        // Unlike the move and position messages, this snaps to the sender's position whatever the
        // distance.
        lastKnownTarget = new WorldPosition(x, y);
        localWizard.ForcePosition(lastKnownTarget);

        if (mode != -1)
        {
            localWizard.PrepareToCast(mode);
        }
        else
        {
            localWizard.StopCast();
        }
    }

    [RPC]
    void RPC_RemoteWizard_ForcePosition(float x, float y)
    {
        lastKnownTarget = new WorldPosition(x, y);
        localWizard.ForcePosition(lastKnownTarget);
        // The model graphics are snapped too, so interpolation does not slide the visible model
        // across the jump.
        localGraphics.ForcePosition();
    }

    [RPC]
    void RPC_RemoteWizard_CollisionEnabled(bool enabled)
    {
        localWizard.CollisionEnabled = enabled;
    }

    /// <summary>
    /// Receivers always start scripted movement with disableStatuses set to true, whatever argument
    /// the sender used.
    /// </summary>
    [RPC]
    void RPC_RemoteWizard_ScriptedMovement(bool enabled)
    {
        if (enabled)
            localWizard.StartScriptedMovement(true);
        else
            localWizard.StopScriptedMovement();
    }

    /// <summary>
    /// Called when the killable adds velocity. The argument is not read; the next FixedUpdate takes
    /// the velocity from the rigidbody.
    /// </summary>
    private void SendPositionSync(Vector2 vel)
    {
        sendPosUpdate = true;
    }
    #endregion

    /// <summary>
    /// Expects MoveableBase and KillableBase on the wizard's GameObject and ModelGraphics as its
    /// graphics, and on the owning client the wizard must be a LocalWizard; otherwise the casts or
    /// the subscription throw. Each call adds another OnAddVelocity handler.
    /// </summary>
    public void SetLocalWizard(IWizard localWizard, int index)
    {
        wizardIndex = index;

        this.localWizard = localWizard;
        localWizard.Index = index;

        localMoveable = localWizard.GameObject.GetComponent<MoveableBase>();

        // Listen to add velocity
        KillableBase killable = localWizard.GameObject.GetComponent<KillableBase>();
        killable.OnAddVelocity += SendPositionSync;

        // Disable IK and graphic-side movement
        localGraphics = (ModelGraphics)localWizard.Graphics;
        if (!networkView.isMine)
        {
            // Non-owning copies smooth their model toward positions set by incoming RPCs.
            localGraphics.SetInterpolateValue(1f, _gfxMinSnap, _gfxMaxSnap);

            // Delay linking healthbar to graphics because the player is currently parented to us, and
            // we're about to move him away.
            linkHealthbarGraphics = true;
        }
        else
        {
            LocalWizard wiz = (LocalWizard)localWizard;
            // On the owner, any position set on the wizard queues a position sync for the next
            // FixedUpdate.
            wiz.OnPositionSet += (pos) =>
                {
                    sendPosUpdate = true;
                };
        }

        // Turns FixedUpdate on only after all references above are in place.
        enabled = true;
    }
}
