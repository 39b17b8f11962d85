/*
 * Inspector-set HelsTouchMagic data; Make builds a new HelsTouchMagic from this asset and that
 * data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class HelsTouchMagicInfo : IMagicInfo
{
    public HelsTouchMagic.MagicInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private HelsTouchMagic.MagicInfo _data;
    public override IMagic Make()
    {
        return new HelsTouchMagic(this, _data);
    }
}
