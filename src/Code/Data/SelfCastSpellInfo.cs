/*
 * Holds serialized self-cast spell settings and builds a SelfCastSpell from them on each Make
 * call.
 */
using UnityEngine;

[PersistentScriptableObject]
public class SelfCastSpellInfo : ISpellInfo
{
    public SelfCastSpell.SpellInfo Data
    {
        get { return _data; }
    }
    [SerializeField]
    private SelfCastSpell.SpellInfo _data;

    public override IMagic Make()
    {
        // Each call makes a new spell, handing it both this info object and its stored data.
        return new SelfCastSpell(this, _data);
    }
}
