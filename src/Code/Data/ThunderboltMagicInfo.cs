/*
 * Inspector-set ThunderboltMagic data; Make builds a new ThunderboltMagic from this asset and that
 * data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ThunderboltMagicInfo : IMagicInfo
{
    public ThunderboltMagic.MagicInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private ThunderboltMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new ThunderboltMagic(this, _data);
    }
}
