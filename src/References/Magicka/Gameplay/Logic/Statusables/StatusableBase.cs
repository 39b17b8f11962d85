/*
 * Base component that gives an entity elemental strengths, weaknesses and immunities plus timed
 * status conditions, and keeps them in step over the network. It owns a StatusCondition holding
 * the statuses and a DefaultStatusBehavior whose freeze and speed callbacks are passed on to the
 * attached BaseGraphics. Awake wires up the callbacks and RPCs, the Info setter loads inspector
 * data, Start builds the shield bar, and DoFixedUpdate advances the statuses and refreshes that
 * bar. The owning peer sends lost statuses and weakness changes to the other peers, and remote
 * copies apply them in the RPC handlers.
 */
using UnityEngine;

public abstract class StatusableBase : PauseableUpdateBehaviour
{
    #region Public Classes

    [System.Serializable]
    public class StatusableInfo
    {
        #region Unity Inspector Variables

        [SerializeField] private HealthBar _shieldBar;
        [SerializeField] private bool _ignoreMoveScale = false;

        [SerializeField] private Vector3 _shieldBarOffset = Vector3.zero;
        /// <summary>
        /// Each array starts with one default-valued entry; the properties below OR all entries
        /// into one flag value, so Fire and Water entries give Fire|Water.
        /// </summary>
        [SerializeField] private Elements[] _strong = new Elements[1];
        [SerializeField] private Elements[] _weak = new Elements[1];
        [SerializeField] private Elements[] _immune = new Elements[1];
        [SerializeField] private StatusConditions[] _immuneStatuses = new StatusConditions[1];

        #endregion

        /// <summary>
        /// An empty array yields Elements.None, and duplicate entries add nothing because OR is
        /// idempotent.
        /// </summary>
        private static Elements SumList(Elements[] list)
        {
            Elements ret = Elements.None;

            foreach (Elements element in list)
            {
                ret |= element;
            }

            return ret;
        }

        #region Public Properties

        public HealthBar ShieldBar
        {
            get { return _shieldBar; }
        }

        public Vector3 ShieldBarOffset
        {
            get { return _shieldBarOffset; }
        }

        public Elements Strong
        {
            get { return SumList(_strong); }
        }

        public Elements Weak
        {
            get { return SumList(_weak); }
        }

        public Elements Immune
        {
            get { return SumList(_immune); }
        }

        /// <summary>
        /// Same folding as SumList, but for status flags; an empty array gives
        /// StatusConditions.None.
        /// </summary>
        public StatusConditions ImmuneStatuses
        {
            get
            {
                StatusConditions ret = StatusConditions.None;
                foreach (StatusConditions s in _immuneStatuses)
                {
                    ret |= s;
                }

                return ret;
            }
        }

        public bool IgnoreMoveScale
        {
            get { return _ignoreMoveScale; }
        }

        #endregion
    }

    #endregion

    #region Private Fields

    private StatusableInfo info;

    private StatusCondition status = new StatusCondition();

    private RpcWrapper<int> lostStatusRPC;
    private RpcWrapper<int, int, int, int> weaknessChangeRPC;

    private IEntity entity;
    private BaseGraphics graphics;
    private DefaultStatusBehavior defaultStatus;
    private HealthBar shieldBar;
    private float speedMultiplier = 1.0f;
    private bool isFrozen = false;
    private bool networkInUse = false;

    #endregion

    protected StatusableBase()
    {
    }

    public abstract StatusableInfo GetInfo();

    /// <summary>
    /// Uses defaultStatus, which Awake creates, so subclasses must set Info after the base Awake
    /// has run. The base stats are replaced, but status immunities are ORed in, which keeps any
    /// that were already set.
    /// </summary>
    protected StatusableInfo Info
    {
        set
        {
            info = value;

            status.SetBaseStats(info.Strong, info.Weak, info.Immune);
            status.ImmuneStatus |= info.ImmuneStatuses;
            defaultStatus.IgnoreTimeScale = info.IgnoreMoveScale;
        }
    }

    /// <summary>
    /// Reports current base stats, which can differ from the inspector values after SetWeaknessInfo
    /// or a received network update.
    /// </summary>
    public void GetWeaknessInfo(ref Elements strong, ref Elements weakness, ref Elements immune, ref StatusConditions statusImmunities)
    {
        status.GetBaseStats(ref strong, ref weakness, ref immune);
        statusImmunities = status.ImmuneStatus;
    }

    public void SetWeaknessInfo(Elements strong, Elements weakness, Elements immune, StatusConditions statusImmune)
    {
        status.SetBaseStats(strong, weakness, immune);
        status.ImmuneStatus = statusImmune;

        // Only the owner broadcasts, and the receiving handler does not send anything, so a change
        // is not echoed back.
        if (networkView.isMine && Services.NetworkManager.NetworkInUse)
            weaknessChangeRPC.Call(RPCMode.Others, (int)strong, (int)weakness, (int)immune, (int)statusImmune);
    }

    public BaseGraphics Graphics
    {
        set { this.graphics = value; }
    }

    public float SpeedMultiplier
    {
        get { return speedMultiplier; }
    }

    public bool IsFrozen
    {
        get { return isFrozen; }
    }

    public bool ImmuneToStatuses { get; set; }

    #region Hit Testing

    /// <summary>
    /// Damage is first scaled by the attack modifier; for example, 10 damage with a modifier of 0.5
    /// gives 5.
    /// </summary>
    public float ProcessDamage(QuickElement dmg)
    {
        float ret = dmg.Damage * status.GetAttackModifier(dmg);

        // When ImmuneToStatuses is set, the || short-circuits, so no status is added and the
        // result is 0; otherwise a canceled status also zeroes the damage.
        if (ImmuneToStatuses || status.AddStatusForAttack(dmg) == StatusCondition.StatusChangeResult.Canceled)
        {
            ret = 0.0f;
        }

        return ret;
    }

    public void GetShield(ShieldedStatus shield, float timescale)
    {
        if (!ImmuneToStatuses)
        {
            status.AddStatus(shield, timescale);
        }
    }

    #endregion

    #region Public Methods

    public void StopAllStatuses()
    {
        status.StopAllStatuses();
    }

    public void NullifyStatuses()
    {
        status.NullifyStatuses();
    }

    public void DisableStatusesForCutscene()
    {
        status.DisableStatusesForCutscene();
    }

    public bool HasStatus(StatusConditions condition)
    {
        return status.HasStatus(condition);
    }

    public bool MatchesStatus(StatusMatcher matcher)
    {
        return status.MatchesStatus(matcher);
    }

    public bool IsImmune(Elements element)
    {
        // ImmuneToStatuses makes every element count as immune here, though IsWeak does not
        // consider it.
        return status.IsImmune(element) || ImmuneToStatuses;
    }

    public bool IsImmuneExact(Elements element)
    {
        return status.IsImmuneExact(element) || ImmuneToStatuses;
    }

    public bool IsWeak(Elements element)
    {
        return status.IsWeak(element);
    }

    public float GetMaxTimePercentForType(StatusConditions condition)
    {
        return status.GetMaxTimePercentForType(condition);
    }

    #endregion

    /// <summary>
    /// The status object is looked up in the shared logic data by condition and is skipped entirely
    /// when the entity ignores statuses.
    /// </summary>
    public void AddStatus(StatusConditions condition)
    {
        if (!ImmuneToStatuses)
        {
            status.AddStatus(Services.LogicData.Statuses.GetStatusForCondition(condition));
        }
    }

    private void SetupUi()
    {
        // The bar is created at most once, and only when the inspector supplies a prefab; it
        // starts with SetHealth(0, 1).
        if (shieldBar == null && info.ShieldBar != null)
        {
            shieldBar = (HealthBar)GameObject.Instantiate(info.ShieldBar);
            shieldBar.SetToObject(gameObject, info.ShieldBarOffset);

            shieldBar.SetHealth(0.0f, 1.0f);
        }
    }

    #region Status And Network Hooks

    /// <summary>
    /// Freezing pauses the graphics animations and unfreezing resumes them; the callback returns
    /// true in every case.
    /// </summary>
    private bool OnFreezeChange(bool frozen)
    {
        isFrozen = frozen;

        if (graphics != null)
            graphics.PauseAnimations(frozen);

        return true;
    }

    /// <summary>
    /// Copies the behaviour's multiplier so that SpeedMultiplier and the animation speed agree.
    /// </summary>
    private void SpeedChange()
    {
        speedMultiplier = defaultStatus.SpeedMultiplier;

        if (graphics != null)
        {
            graphics.SetAnimationSpeed(speedMultiplier);
        }
    }

    #endregion

    /// <summary>
    /// A BaseEntity is required on the same object; its Entity supplies the logic modifier handed
    /// to StatusCondition.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        BaseEntity ent = GetComponent<BaseEntity>();
        entity = ent.Entity;

        lostStatusRPC = new RpcWrapper<int>(networkView, ReceiveLostStatus);
        weaknessChangeRPC = new RpcWrapper<int, int, int, int>(networkView, this.ReceiveWeaknessChange);

        // Sampled once, so DoFixedUpdate keeps using the network state that held at Awake.
        networkInUse = Services.NetworkManager.NetworkInUse;

        defaultStatus = new DefaultStatusBehavior(entity, status);
        defaultStatus.OnFreezeChange = OnFreezeChange;
        defaultStatus.OnSpeedChange = SpeedChange;

        status.OnLoseStatus = LostStatus;
        status.LogicModifier = entity.LogicModifier;
    }

    private void Start()
    {
        SetupUi();
    }

    [RPC]
    private void ReceiveLostStatus(int type)
    {
        status.RemoveStatus((StatusConditions)type, false);
    }

    [RPC]
    private void ReceiveWeaknessChange(int strong, int weakness, int immune, int statusImmune)
    {
        status.SetBaseStats((Elements)strong, (Elements)weakness, (Elements)immune);
        status.ImmuneStatus = (StatusConditions)statusImmune;
    }

    /// <summary>
    /// Callback from StatusCondition when a status ends; its result comes from the default
    /// behaviour's handling of that status.
    /// </summary>
    private bool LostStatus(Status condition, bool send)
    {

        // Only the owner, and only when send is set, tells the other peers about the lost
        // condition.
        if (send && networkView.isMine && Services.NetworkManager.NetworkInUse)
            lostStatusRPC.Call(RPCMode.Others, (int)condition.Condition);

        return defaultStatus.LostStatus(condition);
    }

    #region Update

    protected override void DoFixedUpdate()
    {
        // The second argument is true on remote copies of a networked entity, that is, when the
        // network was in use at Awake and this peer does not own the view.
        status.Update(UnityEngine.Time.deltaTime,
                                                networkInUse && !networkView.isMine);

        defaultStatus.UpdateStatuses();

        if (shieldBar != null)
        {
            // While Shielded is active the bar is shown and filled from that status's
            // GetMaxTimePercentForType value; Visible is written only when it has to change.
            if (status.HasStatus(StatusConditions.Shielded))
            {
                if (!shieldBar.Visible)
                    shieldBar.Visible = true;

                shieldBar.SetHealth(status.GetMaxTimePercentForType(StatusConditions.Shielded), 1.0f);
            }
            else if (shieldBar.Visible)
                shieldBar.Visible = false;
        }
    }

    #endregion

    /// <summary>
    /// Statuses are stopped before the behaviour and shield bar are torn down; both null checks
    /// cover parts that Awake or Start may not have created.
    /// </summary>
    public void Destroy()
    {
        StopAllStatuses();

        if (defaultStatus != null)
            defaultStatus.Destroy();

        if (shieldBar != null)
            shieldBar.Kill();
    }
}
