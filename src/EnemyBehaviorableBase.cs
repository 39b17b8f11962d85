/*
 * Drives an enemy by picking weighted random actions from components on the same object, and keeps
 * networked copies of it in step. On the controlling side, Start enables the actions and events.
 * DoFixedUpdate then advances the current action, lets higher-priority overriding actions in the
 * same group take over, and moves to NextAction or a fresh weighted pick when an action finishes.
 * If no action can run, selection is retried after one second. Remote copies take position,
 * velocity, facing and death from OnSerializeNetworkView and snap back when they drift too far,
 * while turning and animations arrive by RPC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class BehaviorableBase : PauseableUpdateBehaviour
{
    [SerializeField]
    private EnemyActionBase _startAction;
    [SerializeField]
    private float _maxDistanceDifference = 0.5f;
    [SerializeField]
    private Vector3 _castingTextOffset = Vector3.zero;

    public Vector3 CastingTextOffset  { get { return _castingTextOffset; } }


    private EnemyActionBase[] allActions;
    private EnemyEventBase[] allEvents;
    private int currentGroup;
    private float totalWeightSum;
    private EnemyActionBase currentAction;
    private StatusableBase statusable;
    private Positionable positionable;
    private MoveableBase movable;
    private BaseEntity baseEntity;
	private EnemyBase enemy;
    private OnDieFunc onDie;
    /// <summary>
    /// tryAgainTimer counts down only while shouldTryAgain is set, which SelectNewAction does when
    /// no action in the group can run.
    /// </summary>
    private float tryAgainTimer;
    private bool shouldTryAgain;
    private RpcWrapper<int, int> playAnimationRpc;
    private RpcWrapper<float> turnToRpc;

    /// <summary>
    /// Written only on non-controlling copies, from the serialized stream.
    /// </summary>
    private Vector2 lastKnownPosition;
    private Vector2 lastKnownVelocity;
    private float lastDirection;
    private float currentTime;

    public float CurrentTime { get { return currentTime; } }
    public int CurrentGroup
    {
        get { return currentGroup; }
        set { currentGroup = value; }
    }


    public BaseGraphics Graphics
    {
        get { return enemy.Graphics; }
    }
    public IEntity Entity { get { return baseEntity.Entity; } }

    /// <summary>
    /// Offline every copy is in control; online only the owner of the network view runs the
    /// behaviour.
    /// </summary>
    private bool InControl
    {
        get { return Services.NetworkManager.NetworkInUse ? networkView.isMine : true; }
    }

    public void TurnTo(float direction)
    {
        lastDirection = direction;
        Graphics.TurnTo(direction);
        // The wrappers are only created on the controlling side when the network is in use, so
        // elsewhere only local graphics change.
        if (turnToRpc)
            turnToRpc.Call(RPCMode.Others, direction);
    }
    
    public void PlayAnimation(BaseGraphics.AnimationType animationType, int variation)
    {
        Graphics.PlayAnimation(animationType, variation, null);
        if (playAnimationRpc)
            playAnimationRpc.Call(RPCMode.Others, (int)animationType, variation);
    }

    public void Cancel()
    {
        if (currentAction != null)
        {
            // The field is cleared before Stop(true) runs, so it no longer points at the stopped
            // action.
            EnemyActionBase action = currentAction;
            currentAction = null;
            action.Stop(true);
        }
        // After Cancel nothing runs and nothing retries until Resume or another selection.
        shouldTryAgain = false;
    }

    public void Resume()
    {
        // Only the controlling side turns its network view back on, with reliable delta-compressed
        // sync.
        if (!networkView.enabled && InControl)
        {
            networkView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
            networkView.enabled = true;
        }
        SelectNewAction();
    }

    public void Nullify()
    {
        // The new pick stays within currentGroup, because Resume does not ignore groups.
        if (currentAction != null && currentAction.CanBeNullified)
        {
            Cancel();
            Resume();
        }
    }

    public void Die()
    {
        if (onDie != null)
            onDie();
        Cancel();

        // Online, death reaches other copies through the died flag in OnSerializeNetworkView
        // instead.
        if (!Services.NetworkManager.NetworkInUse)
            enemy.RPC_Enemy_Died();
    }

    public delegate void OnDieFunc();
    public void AddOnDieCallback(OnDieFunc func)
    {
        if (onDie == null)
            onDie = func;
        else
            onDie += func;
    }


    protected override void Awake()
    {
        base.Awake();

        networkView.group = 4;
        
        allActions = GetComponents<EnemyActionBase>();
        allEvents = GetComponents<EnemyEventBase>();
        // Sorts ascending by Preference, but the difference is cast to int, so preferences 0.3 and
        // 0.8 give (int)(-0.5) = 0 and compare equal.
        Array.Sort(allActions, (a,b) => (int)(a.Preference - b.Preference));

        totalWeightSum = 0f;
        foreach (var action in allActions)
            totalWeightSum += action.Preference;

        statusable = GetComponent<StatusableBase>();
		enemy = GetComponent<EnemyBase>();
        baseEntity = GetComponent<BaseEntity>();
        if (Services.NetworkManager.NetworkInUse)
        {
            movable = GetComponent<MoveableBase>();
            // The owner sends turns and animations by RPC. Other copies drop their mover and
            // follow only synced data through Positionable. Offline, movable and positionable stay
            // null.
            if (InControl)
            {
                turnToRpc = new RpcWrapper<float>(networkView, RPC_BehaviorableBase_TurnTo);
                playAnimationRpc = new RpcWrapper<int, int>(networkView, RPC_BehaviorableBase_PlayAnimation);
            }
            else
            {
                positionable = GetComponent<Positionable>();
                Destroy(movable);
            }
        }
    }

    private void Start()
    {
        // Remote copies never enable actions or select them; they only mirror state.
        if (InControl)
        {
            foreach (var action in allActions)
                action.Enable(this);
            foreach (var ev in allEvents)
                ev.Init(this);

            // A start action skips the weighted pick and sets currentGroup to its own group.
            if (_startAction != null)
                SelectAction(_startAction);
            else
            {
                currentGroup = 0;
                SelectNewAction();
            }
        }
    }

    /// <summary>
    /// Roulette pick. With preferences 1 and 3 and total 4, a roll of 2.5 passes the first entry
    /// (sum 1) and returns the second (sum 4). Unity's float Range can return the maximum, and a
    /// roll equal to the total falls through to the first entry. Callers only pass non-empty lists.
    /// </summary>
    private EnemyActionBase GetRandomAction(IList<EnemyActionBase> array, float totalWeight)
    {
        float randomVal = UnityEngine.Random.Range(0f, totalWeight);
        float weightSum = 0f;
        foreach (EnemyActionBase action in array)
        {
            weightSum += action.Preference;
            if (randomVal < weightSum)
                return action;
        }
        return array[0];
    }

    private void SelectAction(EnemyActionBase action)
    {
        if (currentAction != null)
        {
            var old = currentAction;
            currentAction = null;
            old.Stop();
        }
        // Switching currentGroup here is how an action moves the enemy into another group for
        // later picks.
        currentGroup = action.Group;
        currentAction = action;
        currentAction.StartAction();
    }

    private void SelectNewAction(bool ignoreGroup = false)
    {
        if (!InControl)
            return;

        // Only actions in the current group that report CanEnable take part, and the weight total
        // covers only those.
        List<EnemyActionBase> selectableActions = new List<EnemyActionBase>();
        float totalWeight = 0f;
        foreach (EnemyActionBase action in allActions)
        {
            if (ignoreGroup || action.Group == currentGroup)
            {
                if (action.CanEnable)
                {
                    selectableActions.Add(action);
                    totalWeight += action.Preference;
                }
            }
        }

        if (selectableActions.Count > 0)
        {
            shouldTryAgain = false;
            SelectAction(GetRandomAction(selectableActions, totalWeight));
        }
        else
        {
            // No candidate, so DoFixedUpdate retries after one second.
            tryAgainTimer = 1f;
            shouldTryAgain = true;
        }
    }


    protected override void DoFixedUpdate()
    {
        // Advances on every copy, whether or not it is in control.
        currentTime += Time.deltaTime;
        if (InControl)
        {
            if (currentAction != null)
            {
                // A takeover needs an action in the same group with strictly higher priority that
                // has ShouldOverride and CanEnable set. Because the new action's priority becomes
                // the bar next step, takeovers can chain.
                if (currentAction.CanBeStopped)
                {
                    int currPriority = currentAction.Priority;
                    List<EnemyActionBase> higherPrioritys = null; //params that allow a action to overide the current one and possibly create a chain.
                    float higherSum = 0f;

                    foreach (var action in allActions)
                    {
                        if (action.Group == currentGroup && action.Priority > currPriority && action.ShouldOverride && action.CanEnable)
                        {
                            if (higherPrioritys == null)
                                higherPrioritys = new List<EnemyActionBase>();
                            higherPrioritys.Add(action);
                            higherSum += action.Preference;
                        }
                    }

                    if (higherPrioritys != null)
                    {
                        SelectAction(GetRandomAction(higherPrioritys, higherSum));
                        higherPrioritys = null;
                    }
                }
                // Runs on whichever action is current after any takeover. The step is scaled by
                // the status speed multiplier, so 0.02 s at 0.5 becomes 0.01. A false return means
                // the action has finished.
                if (!currentAction.UpdateAction(Time.deltaTime * statusable.SpeedMultiplier))
                {
                    EnemyActionBase old = currentAction;
                    // NextAction is read before Stop, then the field is cleared so the old action
                    // is no longer current while it stops.
                    EnemyActionBase next = currentAction.NextAction;
                    currentAction = null;
                    old.Stop();
                    if (next != null)
                        SelectAction(next);
                    else
                        SelectNewAction();
                }
            }
            else if (shouldTryAgain)
            {
                tryAgainTimer -= Time.deltaTime;
                if (tryAgainTimer <= 0f)
                    SelectNewAction();
            }
        }
        else
        {
            // Each fixed step pulls a drifting remote copy back to the last synced position.
            if (WorldPosition.Distance(lastKnownPosition, positionable.Position) > _maxDistanceDifference)
                positionable.Position = lastKnownPosition;
        }
    }

	private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		if (InControl)
		{
			// The write order must match the read order in the else branch: position x and y,
			// velocity x and y, direction, then the died flag.
			float x = transform.position.x;
			float y = transform.position.y;
			stream.Serialize(ref x);
			stream.Serialize(ref y);
            x = rigidbody.velocity.x;
            y = rigidbody.velocity.y;
            stream.Serialize(ref x);
            stream.Serialize(ref y);
			stream.Serialize(ref lastDirection);
            // While the enemy is dead, each serialization also applies death locally on the owner.
            int died = enemy.IsDead ? 1 : 0;
            stream.Serialize(ref died);
            if (died == 1)
                enemy.RPC_Enemy_Died();
		}
		else
		{
            // Time elapsed since the sender stamped this update.
            float timeDiff = (float)(Network.time - info.timestamp);
			stream.Serialize(ref lastKnownPosition.x);
			stream.Serialize(ref lastKnownPosition.y);
			stream.Serialize(ref lastKnownVelocity.x);
			stream.Serialize(ref lastKnownVelocity.y);
			stream.Serialize(ref lastDirection);

            int died = 0;
            stream.Serialize(ref died);

            rigidbody.velocity = lastKnownVelocity;
		    // The limit is compared squared. After a snap, the target is pushed ahead by velocity
		    // times latency, so velocity (2,0) with 0.1 s of delay moves it 0.2 further, and
		    // DoFixedUpdate checks against that point.
		    if (WorldPosition.DistanceSquared((WorldPosition)lastKnownPosition, positionable.Position) > _maxDistanceDifference * _maxDistanceDifference)
		    {
		        positionable.Position = lastKnownPosition;
		        lastKnownPosition += lastKnownVelocity * timeDiff;
		    }
			Graphics.TurnTo(lastDirection);

			if (died == 1)
                enemy.RPC_Enemy_Died();
		}
	}

    [RPC]
    void RPC_BehaviorableBase_TurnTo(float direction)
    {
        // Turn and animation RPCs arriving after death are ignored.
        if (!enemy.IsDead)
            Graphics.TurnTo(direction);
    }

    [RPC]
    void RPC_BehaviorableBase_PlayAnimation(int animationType, int variation)
    {
        if (!enemy.IsDead)
            Graphics.PlayAnimation((BaseGraphics.AnimationType)animationType, variation, null);
    }
}
