/*
 * Inspector-set ReviveMagic data; Make builds a new ReviveMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ReviveMagicInfo : IMagicInfo
{
    public ReviveMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private ReviveMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new ReviveMagic(this, _data);
    }

}
