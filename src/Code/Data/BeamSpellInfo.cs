/*
 * Inspector-set BeamSpell data; Make builds a new BeamSpell from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class BeamSpellInfo : ISpellInfo
{
    public BeamSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private BeamSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new BeamSpell(this, _data);
    }
}
