/*
 * Inspector-set HelbiteMagic data; Make builds a new HelbiteMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class HelbiteMagicInfo : IMagicInfo
{
    public HelbiteMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private HelbiteMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new HelbiteMagic(this, _data);
    }
}
