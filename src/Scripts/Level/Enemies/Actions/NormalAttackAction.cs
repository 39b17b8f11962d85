using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents an action that performs a melee attack with the enemy.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Normal Attack")]
public class NormalAttackAction : EnemyActionBase
{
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

            if (!called && timer >= _attackTime)
            {
                called = true;
                OnAttack();
            }

            if (timer >= _cycleLength)
            {
                timer = 0f;
                called = false;
                return false;
            }

            return true;
        }
        #endregion
    }

    public enum GibMode
    {
        /// <summary>
        /// Gibs are gibbed by magicka's own logic
        /// </summary>
        Normal,
        /// <summary>
        /// Gibs are always gibbed
        /// </summary>
        ForceGib,
        /// <summary>
        /// Gibs are never gibbed, even if disarmed by e.g. a shield
        /// </summary>
        UnforceGib
    }

    /// <summary>
    /// Contains elemental damage data for one attack
    /// </summary>
    [System.Serializable]
    public class AttackData
    {
        /// <summary>
        /// Base damage amount
        /// </summary>
        public float BaseDamage { get { return _baseDamage; } }
        /// <summary>
        /// Element the damage is of
        /// </summary>
        public Elements DamageType { get { return _damageType; } }

        #region Private
        [SerializeField]
        private float _baseDamage = 10;
        [SerializeField]
        private Elements _damageType = Elements.Physical;
        #endregion
    }

    #region private
    [SerializeField]
    private float _attackDistance = 2.0f;
    [SerializeField]
    private float _distanceEllipseScale = 0.5f;
    [SerializeField]
    private Vector2 _attackTraceOffset = Vector2.zero;
    [SerializeField]
    private float _damageRadius = 0.1f;
    [SerializeField]
    private int _attackVariation;
    [SerializeField]
    private AttackCycle _attackCycle;
    [SerializeField]
    private AttackData[] _attackData;
    [SerializeField]
    private BaseQuickEffect _attackEffect;
    [SerializeField]
    private BaseQuickEffect _hitEffect;
    [SerializeField]
    private int _hitDeathVariation;
    [SerializeField]
    private GibMode _gibMode;
    [SerializeField]
    private Vector3 _gibDirScale = Vector3.one;
    [SerializeField]
    private bool _knockdown;
    [SerializeField]
    private int _attackDataId = 12000;
    [SerializeField]
    private bool _hasCooldown;
    [SerializeField]
    private float _cooldownTime = 1f;
    [SerializeField]
    private bool _turnToTarget = true;

    private Positionable positionable;
    private BehaviorableBase owner;
    private float cooldownEndTime;
    private List<QuickElement> damageData;
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        positionable = GetComponent<Positionable>();

        _attackCycle.OnAttack += DoAttack;
    }
    #endregion

    #region EnemyActionBase methods
    public void DoAttack()
    {
        Vector3 attackPos = positionable.Position;
        attackPos.x += _attackTraceOffset.x * owner.Graphics.transform.localScale.x;
        attackPos.y += _attackTraceOffset.y;

        HitData.HitOptions options = new HitData.HitOptions(_knockdown, 0, false);
        if (_gibMode == GibMode.ForceGib)
            options.forceGib = true;
        else if (_gibMode == GibMode.UnforceGib)
        {
            options.forceGib = true;
            options.noKill = true;
        }

        options.gibDirScale = _gibDirScale;

        options.deathVariation = (byte)_hitDeathVariation;
        options.attackId = _attackDataId;

        HitData hit = new HitData(owner.Entity.LogicModifier, attackPos, damageData, HitData.HitMode.Physical, 0.25f, options);
        MagicUtility.TracePoint(_damageRadius, attackPos, hit, HitEntity);

        Services.Factory.CreateQuickEffect(_attackEffect, attackPos);
    }

    bool HitEntity(IEntity entity, HitData hit)
    {
        if (entity.Type != EntityType.Enemy)
        {
            HitResult.HitMode mode = entity.DoHit(owner.Entity, hit).Mode;
            if (mode == HitResult.HitMode.HitAlive)
            {
                Services.Factory.CreateQuickEffect(_hitEffect, entity.Position);
                owner.Graphics.PlaySound(BaseGraphics.SoundType.AttackHit);
            }
            return !(mode == HitResult.HitMode.Ignored);
        }
        return false;
    }

    public override void Enable(BehaviorableBase owner)
    {
        this.owner = owner;

        List<Element> elements = new List<Element>(_attackData.Length);
        List<float> magnitudes = new List<float>(_attackData.Length);

        ElementOwner logicElements = Services.LogicData.Elements;
        for (int i = 0; i < _attackData.Length; i++)
        {
            Element element = logicElements.GetElementForType(_attackData[i].DamageType);
            elements.Add(element);
            magnitudes.Add(_attackData[i].BaseDamage / element.BaseDamage);
        }

        this.damageData = Element.Combine(magnitudes, elements, owner.Entity.LogicModifier);
    }

    protected override void DoStartAction()
    {
        _attackCycle.Reset();
        owner.PlayAnimation(BaseGraphics.AnimationType.Attack, _attackVariation);

        if (_turnToTarget)
        {
            WorldPosition pos = positionable.Position;
            IWizard target = Services.GetClosestWizard(pos, true);
            Vector3 dist = target.Position - pos;

            owner.TurnTo(dist.x);
        }
    }

    protected override void DoStop(bool forced)
    {
        cooldownEndTime = owner.CurrentTime + _cooldownTime;
    }

    public override bool UpdateAction(float time)
    {
        return _attackCycle.Update(time);
    }

    bool IsCloseToPlayer()
    {
        WorldPosition attackerPos = positionable.Position;
        IEntity target = GetClosestTarget(attackerPos, true);
        if (target == null)
        {
            return false;
        }

        Vector3 dist = attackerPos - target.Position;
        dist.y /= _distanceEllipseScale;
        float distSQ = dist.x * dist.x + dist.y * dist.y;

        return target != null && distSQ < _attackDistance * _attackDistance;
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
            bool close = IsCloseToPlayer();
            if (close && _hasCooldown)
                return owner.CurrentTime - cooldownEndTime > 0f;
            else
                return close;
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
            bool close = IsCloseToPlayer();
            if (close && _hasCooldown)
                return owner.CurrentTime - cooldownEndTime > 0f;
            else
                return close;
        }
    }
    #endregion
}
