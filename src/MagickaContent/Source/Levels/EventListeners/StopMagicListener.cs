/*
 * Fires OnFire when the level data reports that magic stopped with an id equal to _eventId, for an
 * entity and magic that match their matchers, counted through the usual min/max window. LevelData
 * is cached in Start so OnDestroy unsubscribes from the same instance.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Magic stopped")]
public class StopMagicListener : LevelEventListenerBase
{
    [SerializeField]
    private int _eventId = -1;
    [SerializeField]
    private EntityMatcher _entity;
    [SerializeField]
    private MagicMatcher _magic;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private LevelData levelData;
    private int fireCounter;

    public override event FireFunc OnFire;

    /// <summary>
    /// An empty list, created once and passed on every call as the element list given to the magic
    /// matcher.
    /// </summary>
    private List<Element> dummyElements = new List<Element>();

    private void Start()
    {
        levelData = Services.LevelManager.LevelData;
        levelData.OnStopMagic += OnStopMagic;
    }

    private void OnShouldReset()
    {
        Start();
    }

    private void OnDestroy()
    {
        if (levelData != null)
            levelData.OnStopMagic -= OnStopMagic;
    }

    private void OnStopMagic(int id, IEntity entity, IMagicInfo magic, bool cancelled)
    {
        if (OnFire != null && id == _eventId && CanFire && _entity.Match(entity) && _magic.Match(magic, dummyElements))
        {
            fireCounter++;
            if (fireCounter >= _countMin && (_countMax <= 0 || fireCounter <= _countMax))
                OnFire();
            if (_countMax > 0 && fireCounter >= _countMax)
                GameObject.Destroy(gameObject);
        }
    }
}
