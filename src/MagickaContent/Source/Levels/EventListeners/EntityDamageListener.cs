/*
 * Fires OnFire for damage reported by the level data's OnDamage event when the victim, attacker
 * and attack all match their matchers, optionally only for one event id. LevelData is cached in
 * Start so that OnDestroy unsubscribes from the same instance it joined.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Entity damage")]
public class EntityDamageListener : LevelEventListenerBase
{
    [SerializeField]
    private bool _useEventId;
    [SerializeField]
    private int _eventId = -1;
    [SerializeField]
    private EntityMatcher _entity;
    [SerializeField]
    private EntityMatcher _attacker;
    [SerializeField]
    private AttackMatcher _attack;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private int fireCounter;

    private LevelData levelData;

    public override event FireFunc OnFire;

    private void Start()
    {
        levelData = Services.LevelManager.LevelData;
        levelData.OnDamage += OnDamage;
    }

    /// <summary>
    /// Runs Start again, re-reading LevelData and subscribing to its OnDamage.
    /// </summary>
    private void OnShouldReset()
    {
        Start();
    }

    private void OnDestroy()
    {
        if (levelData != null)
            levelData.OnDamage -= OnDamage;
    }

    private void OnDamage(int id, IEntity entity, IEntity attacker, HitData hitData)
    {
        // With _useEventId off, every damage event id is accepted.
        if (_useEventId && id != _eventId)
            return;
        if (OnFire != null && CanFire && _entity.Match(entity) && _attacker.Match(attacker) && _attack.Matches(hitData))
        {
            fireCounter++;
            // Same count window as the other listeners: it fires from the _countMin-th match up to
            // the _countMax-th, then the object destroys itself.
            if (fireCounter >= _countMin && (_countMax <= 0 || fireCounter <= _countMax))
                OnFire();
            if (_countMax > 0 && fireCounter >= _countMax)
                GameObject.Destroy(gameObject);
        }
    }
}
