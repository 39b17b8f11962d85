/*
 * Inspector-set MeteorMagic data; Make builds a new MeteorMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MeteorMagicInfo : IMagicInfo
{
    public MeteorMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private MeteorMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new MeteorMagic(this, _data);
    }
}
