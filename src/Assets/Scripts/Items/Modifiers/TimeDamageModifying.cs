/*
 * Repeatedly hits the wearer itself with status-mode damage at a fixed rate. Enable runs only on
 * the owning side. It combines the configured elements into one HitData with kill and status
 * options and then enables the component. DoFixedUpdate counts down and applies the hit, and it
 * stops after the first landed hit when _castRepeat is off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Time damage")]
public class TimeDamageModifying : ModifyingBase
{
    [Serializable]
    public class Data
    {
        [SerializeField]
        private Elements _element;
        [SerializeField]
        private float _damage = 1f;
        
        public Elements Element
        {
            get
            {
                return this._element;
            }
        }

        public float Damage
        {
            get
            {
                return this._damage;
            }
        }
    }

    [SerializeField]
    private float _damagePerSecond = 1f;
    [SerializeField]
    private TimeDamageModifying.Data[] _data;
    [SerializeField]
    private bool _castRepeat = true;
    [SerializeField]
    private bool _canKill;
    [SerializeField]
    private StatusConditions[] _additionalStatus;
    private float timer;
    private HitData hitData;
    private IEntity entity;

    public override float Enable(IEntity entity, float multiplier)
    {
        if (entity.NetworkEntity.IsOwner)
        {
            // The interval is the inverse of the rate, so 2 per second gives 0.5 seconds between
            // hits.
            this.timer = 1f / this._damagePerSecond;
            this.entity = entity;
            ElementOwner elements = Services.LogicData.Elements;
            List<QuickElement> damage;
            if (this._data.Length > 0)
            {
                List<Element> elementList = new List<Element>(this._data.Length);
                List<float> strengths = new List<float>(this._data.Length);
                foreach (TimeDamageModifying.Data data in this._data)
                {
                    Element elementForType = elements.GetElementForType(data.Element);
                    elementList.Add(elementForType);
                    // Strength scales with the Enable multiplier and is relative to the element's
                    // base damage: multiplier 2, damage 1 and base 0.5 give 4.
                    strengths.Add(multiplier * data.Damage / elementForType.BaseDamage);
                }
                damage = Element.Combine(strengths, elementList, DefaultLogicModifier.Global);
            }
            else
            {
                // With no entries, the hit carries Piercing at strength 0.
                Element elementForType = Services.LogicData.Elements.GetElementForType(Elements.Piercing);
                damage = Element.Combine(0.0f, elementForType, DefaultLogicModifier.Global);
            }
            HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
            // noKill is the inverse of _canKill, so with the default false these hits cannot kill.
            options.noKill = !this._canKill;
            StatusConditions statusConditions = StatusConditions.None;
            foreach (StatusConditions additionalStatu in this._additionalStatus)
                statusConditions |= additionalStatu;
            options.additionalStatus = statusConditions;
            this.hitData = new HitData(DefaultLogicModifier.Global, (Vector3)entity.Position, damage, HitData.HitMode.Status, 0.0f, options);
            base.enabled = true;
        }
        return 0.0f;
    }

    protected override void Awake()
    {
        base.Awake();
        base.enabled = false;
    }

    protected override void DoFixedUpdate()
    {
        this.timer -= Time.deltaTime;
        if (this.timer > 0.0f)
            return;
        this.hitData.Position = base.transform.position;
        // No attacker is passed, and the hit counts as landed unless the result mode is Ignored.
        bool hit = this.entity.DoHit(null, this.hitData).Mode != HitResult.HitMode.Ignored;
        this.timer = 1f / this._damagePerSecond;
        // An ignored hit keeps the component running, so it retries at the next interval; with
        // _castRepeat false, the component disables itself after the first landed hit.
        if (!hit || this._castRepeat)
            return;
        base.enabled = false;
    }
}
