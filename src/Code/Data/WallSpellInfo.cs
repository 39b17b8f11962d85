/*
 * Inspector-set WallSpell data; Make builds a new WallSpell from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class WallSpellInfo : ISpellInfo
{
    public WallSpell.SpellInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private WallSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new WallSpell(this, _data);
    }

}
