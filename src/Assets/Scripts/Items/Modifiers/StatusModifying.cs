/*
 * Returns a modifier for a given status and modifier type, scaled by the multiplier from Enable.
 * Awake indexes the serialized entries by status using StatusConditionsComparer.Global. Modifier
 * then looks up a status's entry and asks it for the value of the requested type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Status")]
public class StatusModifying : ModifyingBase
{
    [Serializable]
    public class PerStatus
    {
        [SerializeField]
        private StatusModifierType _type;
        [SerializeField]
        private float _modifier;

        public StatusModifierType Type
        {
            get
            {
                return this._type;
            }
        }

        public float Modifier
        {
            get
            {
                return this._modifier;
            }
        }
    }

    [Serializable]
    public class Data
    {
        [SerializeField]
        private StatusConditions _status;
        [SerializeField]
        private StatusModifying.PerStatus[] _data;

        public StatusConditions Status
        {
            get
            {
                return this._status;
            }
        }

        public float GetModifier(StatusModifierType type)
        {
            // A linear scan that returns the first match, so if a type is repeated, its first
            // value wins. A type with no entry gives 0.
            foreach (StatusModifying.PerStatus perStatus in this._data)
            {
                if (perStatus.Type == type)
                    return perStatus.Modifier;
            }
            return 0.0f;
        }
    }

    [SerializeField]
    private StatusModifying.Data[] _data;
    /// <summary>
    /// Keys are compared with StatusConditionsComparer.Global, so what counts as the same status is
    /// decided by that comparer.
    /// </summary>
    private Dictionary<StatusConditions, StatusModifying.Data> allData = new Dictionary<StatusConditions, StatusModifying.Data>((IEqualityComparer<StatusConditions>)StatusConditionsComparer.Global);
    private float multiplier = 1f;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.multiplier = multiplier;
        return 0.0f;
    }

    protected override void Awake()
    {
        base.Awake();
        foreach (StatusModifying.Data data in this._data)
            this.allData.Add(data.Status, data);
    }

    public float Modifier(StatusConditions status, StatusModifierType type)
    {
        StatusModifying.Data data;
        // For example, an entry value of 0.2 with multiplier 1.5 returns 0.3. An unknown status
        // returns 0.
        if (this.allData.TryGetValue(status, out data))
            return data.GetModifier(type) * this.multiplier;
        return 0.0f;
    }
}
