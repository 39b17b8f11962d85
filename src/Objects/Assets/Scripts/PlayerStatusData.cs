/*
 * Persistent asset holding the configuration of each status effect, read through matching
 * read-only properties. Wet, burn, cold, oiled and halved each use their own StatusInfo type.
 * Frozen, electrified, immunity, star and haste all share SimpleStatus.StatusInfo, so they can
 * only be tuned with the fields that type offers.
 */
using UnityEngine;

[PersistentScriptableObject]
public class PlayerStatusData : ScriptableObject
{
    [SerializeField]
    private WetStatus.StatusInfo _wet;

    [SerializeField]
    private BurningStatus.StatusInfo _burn;

    [SerializeField]
    private SimpleStatus.StatusInfo _frozen;

    [SerializeField]
    private SimpleStatus.StatusInfo _electrified;

    [SerializeField]
    private ColdStatus.StatusInfo _cold;

    [SerializeField]
    private OiledStatus.StatusInfo _oiled;

    [SerializeField]
    private HalvedStatus.StatusInfo _halved;

    [SerializeField]
    private SimpleStatus.StatusInfo _immunity;

    [SerializeField]
    private SimpleStatus.StatusInfo _star;

    [SerializeField]
    private SimpleStatus.StatusInfo _haste;

    public WetStatus.StatusInfo Wet
    {
        get { return _wet; }
    }

    public BurningStatus.StatusInfo Burn
    {
        get { return _burn; }
    }

    public SimpleStatus.StatusInfo Frozen
    {
        get { return _frozen; }
    }

    public SimpleStatus.StatusInfo Electrified
    {
        get { return _electrified; }
    }

    public ColdStatus.StatusInfo Cold
    {
        get { return _cold; }
    }

    public OiledStatus.StatusInfo Oiled
    {
        get { return _oiled; }
    }

    public HalvedStatus.StatusInfo Halved
    {
        get { return _halved; }
    }

    public SimpleStatus.StatusInfo Immunity
    {
        get { return _immunity; }
    }

    public SimpleStatus.StatusInfo Star
    {
        get { return _star; }
    }

    public SimpleStatus.StatusInfo Haste
    {
        get { return _haste; }
    }
}
