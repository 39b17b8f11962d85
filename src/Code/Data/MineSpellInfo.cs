/*
 * Inspector-set MineSpell data; Make builds a new MineSpell from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MineSpellInfo : ISpellInfo
{
    public MineSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private MineSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new MineSpell(this, _data);
    }
}
