/*
 * Fires OnFire when the level data reports a death with an id equal to _eventId and the victim
 * fits the configured search. One branch picks the test: Any accepts every victim, then a set
 * _specificEntity overrides the search type, and after that come the name, type or local wizard
 * tests. Matches are counted through the same min/max window as the other listeners. In the
 * editor, the gizmo draws a line to the specific entity.
 */
using System;
using System.Linq;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Entity death")]
public class EntityDeathListener : LevelEventListenerBase
{
    /// <summary>
    /// Which victim test OnDeath applies; see the branch order there.
    /// </summary>
    private enum EntitySearchType
    {
        Any,
        AnyTyped,
        AnyNamed,
        LocalWizard,
    }

    /// <summary>
    /// Death events are considered only when their id equals this value; there is no switch to
    /// ignore the id.
    /// </summary>
    [SerializeField]
    private int _eventId = -1;
    [SerializeField]
    private EntitySearchType _entitySearchType = EntitySearchType.AnyNamed;
    [SerializeField]
    private string _entityName;
    [SerializeField]
    private BaseEntity _specificEntity;
    [SerializeField]
    private EntityType _entityType = EntityType.Enemy;
    [SerializeField]
    private EntitySubType _entitySubType = EntitySubType.Any;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private int fireCounter;

    public override event FireFunc OnFire;

    private void Start()
    {
        Services.LevelManager.LevelData.OnDeath += OnDeath;
       
    }

    private void OnShouldReset()
    {
        Start();
    }

    private void OnDestroy()
    {
        // LevelData is read again rather than cached, so this unsubscribes from whatever LevelData
        // the manager holds when the object is destroyed.
        if (Services.LevelManager.LevelData != null)
            Services.LevelManager.LevelData.OnDeath -= OnDeath;
    }

    private void OnDeath(int id, IEntity victim, IEntity killer, HitData hitData)
    {
        if (OnFire != null)
        {
            bool fire = false;
            if (id == _eventId && CanFire)
            {
                if (_entitySearchType == EntitySearchType.Any)
                    fire = true;
                else if (_specificEntity != null)
                {
                    // Casting both sides to object forces a reference comparison, bypassing any ==
                    // overload on the entity types.
                    if ((object)victim == (object)_specificEntity.Entity)
                        fire = true;
                }
                else if (_entitySearchType == EntitySearchType.AnyNamed && !string.IsNullOrEmpty(_entityName))
                {
                    // AnyNamed compares the victim's GameObject name exactly. With an empty
                    // _entityName this branch is skipped, and because the later branches test
                    // other search types, nothing fires.
                    if (victim.GameObject.name == _entityName)
                        fire = true;
                }
                else if (_entitySearchType == EntitySearchType.AnyTyped)
                {
                    if (victim.Type == _entityType)
                    {
                        // EntitySubType.Any accepts every subtype of the matching type.
                        if (_entitySubType == EntitySubType.Any || _entitySubType == victim.SubType)
                            fire = true;
                    }
                }
                else if (_entitySearchType == EntitySearchType.LocalWizard)
                {
                    if (object.ReferenceEquals(victim, Services.GetLocalWizard()))
                        fire = true;
                }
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

    private void OnDrawGizmosSelected()
    {
        if (_specificEntity != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, _specificEntity.transform.position);
        }
    }
}
