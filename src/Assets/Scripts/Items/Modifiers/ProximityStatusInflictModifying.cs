/*
 * Periodically hits entities within a radius of the wearer with one fixed HitData built from
 * configured element damage and statuses. Awake merges the status list and disables the component.
 * Enable builds the hit and re-enables the component only on the owning network side.
 * DoFixedUpdate counts down a timer and calls DoInflict, which scans all entities and applies the
 * hit to those in range.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Inflict damage on proximity")]
public class ProximityStatusInflictModifying : ModifyingBase
{
    public enum TargetType
    {
        /// <summary>
        /// Other skips targets whose EntityType equals the wearer's, and Any accepts every type; in
        /// both modes the wearer itself is excluded.
        /// </summary>
        Other,
        Any,
    }

    [Serializable]
    private class AttackData
    {
        [SerializeField]
        private Elements _damageType;
        [SerializeField]
        private float _damage = 10f;

        public Elements DamageType
        {
            get 
            { 
                return this._damageType;
            }
        }
        
        public float BaseDamage
        {
            get
            {
                return this._damage;
            }
        }
    }

    [SerializeField]
    private ProximityStatusInflictModifying.TargetType _targetType;
    [SerializeField]
    private float _time = 0.5f;
    [SerializeField]
    private float _radius = 3f;
    [SerializeField]
    private ProximityStatusInflictModifying.AttackData[] _damageData;
    [SerializeField]
    private StatusConditions[] _statusesToInflict;
    private IEntity entity;
    private float timer;
    private StatusConditions allStatuses;
    private HitData hitData;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.entity = entity;
        // The first pulse comes after a random delay below _time; later pulses wait the full
        // _time.
        timer = UnityEngine.Random.Range(0.0f, _time);
        base.enabled = entity.NetworkEntity.IsOwner;
        if (base.enabled)
        {
            List<Element> elementList = new List<Element>();
            List<float> strengths = new List<float>();
            if (_damageData != null)
            {
                ElementOwner elements = Services.LogicData.Elements;
                for (int index = 0; index < _damageData.Length; ++index)
                {
                    Element elementForType = elements.GetElementForType(_damageData[index].DamageType);
                    elementList.Add(elementForType);
                    // Strength is the configured damage relative to the element's base damage, for
                    // example 10 against a base of 5 gives 2.
                    strengths.Add(_damageData[index].BaseDamage / elementForType.BaseDamage);
                }
            }
            hitData = new HitData(DefaultLogicModifier.Global, Vector3.zero, Element.Combine(strengths, elementList, DefaultLogicModifier.Global), HitData.HitMode.Normal, 0.0f, null);
            // allStatuses holds the bitwise union of _statusesToInflict that Awake builds.
            this.hitData.AdditionalStatus = this.allStatuses;
        }
        return 0.0f;
    }

    public override void Disable()
    {
        base.enabled = false;
    }

    private void DoInflict()
    {
        // Comparing squared distances avoids a square root: with radius 3, a target is in range
        // when its squared distance is under 9. The hit position follows the wearer on every
        // pulse.
        float radiusSq = this._radius * this._radius;
        WorldPosition position = this.entity.Position;
        this.hitData.Position = (Vector3)position;
        EntityType type = this.entity.Type;
        foreach (BaseEntity other in BaseEntity.AllEntities())
        {
            IEntity target = other.Entity;
            float distanceSq = WorldPosition.DistanceSquared(target.Position, position);
            if (distanceSq < radiusSq && (this._targetType != ProximityStatusInflictModifying.TargetType.Other || target.Type != type) && target != this.entity)
                target.DoHit(this.entity, this.hitData);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        base.enabled = false;
        foreach (StatusConditions statusConditions in _statusesToInflict)
            allStatuses |= statusConditions;
    }

    protected override void DoFixedUpdate()
    {
        // A dead wearer pauses the countdown without disabling the component.
        if (this.entity.IsDead)
            return;
        this.timer -= Time.deltaTime;
        if (this.timer > 0.0f)
            return;
        // The timer resets to _time instead of carrying the overshoot, so with _time 0.5 pulses
        // come roughly every half second.
        this.timer = this._time;
        this.DoInflict();
    }
}
