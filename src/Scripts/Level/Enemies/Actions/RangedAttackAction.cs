using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Implements a behavior where enemies attack from range.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Ranged Attack")]
public class RangedAttackAction : EnemyActionBase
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
                called = false;
                return false;
            }

            return true;
        }
        #endregion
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

    public enum Target
    {
        Player, 
        Random
    }

    #region private
    [SerializeField]
    private float _minAttackDistance = 2.0f;
    [SerializeField]
    private float _maxAttackDistance = 10.0f;
    [SerializeField]
    private Vector3 _spawnOffset = Vector3.zero;
    [SerializeField]
    private float _boundsBorder = 1f;
    [SerializeField]
    private int _attackVariation;
    [SerializeField]
    private AttackCycle _attackCycle;
    [SerializeField]
    private AttackData[] _attackData;
    [SerializeField]
    private RangedProjectileBase _projectilePrefab;
    [SerializeField]
    private Target _target;
    [SerializeField]
    private bool _hasCooldown;
    [SerializeField]
    private float _cooldownTime = 1f;
    [SerializeField]
    private BaseQuickEffect _spawnEffect;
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
    void DoAttack()
    {
        Vector3 targetPos = positionable.Position;
        if (_target == Target.Random)
        {
            targetPos.x += Random.Range(-7.5f, 7.5f);
            Rect bounds = Services.LevelManager.LevelBounds;
            targetPos.y = Random.Range(bounds.yMin, bounds.yMax);
        }
        else
        {
            IEntity target = GetClosestTarget(positionable.Position, false);
            if (target != null)
            {
                targetPos = target.Position;
            }
        }

        Vector3 spawnPos = _spawnOffset;
        spawnPos.x *= owner.Graphics.transform.localScale.x;

        RangedProjectileBase.MakeProjectile(_projectilePrefab, owner.Entity, (Vector3)positionable.Position + spawnPos, targetPos, damageData);

        Services.Factory.CreateQuickEffect(_spawnEffect, (Vector3)positionable.Position + spawnPos);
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

    bool IsWithinRange()
    {
        WorldPosition attackerPos = positionable.Position;

        IEntity target = GetClosestTarget(attackerPos, false);

        if (target == null)
        {
            return false;
        }

        Vector3 dist = attackerPos - target.Position;
        dist.y *= 0.3f;
        float distSQ = dist.x * dist.x + dist.y * dist.y;

        // If inside limits...
        if (distSQ > _minAttackDistance * _minAttackDistance && distSQ < _maxAttackDistance * _maxAttackDistance)
        {
            return true;
        }

        return false;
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
            bool inrange = IsWithinRange();
            if (inrange && _hasCooldown)
                return owner.CurrentTime - cooldownEndTime > 0f;
            else
                return inrange;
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
            if (_hasCooldown && owner.CurrentTime - cooldownEndTime < 0f)
                return false;

            Rect bounds = Services.LevelManager.LevelBounds;

            WorldPosition pos = positionable.Position;
            return pos.X > bounds.xMin - _boundsBorder &&
                    pos.X < bounds.xMax + _boundsBorder &&
                    IsWithinRange();
        }
    }
    #endregion
}
