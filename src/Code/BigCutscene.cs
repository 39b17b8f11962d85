using UnityEngine;

/// <summary>
/// A cutscene that is a scene of its own (a SceneId that is not a level scene). It starts
/// once every player has loaded the scene and, when all have seen it, the server (or the
/// single player) loads the scene that follows, or the world map.
/// </summary>
public class BigCutscene : Cutscene
{
    public static new string SyncPointId = "bigCutscene";

    protected override string SyncId
    {
        get { return BigCutscene.SyncPointId; }
    }

    private void Start()
    {
        Services.NotifyWhenSceneHaveLoaded(SceneReady);
    }

    private void SceneReady(SceneId scene)
    {
        if (this != null)
        {
            Play();
        }
    }

    protected override void OnFinished()
    {
        if (!Services.NetworkManager.IsServerOrSingle)
        {
            return;
        }

        SceneId scene = Services.CurrentScene;
        if (scene != null && scene.NextScene != null)
        {
            Services.LoadScene(scene.NextScene, true);
        }
        else
        {
            Services.LoadWorldMapScene();
        }
    }
}
