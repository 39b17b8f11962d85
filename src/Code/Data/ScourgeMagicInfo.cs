/*
 * Inspector-set ScourgeMagic data; Make builds a new ScourgeMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ScourgeMagicInfo : IMagicInfo
{
    public ScourgeMagic.MagicInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private ScourgeMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new ScourgeMagic(this, _data);
    }
}
