/*
 * Runs the end-of-level screen. Awake attaches the EndScreenGUI and hides it whenever the scene
 * changes, and SetReward fills in the reward if there is one and shows it. FixedUpdate polls until
 * the GUI reports done, then removes it, records the profile's start level, sends the profile
 * update, loads the next scene or the world map, and destroys itself.
 */
using UnityEngine;

public class EndScreen : MonoBehaviour
{
    [SerializeField]
    private EndScreenGUI _endScreenGUIPrefab;

    private Coroutines.ICoroutineID endLevelCoroutine;
    private EndScreenGUI screenGui;

    #region INITIALIZATION

    private void Awake()
    {
        Services.ChangingScene += Hide;

        screenGui = Services.GuiRoot.AttachPrefab<EndScreenGUI>(_endScreenGUIPrefab, GUIRoot.Anchor.Center);
    }

    private void OnDestroy()
    {
        Services.ChangingScene -= Hide;
    }

    private void Hide(SceneId currentScene, SceneId newScene)
    {
        screenGui.Hide();
    }

    public void SetReward(LevelRewads.Reward reward, int realMoney, bool[] stars = null)
    {
        // With a null reward the screen still shows, just without reward data.
        if (reward != null)
        {
            screenGui.SetReward(reward, realMoney, stars);
        }

        screenGui.Show();
    }

    private void FixedUpdate()
    {
        // The start level becomes the next level only when it belongs to a different episode.
        // Otherwise it stays the current scene.
        if (screenGui.IsDone)
        {
            Services.GuiRoot.Detach(screenGui);
            Destroy(screenGui.gameObject);

            // Many levels, only one main quest
            if (Services.CurrentScene.NextLevel != null && Services.CurrentScene.NextLevel.EpisodeName != Services.CurrentScene.EpisodeName)
            {
                ((IServerProfile)Services.LocalProfile).StartLevel = Services.CurrentScene.NextLevel;
            }
            else
            {
                ((IServerProfile)Services.LocalProfile).StartLevel = Services.CurrentScene;
            }
            Services.ServerProfile.SendUpdate();

            if (Services.CurrentScene.NextScene != null)
            {
                Services.LoadScene(Services.CurrentScene.NextScene, true);
            }
            else
            {
                Services.LoadWorldMapScene();
            }
            // Destroying this object stops FixedUpdate from repeating the load once the GUI is
            // gone.
            Destroy(gameObject);
        }
    }
    #endregion

    #region PUBLIC INTERFACE
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
