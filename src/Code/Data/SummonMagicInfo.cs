/*
 * Inspector-set SummonMagic data; Make builds a new SummonMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class SummonMagicInfo : IMagicInfo
{
    public SummonMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private SummonMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new SummonMagic(this, _data);
    }

}
