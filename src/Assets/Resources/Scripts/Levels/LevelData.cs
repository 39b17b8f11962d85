/*
 * Holds a level's inspector-set configuration and its per-run state, and relays gameplay events to
 * subscribers. Callers raise events through ActivateElement and the Fire methods, which invoke the
 * matching C# event only when it has subscribers; FireOnDeathEvent also counts deaths by entity
 * type for GetDeathsOfType. Score is kept in a counter changed through SetScoreCounter and mapped
 * to stars and money through threshold and money tables. Spawned enemy ids and meshes are recorded
 * so later code can ask whether a type or mesh has appeared in this level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelData : MonoBehaviour
{
    public enum ElementActivateMode
    {
        Activate,
        Deactivate,
        Set
    }

    public delegate void OnElementLoadFunc(int id, Elements element, ElementLoadMode mode, Elements opposing);
    public delegate void OnElementActivateFunc(Elements elements, ElementActivateMode mode);
    public delegate void OnDeathEventFunc(int id, IEntity entity, IEntity attacker, HitData hitData);
    public delegate void OnDamageEventFunc(int id, IEntity entity, IEntity attacker, HitData hitData);
    public delegate void OnKilledEntityEventFunc(int id, IEntity deadEntity, IEntity killer, KillableBase.DeathInfo deathInfo);
    public delegate void OnMagicEventFunc(int id, IEntity entity, IMagicInfo magic, List<Element> elements);
    public delegate void OnStopMagicEventFunc(int id, IEntity entity, IMagicInfo magic, bool cancelled);
    public delegate void OnRawEventFunc(int id, params object[] args);
    public delegate void OnLevelEndFunc();

    public enum ScoreSetMode
    {
        Set,
        Increase
    }

    /// <summary>
    /// Shared id value -1 that callers may pass as the id argument of the event methods; nothing in
    /// this class reads it.
    /// </summary>
    public const int DefaultEventId = -1;

    /// <summary>
    /// Inspector entry pairing an equipment slot type with the item that replaces it in this level;
    /// the type defaults to Color.
    /// </summary>
    [Serializable]
    public class ItemOverride
    {
        [SerializeField]
        private ItemIdEquip _replacement;
        [SerializeField]
        private EquipableItem.ItemType _type = EquipableItem.ItemType.Color;

        public EquipableItem.ItemType Type
        {
            get { return _type; }
        }

        public ItemIdEquip Replacement
        {
            get { return _replacement; }
        }

    }

    public event OnElementActivateFunc OnElementActivate;
    public event OnElementLoadFunc OnElementLoad;
    public event OnDeathEventFunc OnDeath;
    public event OnDamageEventFunc OnDamage;
    public event OnKilledEntityEventFunc OnKilledEntity;
    public event OnMagicEventFunc OnMagic;
    public event OnStopMagicEventFunc OnStopMagic;
    public event OnRawEventFunc OnRaw;
    public event OnLevelEndFunc OnLevelEnd;

    
    [SerializeField]
    private float _levelLength = 1f;
    [SerializeField]
    private Transform _backgroundParallaxRoot;
    [SerializeField]
    private LevelGround _levelGround;
    [SerializeField]
    private Transform _foregroundParallaxRoot;
    [SerializeField]
    private bool _useMapCamera = false;
    [SerializeField]
    private Material _cameraOverlayMaterial;
    [SerializeField]
    [HideInInspector]
    private bool _savedAsOptimized = false;
    /// <summary>
    /// Combined with bitwise OR by GetDisabledElements, so the order and any repeats of entries do
    /// not change the result.
    /// </summary>
    [SerializeField]
    private Elements[] _disableElements;
    /// <summary>
    /// Searched in order, so when a type appears twice only its first entry is ever used.
    /// </summary>
    [SerializeField]
    private ItemOverride[] _equipOverrides;
    /// <summary>
    /// Replaced by a new array whenever equips are added or removed, so an array returned earlier
    /// by GetAdditionalEquips does not change afterwards.
    /// </summary>
    [SerializeField]
    private EquipableItem[] _additionalEquips;
    [SerializeField]
    private bool _disableBack;
    [SerializeField]
    private bool _hideHud;
    [SerializeField]
    private bool _completeLevelOnDeath = false;
    /// <summary>
    /// Exposed through MaxDeadObjects and MaxGibSplats; this class only stores these limits and
    /// does not enforce them.
    /// </summary>
    [SerializeField]
    private int _maxDeadObjects = 15;
    [SerializeField]
    private int _maxGibSplats = 40;
    [SerializeField]
    private bool _useScoreCounter;
    /// <summary>
    /// Score thresholds read in order by StarsForCurrentScore, which stops at the first threshold
    /// above the score.
    /// </summary>
    [SerializeField]
    private int[] _scoreCountForStars = new int[] { 3, 5, 10 };
    /// <summary>
    /// Money for each score value, indexed by the score clamped to the table's range; an empty
    /// table means no score-based money.
    /// </summary>
    [SerializeField]
    private int[] _moneyForCounter = new int[0];
    [SerializeField]
    private bool _sendStatsOnClear;

    /// <summary>
    /// Deaths per entity type, incremented by FireOnDeathEvent and keyed with the shared
    /// EntityTypeComparer.
    /// </summary>
    private Dictionary<EntityType, int> killedEntities = new Dictionary<EntityType, int>(EntityTypeComparer.Global);
    /// <summary>
    /// Current score; starts at zero and is changed only through SetScoreCounter.
    /// </summary>
    private int scoreCounter;
    /// <summary>
    /// Every enemy id and skinned mesh passed through RegisterSpawnedEnemy during this component's
    /// life.
    /// </summary>
    private HashSet<ItemIdEnemy> spawnedEnemyTypes = new HashSet<ItemIdEnemy>();
    private HashSet<Mesh> spawnedEnemyMeshes = new HashSet<Mesh>();

    public float LevelLength
    {
        get 
        {
            return _levelLength;
        }
    }

    public Transform BackgroundParallaxRoot
    {
        get 
        {
            return _backgroundParallaxRoot; 
        }
    }

    public LevelGround LevelGround
    {
        get 
        {
            return _levelGround; 
        }
    }

    public Transform ForegroundParallaxRoot
    {
        get 
        {
            return _foregroundParallaxRoot; 
        }
    }

    public bool SavedAsOptimized
    {
        get 
        {
            return _savedAsOptimized; 
        }
    }

    public bool UseMapCamera
    {
        get 
        {
            return _useMapCamera; 
        }
    }

    public Material CameraOverlayMaterial
    {
        get 
        {
            return _cameraOverlayMaterial; 
        }
    }

    /// <summary>
    /// Starts from Elements.None and ORs in each listed element, so an empty list yields None.
    /// </summary>
    public Elements GetDisabledElements()
    {
        Elements elements = Elements.None;
        
        foreach (Elements e in _disableElements)
        {
            elements |= e;
        }

        return elements;
    }

    /// <summary>
    /// Returns the replacement of the first override whose type matches, or null when no entry
    /// matches or the array is unset.
    /// </summary>
    public ItemIdEquip GetEquipOverride(EquipableItem.ItemType type)
    {
        if (_equipOverrides != null)
        {
            foreach (ItemOverride item in _equipOverrides)
            {
                if (item.Type == type)
                {
                    return item.Replacement;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same matching as GetEquipOverride but is true whenever an entry matches, even if
    /// that entry's replacement is null.
    /// </summary>
    public bool HasEquipOverride(EquipableItem.ItemType type)
    {
        if (_equipOverrides != null)
        {
            foreach (ItemOverride item in _equipOverrides)
            {
                if (item.Type == type)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public EquipableItem[] GetAdditionalEquips()
    {
        return _additionalEquips;
    }

    /// <summary>
    /// Copies the current equips to a list and removes one occurrence of each given item; items not
    /// present are ignored, and null or empty input leaves the array untouched.
    /// </summary>
    public void RemoveAdditionalEquips(EquipableItem[] items)
    {
        if (items == null ||
            items.Length == 0)
        {
            return;
        }

        List<EquipableItem> l = new List<EquipableItem>();

        foreach (EquipableItem e in _additionalEquips)
        {
            l.Add(e);
        }

        foreach (EquipableItem e in items)
        {
            l.Remove(e);
        }

        _additionalEquips = l.ToArray();
    }

    /// <summary>
    /// Appends only the given items not already in the list, so repeats within the input or of
    /// existing entries are added once.
    /// </summary>
    public void AddAdditionalEquips(EquipableItem[] items)
    {
        if (items == null ||
            items.Length == 0)
        {
            return;
        }

        List<EquipableItem> l = new List<EquipableItem>();

        foreach (EquipableItem e in _additionalEquips)
        {
            l.Add(e);
        }

        foreach (EquipableItem e in items)
        {
            if (!l.Contains(e))
            {
                l.Add(e);
            }
        }

        _additionalEquips = l.ToArray();
    }

    public bool DisableBack
    {
        get
        {
            return _disableBack;
        }
    }

    public bool HideHud
    {
        get
        {
            return _hideHud;
        }
    }

    public bool CompleteLevelOnDeath
    {
        get
        {
            return _completeLevelOnDeath;
        }
    }

    public int GetDeathsOfType(EntityType type)
    {
        int n = 0;
        // TryGetValue leaves n at 0 for a type that has never died, so unseen types report zero
        // deaths.
        killedEntities.TryGetValue(type, out n);
        return n;
    }

    /// <summary>
    /// Like the Fire methods below, only forwards its arguments to the matching event and does
    /// nothing when that event has no subscribers.
    /// </summary>
    public void ActivateElement(Elements elements, ElementActivateMode mode)
    {
        if (OnElementActivate != null)
        {
            OnElementActivate(elements, mode);
        }
    }

    public void FireOnLoadElementEvent(int id, Elements element, ElementLoadMode mode, Elements opposing)
    {
        if (OnElementLoad != null)
        {
            OnElementLoad(id, element, mode, opposing);
        }
    }

    public void FireOnDeathEvent(int id, IEntity entity, IEntity attacker, HitData hitData)
    {
        if (OnDeath != null)
        {
            OnDeath(id, entity, attacker, hitData);
        }

        // Counting happens after the subscribers run, so a handler calling GetDeathsOfType still
        // sees the count without this death; the second Player death stores 2.
        int n;
        if (!killedEntities.TryGetValue(entity.Type, out n))
        {
            n = 0;
        }
        killedEntities[entity.Type] = n + 1;
    }

    public void FireOnDamageEvent(int id, IEntity entity, IEntity attacker, HitData hitData)
    {
        if (OnDamage != null)
        {
            OnDamage(id, entity, attacker, hitData);
        }
    }

    public void FireOnKilledEntityEvent(int id, IEntity entity, IEntity attacker, KillableBase.DeathInfo deathInfo)
    {
        if (OnKilledEntity != null)
        {
            OnKilledEntity(id, entity, attacker, deathInfo);
        }
    }

    public void FireOnMagicEvent(int id, IEntity entity, IMagicInfo magic, List<Element> elements)
    {
        if (OnMagic != null)
        {
            OnMagic(id, entity, magic, elements);
        }
    }

    public void FireOnStopMagicEvent(int id, IEntity entity, IMagicInfo magic, bool cancelled)
    {
        if (OnStopMagic != null)
        {
            OnStopMagic(id, entity, magic, cancelled);
        }
    }

    public void FireRawEvent(int id, params object[] args)
    {
        if (OnRaw != null)
        {
            OnRaw(id, args);
        }
    }

    public void FireEndEvent()
    {
        if (OnLevelEnd != null)
        {
            OnLevelEnd();
        }
    }

    public int MaxDeadObjects
    {
        get
        {
            return _maxDeadObjects;
        }
    }

    public int MaxGibSplats
    {
        get
        {
            return _maxGibSplats;
        }
    }

    /// <summary>
    /// Increase adds the value, which may be negative; Set overwrites the counter.
    /// </summary>
    public void SetScoreCounter(int value, LevelData.ScoreSetMode mode)
    {
        if (mode == LevelData.ScoreSetMode.Increase)
        {
            scoreCounter += value;
        }
        else
        {
            scoreCounter = value;
        }
    }

    public bool UseScoreCounter
    {
        get 
        {
            return _useScoreCounter;
        }
    }

    /// <summary>
    /// Counts the leading thresholds the score meets. With thresholds {3, 5, 10} and score 6,
    /// indexes 0 and 1 pass, index 2 breaks the loop, and the result is 2; a score below 3 gives 0,
    /// as does a null table.
    /// </summary>
    public int StarsForCurrentScore
    {
        get
        {
            if (_scoreCountForStars != null)
            {
                int stars = 0;
                for(int i = 0; i < _scoreCountForStars.Length; i++)
                {
                    if (_scoreCountForStars[i] > scoreCounter)
                    {
                        break;
                    }

                    stars = i + 1;
                }
                return stars;
            }
            return 0;
        }
    }

    /// <summary>
    /// With three entries, score 7 reads index 2 and a negative score reads index 0. The -1
    /// returned for a null or empty table is what GetRewardMoney checks to fall back to scene
    /// money.
    /// </summary>
    public int MoneyForCurrentScore
    {
        get
        {
            if (_moneyForCounter != null && _moneyForCounter.Length > 0)
            {
                int money = _moneyForCounter[Mathf.Clamp(scoreCounter, 0, _moneyForCounter.Length - 1)];
                return money;
            }
            return -1;
        }
    }

    public int CurrentScoreCount
    {
        get
        {
            return scoreCounter;
        }
    }
    /// <summary>
    /// Records the enemy's id and, when its graphics hold a SkinnedMeshRenderer, that renderer's
    /// shared mesh; enemies without one add only their id. The sets keep each entry once.
    /// </summary>
    public void RegisterSpawnedEnemy(EnemyBase enemy)
    {
        if (!spawnedEnemyTypes.Contains(enemy.EnemyId))
        {
            spawnedEnemyTypes.Add(enemy.EnemyId);
        }

        SkinnedMeshRenderer r = enemy.Graphics.GetComponentInChildren<SkinnedMeshRenderer>();
        if (r != null)
        {
            Mesh m = r.sharedMesh;
            if (!spawnedEnemyMeshes.Contains(m))
            {
                spawnedEnemyMeshes.Add(m);
            }
        }
    }

    public bool HasSpawnedEnemy(ItemIdEnemy enemy)
    {
        return spawnedEnemyTypes.Contains(enemy);
    }

    public bool HasSpawnedEnemyMesh(Mesh mesh)
    {
        return spawnedEnemyMeshes.Contains(mesh);
    }

    public bool SendStatsOnClear
    {
        get
        {
            return _sendStatsOnClear;
        }
    }

    /// <summary>
    /// Logs a warning at start only when this data was not saved as optimized and the current scene
    /// is a level scene.
    /// </summary>
    void Start()
    {
        if (!_savedAsOptimized)
        {
            if (Services.CurrentScene.IsLevelScene)
            {
                Debug.LogWarning("Scene " + Application.loadedLevelName + " is not optimised.");
            }
        }
    }
}
