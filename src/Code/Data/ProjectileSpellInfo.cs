/*
 * Inspector-set ProjectileSpell data; Make builds a new ProjectileSpell from this asset and that
 * data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ProjectileSpellInfo : ISpellInfo
{
    public ProjectileSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private ProjectileSpell.SpellInfo _data;

    public override IMagic Make()
    {
        return new ProjectileSpell(this, _data);
    }
}
