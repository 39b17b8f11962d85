/*
 * Serialized asset bases for magic: each info asset carries an attack id and a network index
 * stored in the asset, and builds its runtime IMagic through Make. Spell infos also hold enabler
 * lists, each a set of base elements.
 */
using System;
using UnityEngine;

public abstract class IMagicInfo : ScriptableObject
{
    [SerializeField]
    [HideInInspector]
    private int _attackId;

    public int AttackId
    {
        get
        {
            return this._attackId;
        }
    }

    public abstract IMagic Make();

    /// <summary>
    /// Hashes the asset name, so renaming the asset changes the checksum.
    /// </summary>
    public int GetChecksum()
    {
        return base.name.GetHashCode();
    }

    [SerializeField]
    [HideInInspector]
    private int _networkIndex = -1;

    public int NetworkIndex
    {
        get
        {
            return _networkIndex;
        }
    }
}
public abstract class ISpellInfo : IMagicInfo
{
    [SerializeField]
    private Enabler[] _enablers;

    public Enabler[] GetEnablers()
    {
        return this._enablers;
    }

    [Serializable]
    public class Enabler
    {
        [SerializeField]
        private Elements[] _baseElements;

        public Elements[] GetElements()
        {
            return this._baseElements;
        }
    }
}
