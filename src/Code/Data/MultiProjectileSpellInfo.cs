/*
 * Inspector-set MultiProjectileSpell data; Make builds a new MultiProjectileSpell from this asset
 * and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MultiProjectileSpellInfo : ISpellInfo
{
    public MultiProjectileSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private MultiProjectileSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new MultiProjectileSpell(this, _data);
    }
}
