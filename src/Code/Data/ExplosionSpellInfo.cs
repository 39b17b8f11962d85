/*
 * Inspector-set ExplosionSpell data and the _isMineExplosion flag; Make passes both, with this
 * asset, to a new ExplosionSpell.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ExplosionSpellInfo : ISpellInfo
{
    public ExplosionSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private ExplosionSpell.SpellInfo _data;
    [SerializeField]
    private bool _isMineExplosion;
    public override IMagic Make()
    {
        return new ExplosionSpell(this, _data, _isMineExplosion);
    }
}
