/*
 * Fires OnFire for element-load events from the level data, filtered by event id, an element mask,
 * an optional load mode and, for opposing loads, an opposing-element mask. The mask arrays are
 * folded into single flag values in Awake, after the base class collects conditions. Each event is
 * then tested against those values in OnLoadElement, and matches pass through the usual min/max
 * count window.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Load element")]
public class LoadElementListener : LevelEventListenerBase
{
    [SerializeField]
    private bool _useEventId;
    [SerializeField]
    private int _eventId = -1;
    [SerializeField]
    private Elements[] _elementMask = new Elements[] { Elements.All };
    [SerializeField]
    private ElementLoadMode _loadMode;
    [SerializeField]
    private Elements[] _opposingMask = new Elements[] { Elements.All };
    [SerializeField]
    private bool _useLoadMode;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private LevelData levelData;
    private int fireCounter;
    /// <summary>
    /// These defaults are always replaced in Awake, where a null or empty array also yields All.
    /// </summary>
    private Elements totalMask = Elements.All;
    private Elements totalOpposing = Elements.All;

    public override event FireFunc OnFire;

    protected override void Awake()
    {
        base.Awake();
        if (_elementMask == null || _elementMask.Length == 0)
            totalMask = Elements.All;
        else
        {
            totalMask = Elements.None;
            // The array entries are combined with OR, so an event matches if it overlaps any
            // entry.
            foreach (Elements e in _elementMask)
                totalMask |= e;
        }
        if (_opposingMask == null || _opposingMask.Length == 0)
            totalOpposing = Elements.All;
        else
        {
            totalOpposing = Elements.None;
            foreach (Elements e in _opposingMask)
                totalOpposing |= e;
        }
    }

    private void Start()
    {
        levelData = Services.LevelManager.LevelData;
        levelData.OnElementLoad += OnLoadElement;
    }

    private void OnShouldReset()
    {
        Start();
    }

    private void OnDestroy()
    {
        if (levelData != null)
            levelData.OnElementLoad -= OnLoadElement;
    }

    private void OnLoadElement(int id, Elements element, ElementLoadMode mode, Elements opposing)
    {
        if (_useEventId && id != _eventId)
            return;
        if (OnFire != null && CanFire)
        {
            bool fire = false;
            // Clear is handled separately: if either the configured or the reported mode is Clear,
            // the event fires only when both are Clear, and the element mask is then not
            // consulted.
            if (_loadMode == ElementLoadMode.Clear || mode == ElementLoadMode.Clear)
            {
                if (mode != _loadMode)
                    return;
                else
                    fire = true;
            }
            // When load mode is in use and both modes are Opposing, the reported opposing elements
            // must overlap the opposing mask, or the event is ignored.
            if (_useLoadMode && mode == _loadMode && mode == ElementLoadMode.Opposing && (totalOpposing & opposing) == Elements.None)
                return;
            // Otherwise the element must overlap the mask, and the mode must equal _loadMode only
            // when _useLoadMode is set.
            if (!fire && (totalMask & element) != Elements.None)
            {
                if (!_useLoadMode || mode == _loadMode)
                    fire = true;
            }
            if (fire)
            {
                fireCounter++;
                if (fireCounter >= _countMin && (_countMax <= 0 || fireCounter <= _countMax))
                    OnFire();
                if (_countMax > 0 && fireCounter >= _countMax)
                    GameObject.Destroy(gameObject);
            }
        }
    }
}
