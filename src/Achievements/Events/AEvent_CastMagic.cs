using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Cast magic")]
public class AEvent_CastMagic : AchievementEventSimple
{
    [SerializeField]
    private EntityMatcher _caster;
    [SerializeField]
    private MagicMatcher _magic;
    [SerializeField]
    private bool _resetOnReload;
    [SerializeField]
    private int _eventId;
    [SerializeField]
    private bool _useEventId;

    private LevelData levelData;
    private SceneId lastScene;

    private void OnMagic(int id, IEntity entity, IMagicInfo magic, System.Collections.Generic.List<Element> elements)
    {
        if (_useEventId && id != _eventId)
        {
            return;
        }

        if (_magic.Match(magic, elements) && _caster.Match(entity))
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
        gameObject.active = !UnlockSent;
        lastScene = scene;

        if (scene.IsLevelScene && levelData == null)
        {
            levelData = Services.LevelManager.LevelData;
            levelData.OnMagic += OnMagic;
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
            levelData.OnMagic -= OnMagic;
            levelData = null;
        }

        if (IsUnlocked || fromParent)
        {
            Services.SceneLoaded -= SceneLoaded;
        }
    }
}
