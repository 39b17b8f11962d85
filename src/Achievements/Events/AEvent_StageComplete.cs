using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Stage complete")]
public class AEvent_StageComplete : AchievementEventSimple
{
    [SerializeField]
    private SceneId[] _scenes;
    [SerializeField]
    private PlayerMode _playerMode;
    [SerializeField]
    private bool _randomize;
    public enum PlayerMode
    {
        Any,
        Single,
        Multi
    }

    private LevelData levelData;
    private SceneId randomScene;

    private bool MatchScenes(SceneId scene)
    {
        if (_playerMode == PlayerMode.Any ||
            (_playerMode == PlayerMode.Single && !Services.NetworkManager.NetworkInUse) ||
            (_playerMode == PlayerMode.Multi && Services.NetworkManager.NetworkInUse))
        {

            if (scene.IsLevelScene)
            {
                if (randomScene != null)
                {
                    return scene == randomScene;
                }
                if (_scenes == null || _scenes.Length == 0)
                {
                    return true;
                }
                foreach (var sc in _scenes)
                {
                    if (sc == scene)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void LevelEnded()
    {
        SendUnlocked();
    }

    private void SceneLoaded(SceneId scene)
    {
        Reset();
        if (MatchScenes(scene))
        {
            if (levelData == null)
            {
                levelData = Services.LevelManager.LevelData;
                levelData.OnLevelEnd += LevelEnded;
                gameObject.active = true;
            }
        }
        else
        {
            gameObject.active = false;
        }
    }

    protected override void OnDestroy()
    {
        Services.SceneLoaded -= SceneLoaded;
        base.OnDestroy();
    }

    protected override bool DoEnable()
    {
        if (_randomize && _scenes != null && _scenes.Length > 0)
        {
            randomScene = _scenes[Random.Range(0, _scenes.Length)];
        }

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
            levelData.OnLevelEnd -= LevelEnded;
            levelData = null;
        }

        if (IsUnlocked || fromParent)
        {
            Services.SceneLoaded -= SceneLoaded;
        }
    }
}
