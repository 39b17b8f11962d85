/*
 * Inspector-set ThunderSpell data; Make builds a new ThunderSpell from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ThunderSpellInfo : ISpellInfo
{
    public ThunderSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private ThunderSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new ThunderSpell(this, _data);
    }
}
