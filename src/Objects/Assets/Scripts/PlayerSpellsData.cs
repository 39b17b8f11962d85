/*
 * Persistent asset exposing the grab spell's serialized settings through a read-only property.
 */
using UnityEngine;

[PersistentScriptableObject]
public class PlayerSpellsData : ScriptableObject
{
    [SerializeField]
    private GrabSpell.SpellInfo _grabSpell;

    public GrabSpell.SpellInfo GrabSpell
    {
        get { return _grabSpell; }
    }
}
