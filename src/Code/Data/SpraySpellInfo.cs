/*
 * Inspector-set SpraySpell data; Make builds a new SpraySpell from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class SpraySpellInfo : ISpellInfo
{
    public SpraySpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private SpraySpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new SpraySpell(this, _data);
    }
}
