/*
 * Inspector-set SimpleCastMagic data; Make builds a new SimpleCastMagic from this asset and that
 * data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class SimpleCastMagicInfo : IMagicInfo
{
    public SimpleCastMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private SimpleCastMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new SimpleCastMagic(this, _data);
    }

}
