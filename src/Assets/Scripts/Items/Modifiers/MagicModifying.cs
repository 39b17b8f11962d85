/*
 * Looks up per-magic modifiers set in the inspector. Awake indexes each Data entry by its magic.
 * Modifier then finds the entry for a given magic and takes its first PerMagicData whose type and
 * elements match. It returns either a status to add or a number scaled by the multiplier stored at
 * Enable. When nothing matches it returns 0 or StatusConditions.None, so callers still get a
 * neutral value of the expected kind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Magic")]
public class MagicModifying : ModifyingBase
{
    [Serializable]
    public class PerMagicData
    {
        [SerializeField]
        private float _modifier;
        [SerializeField]
        private MagicModifierType _type = MagicModifierType.Damage;
        [SerializeField]
        private StatusConditions _addStatus;
        [SerializeField]
        private List<Elements> _elements;
        [SerializeField]
        private bool _absElements = true;

        public MagicModifierType Type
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

        public StatusConditions StatusModifier
        {
            get
            {
                return this._addStatus;
            }
        }

        /// <summary>
        /// Returns true when no elements are configured. With _absElements, the given list must
        /// have the same count and the same element types in the same order. Otherwise each
        /// configured element only has to appear somewhere in the given list, in any order and with
        /// extra elements allowed. Example: configured [Fire, Water] against given [Water, Fire]
        /// fails when absolute but passes otherwise.
        /// </summary>
        public bool ElementMatch(List<Element> elements)
        {
            if (this._elements == null || this._elements.Count == 0)
                return true;
            if (this._absElements)
            {
                if (elements == null || elements.Count != this._elements.Count)
                    return false;
                for (int index = 0; index < this._elements.Count; ++index)
                {
                    if (this._elements[index] != elements[index].ElementType)
                        return false;
                }
                return true;
            }
            foreach (Elements element in this._elements)
            {
                bool found = false;
                foreach (Element given in elements)
                {
                    if (given.ElementType == element)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }
            return true;
        }
    }

    [Serializable]
    public class Data
    {
        [SerializeField]
        private IMagicInfo _magic;
        [SerializeField]
        private PerMagicData[] _data;

        public IMagicInfo Magic
        {
            get
            {
                return this._magic;
            }
        }

        /// <summary>
        /// Scans _data in array order and returns the first entry that matches both type and
        /// elements, so earlier entries win over later ones; null means no entry matched.
        /// </summary>
        public PerMagicData GetModifier(MagicModifierType type, List<Element> elements)
        {
            foreach (PerMagicData perMagicData in this._data)
            {
                if (perMagicData.Type == type && perMagicData.ElementMatch(elements))
                    return perMagicData;
            }
            return null;
        }
    }

    [SerializeField]
    private MagicModifying.Data[] _data;
    private Dictionary<IMagicInfo, MagicModifying.Data> allData = new Dictionary<IMagicInfo, MagicModifying.Data>();
    private float multiplier = 1f;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.multiplier = multiplier;
        return 0.0f;
    }

    protected override void Awake()
    {
        base.Awake();
        // Dictionary.Add throws on a null or repeated key, so each Data entry must name a distinct
        // magic.
        foreach (MagicModifying.Data data in this._data)
            this.allData.Add(data.Magic, data);
    }

    public object Modifier(IMagicInfo magic, MagicModifierType type, List<Element> elements)
    {
        MagicModifying.Data data;
        if (this.allData.TryGetValue(magic, out data))
        {
            MagicModifying.PerMagicData modifier = data.GetModifier(type, elements);
            if (modifier != null)
                return type == MagicModifierType.AddStatus ? (object)modifier.StatusModifier : (object)(modifier.Modifier * this.multiplier);
        }
        return type != MagicModifierType.AddStatus ? (object)0f : (object)StatusConditions.None;
    }
}
