/*
 * Inspector-set TeleportMagic data; Make builds a new TeleportMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TeleportMagicInfo : IMagicInfo
{
    public TeleportMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private TeleportMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new TeleportMagic(this, _data);
    }

}
