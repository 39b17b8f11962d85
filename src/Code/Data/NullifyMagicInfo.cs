/*
 * Inspector-set NullifyMagic data; Make builds a new NullifyMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class NullifyMagicInfo : IMagicInfo
{
    public NullifyMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private NullifyMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new NullifyMagic(this, _data);
    }
}
