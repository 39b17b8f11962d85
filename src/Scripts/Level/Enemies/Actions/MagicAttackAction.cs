using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Performs a magic attack at either the enemy itself or at the closests player. Automatically resumes attacking from time to time.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Magick Attack")]
public class MagicAttackAction : EnemyActionBase
{
    public enum ActivationMode
    {
        Range,
        Death,
        Status,
        HealthPercent
    }

    public enum Target
    {
        Player,
        Self,
        Random
    }

    /// <summary>
    /// Represents a cycle of a repeating action, spreaded over time.
    /// </summary>
    [System.Serializable]
    class AttackCycle
    {
        #region Public
        public delegate void Callback();
        #endregion

        #region Properties
        public Callback OnAttack { get; set; }
        #endregion

        #region Private
        [SerializeField]
        private float _cycleLength = 1f;
        [SerializeField]
        private float _attackTime = 0.75f;

        private float timer;
        private bool called;
        #endregion

        #region Methods
        /// <summary>
        /// Resets the current cycle.
        /// </summary>
        public void Reset()
        {
            timer = 0f;
            called = false;
        }

        /// <summary>
        /// Updates the cycle.
        /// </summary>
        /// <param name="time">The amount of time since the last call.</param>
        /// <returns>True if the cycle is still running; otherwise false.</returns>
        public bool Update(float time)
        {
            timer += time;

            // OnAttack fires at most once per cycle, on the first update where the timer reaches
            // _attackTime. With the defaults (0.75 and 1) and 0.5 s steps, the attack fires on the
            // second call at 1.0 s, and that same call ends the cycle.
            if (!called && timer >= _attackTime)
            {
                called = true;
                OnAttack();
            }

            if (timer >= _cycleLength)
            {
                return false;
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Represents a magic attack along with its associated elements.
    /// </summary>
    [System.Serializable]
    public class MagicAttack
    {
        #region Properties
        /// <summary>
        /// Gets the magic.
        /// </summary>
        public IMagicInfo Magic { get { return _magic; } }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <returns>An array containing the elements.</returns>
        public Elements[] GetElements() { return _elements; }

        /// <summary>
        /// Gets the maximum time to keep casting
        /// </summary>
        public float MaxFireTime { get { return _maxFireTime; } }

        public bool UseQuickInvoke { get { return _useQuickInvoke; } }
        #endregion

        #region Private
        [SerializeField]
        private IMagicInfo _magic;
        [SerializeField]
        private Elements[] _elements;
        [SerializeField]
        private bool _useQuickInvoke;
        [SerializeField]
        private float _maxFireTime = 10f;
        #endregion
    }

    #region Private
    [SerializeField]
    private Target _target;
    [SerializeField]
    private ActivationMode _activate;
    [SerializeField]
    private float _minRange;
    [SerializeField]
    private float _maxRange = 8f;
    [SerializeField]
    private int _attackVariation;
    [SerializeField]
    private AttackCycle _attackCycle;
    [SerializeField]
    private MagicAttack[] _magicChoices;
    [SerializeField]
    private float _boundsBorder;
    [SerializeField]
    private StatusConditions _activationStatus;
    [SerializeField]
    private float _activationHealthPercent;
    [SerializeField]
    private bool _hasCooldown;
    [SerializeField]
    private float _cooldownTime = 1f;
    [SerializeField]
    private bool _canBeNullified = true;

    private Positionable positionable;
    private StatusableBase statusable;
    private IEntity entity;
    private BehaviorableBase owner;
    private IMagic currentMagic;
    private IMagic.InvokationData currentInvokation;
    private IEntity targetEntity;
    private float fireTimer; // Time left before forcing the stop (since attacks may be infinite)
    private float cooldownEndTime;
    private Vector3 targetPos = Vector3.zero;
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        positionable = GetComponent<Positionable>();
        statusable = GetComponent<StatusableBase>();

        // AttackCycle.Update calls OnAttack without a null check, so this must be subscribed
        // before the first update.
        _attackCycle.OnAttack += DoAttack;
    }
    #endregion

    #region EnemyActionBase methods
    /// <summary>
    /// Enables this action on the specified parent.
    /// </summary>
    /// <param name="owner">The parent.</param>
    public override void Enable(BehaviorableBase owner)
    {
        this.owner = owner;
        this.entity = owner.Entity;
        if (_activate == ActivationMode.Death)
        {
            owner.AddOnDieCallback(StartAction);
        }
    }

    /// <summary>
    /// Picks a magic attack whose elements are not dangerous to the entity
    /// </summary>
    MagicAttack GetSafeMagic()
    {
        ElementOwner elements = Services.LogicData.Elements;

        List<MagicAttack> validMagic = new List<MagicAttack>(_magicChoices);
        // Each pick is removed when it is blocked, so every choice is tried at most once. Null is
        // returned when all are blocked or the array is empty.
        while (validMagic.Count > 0)
        {
            int index = Random.Range(0, validMagic.Count);
            var attack = validMagic[index];

            // Check if the entity is immune to this element
            bool safe = true;
            foreach (var e in attack.GetElements())
            {
                Element element = elements.GetElementForType(e);

                if (element.HasDanger && statusable != null && statusable.HasStatus(element.DangerType))
                {
                    safe = false;
                    break;
                }
            }

            if (safe)
                return attack;

            // If not, remove it
            validMagic.RemoveAt(index);
        }

        return null;
    }

    void DoAttack()
    {
        targetEntity = null;
        if (_target == Target.Player)
        {
            targetEntity = Services.GetClosestWizard(positionable.Position, true);

            if (targetEntity != null)
            {
                targetPos = targetEntity.Position;
            }
            else
            {
                // With no wizard found, no magic is chosen and currentMagic keeps its previous
                // value.
                return;
            }
        }
        else if (_target == Target.Self)
        {
            targetPos = positionable.Position;
        }
        else // Random
        {
            // The offset is between _minRange and _maxRange on a random side. With min 2 and max 8
            // it is 2..8 to the left or to the right. The height is drawn from the whole level
            // bounds rather than kept from the entity.
            float x = Random.Range(_minRange, _maxRange);
            if (Random.value < 0.5f)
                x = -x;

            float d = x;

            Rect bounds = Services.LevelManager.LevelBounds;
            float y = Random.Range(bounds.yMin, bounds.yMax);
            targetPos = positionable.Position;

            targetPos.x += d;
            targetPos.y = y;
        }

        var attacks = GetSafeMagic();

        if (attacks == null)
            return;

        ElementOwner elements = Services.LogicData.Elements;

        List<Element> fireElements = new List<Element>(attacks.GetElements().Length);
        foreach (var e in attacks.GetElements())
            fireElements.Add(elements.GetElementForType(e));

        currentMagic = Services.LogicData.Magics.GetMagicForInfo(attacks.Magic);

        if (attacks.UseQuickInvoke)
        {
            IMagic.QuickInvokationData invokation = IMagic.MakeQuickInvokation(entity, targetPos, fireElements);
            invokation.attackIdVar = 2;

            currentMagic.QuickInvoke(invokation);
            currentMagic.ShowInfo(entity, owner.CastingTextOffset + entity.Position, false);
            // A quick invoke has no ongoing cast, so clearing currentMagic keeps UpdateAction and
            // DoStop from touching it.
            currentMagic = null;

            return;
        }

        // Start casting
        currentInvokation = currentMagic.Invoke(entity, targetPos, fireElements);

        // These modes need no further updates, so nothing is left to stop or cancel.
        if (currentInvokation.mode == MagicContinueMode.DoNotContinue || currentInvokation.mode == MagicContinueMode.Succeeded)
        {// Finished already
            currentMagic = null;
        }
        else
        {
            // An endless cast never times out, and CanBeStopped stays false while it runs.
            if (currentInvokation.mode == MagicContinueMode.AlwaysContinue)
                fireTimer = float.PositiveInfinity;
            else
                fireTimer = attacks.MaxFireTime;
        }
    }

    protected override void DoStartAction()
    {
        // A death attack fires at once, with no cycle and no animation. CanEnable is always false
        // in this mode, so the die callback is the only way in.
        if (_activate == ActivationMode.Death)
        {
            DoAttack();
        }
        else
        {
            // The attack itself comes later, when the cycle reaches _attackTime.
            _attackCycle.Reset();
            owner.PlayAnimation(BaseGraphics.AnimationType.Attack, _attackVariation);
            currentMagic = null;
        }
    }

    protected override void DoStop(bool forced)
    {
        // The cooldown restarts on every stop, forced or not. A forced stop cancels the running
        // cast; any other stop ends it normally.
        cooldownEndTime = owner.CurrentTime + _cooldownTime;
        if (currentMagic != null)
        {
            if (forced)
            {
                currentMagic.Cancel(entity, currentInvokation);
            }
            else
            {
                currentMagic.Stop(entity, currentInvokation);
            }
        }
    }

    public override bool UpdateAction(float time)
    {
        if (currentMagic != null)
        {
            Vector3 pos = targetPos;
            // Only a player target is followed each frame; Self and Random keep the position
            // picked in DoAttack.
            if (_target == Target.Player && targetEntity != null)
            {
                // Update pos
                pos = targetEntity.Position;
                targetPos = pos;
            }

            // Time.deltaTime is used here, not the time argument.
            fireTimer -= Time.deltaTime;

            currentInvokation.dt = Time.deltaTime;

            if (!currentMagic.Update(entity, pos, currentInvokation))
            {// Fully charged
                currentMagic.Stop(entity, currentInvokation);
                currentMagic.ShowInfo(entity, owner.CastingTextOffset + entity.Position, false);
                currentMagic = null;
            }
            else if (fireTimer <= 0)
            {// Timed out
                currentMagic.Stop(entity, currentInvokation);
                currentMagic = null;
            }
        }

        // In Status mode the cycle runs on Time.deltaTime; every other mode uses the time
        // argument.
        if (_activate == ActivationMode.Status)
        {
            return _attackCycle.Update(Time.deltaTime);
        }
        else
        {
            return _attackCycle.Update(time);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this action should override the currently executed action.<br/>
    /// Note that this refers to whether the heartbeat wants to replace the current action; in some special cases the action may not be the heartbeat for who ever owns it.
    /// </summary>
    /// <value>
    /// <c>true</c> if this action should override the currently executed action; otherwise, <c>false</c>.
    /// </value>
    public override bool ShouldOverride
    {
        get
        {
            bool toggle = _activate == ActivationMode.Status && statusable.HasStatus(_activationStatus);
            toggle |= _activate == ActivationMode.HealthPercent && owner.Entity.CurrentHealthPercent <= _activationHealthPercent;

            // This check is strict (> 0), while CanEnable refuses only when the difference is < 0.
            // When the current time equals cooldownEndTime exactly, CanEnable passes but this
            // returns false.
            if (toggle && _hasCooldown)
                return owner.CurrentTime - cooldownEndTime > 0f;

            return toggle;
        }
    }

    /// <summary>
    /// Gets a value indicating that this action can be run and interrupt another action of the same priority.
    /// </summary>
    /// <value>
    /// <c>true</c> if this action can be enabled; otherwise, <c>false</c>.
    /// </value>
    public override bool CanEnable
    {
        get
        {
            if (_activate == ActivationMode.Death)
                return false;

            // No heartbeat does anything when the cooldown is going
            if (_hasCooldown && owner.CurrentTime - cooldownEndTime < 0)
                return false;

            // Every choice counts as blocked when at least one of its elements is dangerous and
            // the entity already has that element's danger status. The action is refused only when
            // all choices are blocked, which is when GetSafeMagic would return null. With a
            // statusable and an empty _magicChoices, stuck stays true and the action is refused.
            bool stuck = true;
            if (statusable != null)
            {
                ElementOwner elements = Services.LogicData.Elements;
                foreach (MagicAttack attack in _magicChoices)
                {
                    bool safe = false;
                    
                    // Check if the entity is immune to this element
                    foreach (var e in attack.GetElements())
                    {
                        Element element = elements.GetElementForType(e);

                        if (element.HasDanger && statusable.HasStatus(element.DangerType))
                        {
                            safe = true;
                            break;
                        }
                    }

                    stuck &= safe; // has to all be true
                }
            }
            else // has no statusable, then it can't be stuck
                stuck = false;

            if (stuck)
                return false;

            // Only cast when status metric is matched
            if (_activate == ActivationMode.Status && !statusable.HasStatus(_activationStatus))
                return false;

            if (_activate == ActivationMode.HealthPercent && owner.Entity.CurrentHealthPercent > _activationHealthPercent)
                return false;

            Rect bounds = Services.LevelManager.LevelBounds;

            WorldPosition pos = positionable.Position;
            // Only X is compared. A positive _boundsBorder allows the entity that far outside the
            // level bounds; a negative one requires it to be that far inside.
            if (pos.X < bounds.xMin - _boundsBorder ||
                pos.X > bounds.xMax + _boundsBorder)
            {// We are too close to the bounds
                return false;
            }

            if (_target == Target.Self || _target == Target.Random)
            {
                return true;
            }

            IWizard target = Services.GetClosestWizard(positionable.Position, true);
            if (target != null)
            {
                float distSQ = WorldPosition.DistanceSquared(target.Position, positionable.Position);
                // Both ends are exclusive and are compared squared. With min 2 and max 8, a
                // distance must be strictly between 2 and 8, i.e. squared between 4 and 64.
                return distSQ > _minRange * _minRange && distSQ < _maxRange * _maxRange;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating that this action can be stopped
    /// </summary>
    public override bool CanBeStopped
    {
        // Only an endless cast (infinite fireTimer) blocks stopping.
        get { return currentMagic == null || !float.IsInfinity(fireTimer); }
    }

    public override bool CanBeNullified
    {
        get { return _canBeNullified; }
    }
    #endregion

}
