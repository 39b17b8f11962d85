/*
 * Inspector-edited asset, marked persistent, that holds one ElementInfo per element, default
 * weakness modifiers and a base danger damage, each exposed through a read-only property.
 */
using UnityEngine;

[PersistentScriptableObject]
public class PlayerElementsData : ScriptableObject
{
    [SerializeField]
    private ElementWeaknessInfo _defaultModifiers;

    [SerializeField]
    private ElementInfo _fireElement;

    [SerializeField]
    private ElementInfo _waterElement;

    [SerializeField]
    private ElementInfo _earthElement;

    [SerializeField]
    private ElementInfo _thunderElement;

    [SerializeField]
    private ElementInfo _lifeElement;

    [SerializeField]
    private ElementInfo _coldElement;

    [SerializeField]
    private ElementInfo _shieldElement;

    [SerializeField]
    private ElementInfo _iceElement;

    [SerializeField]
    private ElementInfo _steamElement;

    [SerializeField]
    private ElementInfo _oilElement;

    /// <summary>
    /// The half, physical and piercing entries are stored alongside the elemental ones in the same
    /// ElementInfo form.
    /// </summary>
    [SerializeField]
    private ElementInfo _halfElement;

    [SerializeField]
    private ElementInfo _physicalElement;

    [SerializeField]
    private ElementInfo _piercingElement;

    /// <summary>
    /// 0.5 is only the starting value for a newly created asset; the serialized value takes over
    /// afterwards.
    /// </summary>
    [SerializeField]
    private float _dangerBaseDamage = 0.5f;

    public ElementInfo FireElement
    {
        get { return _fireElement; }
    }

    public ElementInfo WaterElement
    {
        get { return _waterElement; }
    }

    public ElementInfo EarthElement
    {
        get { return _earthElement; }
    }

    public ElementInfo ThunderElement
    {
        get { return _thunderElement; }
    }

    public ElementInfo LifeElement
    {
        get { return _lifeElement; }
    }

    public ElementInfo ColdElement
    {
        get { return _coldElement; }
    }

    public ElementInfo ShieldElement
    {
        get { return _shieldElement; }
    }

    public ElementInfo IceElement
    {
        get { return _iceElement; }
    }

    public ElementInfo SteamElement
    {
        get { return _steamElement; }
    }

    public ElementInfo OilElement
    {
        get { return _oilElement; }
    }

    public ElementInfo HalfElement
    {
        get { return _halfElement; }
    }

    public ElementInfo PhysicalElement
    {
        get { return _physicalElement; }
    }

    public ElementInfo PiercingElement
    {
        get { return _piercingElement; }
    }

    public ElementWeaknessInfo DefaultModifiers
    {
        get { return _defaultModifiers; }
    }

    public float DangerBaseDamage
    {
        get { return _dangerBaseDamage; }
    }
}
