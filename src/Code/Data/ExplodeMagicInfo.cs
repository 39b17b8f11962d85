/*
 * Inspector-set ExplodeMagic data; Make builds a new ExplodeMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ExplodeMagicInfo : IMagicInfo
{
    public ExplodeMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private ExplodeMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new ExplodeMagic(this, _data);
    }
}
