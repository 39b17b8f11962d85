using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Killed entity")]
public class AEvent_KilledEntity : AchievementEventSimple
{
    [SerializeField]
    private EntityMatcher _targetMatch;
    [SerializeField]
    private EntityMatcher _killerMatch;
    [SerializeField]
    private DeathMatcher _death;
    [SerializeField]
    private bool _resetOnReload;
    [SerializeField]
    private int _specificEventId;
    [SerializeField]
    private bool _useEventId;

    public enum GibMode
    {
        DontCare,
        Gib,
        NoGib
    }

    private LevelData levelData;
    private SceneId lastScene;

    private void OnKilledEntity(int id, IEntity deadEntity, IEntity killer, KillableBase.DeathInfo deathInfo)
    {
        if (_useEventId && id != _specificEventId)
        {
            return;
        }

        if (_death.Matches(deathInfo) && _targetMatch.Match(deadEntity) && _killerMatch.Match(killer))
        {
            SendUnlocked();
        }
    }

    private void SceneLoaded(SceneId scene)
    {
        if (_resetOnReload || scene != lastScene)
        {
            Reset();
        }
        gameObject.active = false;
        lastScene = scene;

        if (scene.IsLevelScene && !UnlockSent &&levelData == null)
        {
            levelData = Services.LevelManager.LevelData;
            levelData.OnKilledEntity += OnKilledEntity;
            gameObject.active = true;
        }
    }

    protected override void OnDestroy()
    {
        Services.SceneLoaded -= SceneLoaded;
        base.OnDestroy();
    }

    protected override bool DoEnable()
    {
        Services.SceneLoaded += SceneLoaded;
        if (Services.CurrentScene != null)
        {
            SceneLoaded(Services.CurrentScene);
        }
        return true;
    }

    protected override void DoDisable(bool fromParent)
    {
        if (levelData != null)
        {
            levelData.OnKilledEntity -= OnKilledEntity;
            levelData = null;
        }

        if (IsUnlocked || fromParent)
        {
            Services.SceneLoaded -= SceneLoaded;
        }
    }
}
