using UnityEngine;

public class BackButtonGui : MonoBehaviour
{
    [SerializeField]
    private PauseGui _pausePrefab;
    [SerializeField]
    private PauseGui _singlePausePrefab;
    [SerializeField]
    private SoundClip _clickSnd;

    private PauseGui pauseMenu;

    private bool willPause = false;
    private bool noPause = false;
    private bool ownDisconnect = false;

    private void Awake()
    {
        willPause = Services.CurrentScene != null;
        if (willPause)
        {
            Cutscene.OnCutsceneStart += CutsceneStarted;
            Cutscene.OnCutsceneEnd += CutsceneEnded;
            if (_singlePausePrefab && !Services.NetworkManager.NetworkInUse)
            {
                pauseMenu = Services.GuiRoot.AttachPrefab<PauseGui>(_singlePausePrefab, GUIRoot.Anchor.Center);
            }
            else
            {
                pauseMenu = Services.GuiRoot.AttachPrefab<PauseGui>(_pausePrefab, GUIRoot.Anchor.Center);
            }
            pauseMenu.OnClickedQuit += DoBack;
            NGUITools.SetActive(pauseMenu.gameObject, false);
        }
        Services.SetBackAction(BackDoShow);

        if (Services.CurrentScene != null && Services.CurrentScene.IsLevelScene && Services.NetworkManager.IsClient) // pop up when disconnected
        {
            Services.NetworkManager.DisconnectedFromServer += DisconnectedFromServer;
        }
    }

    private void CutsceneStarted()
    {
        noPause = true;
        NGUITools.SetActive(this.gameObject, false);
    }

    private void CutsceneEnded()
    {
        noPause = false;
        NGUITools.SetActive(this.gameObject, true);
    }

    private void BackDoShow()
    {
        if (noPause)
        {
            DoBack();
        }
        DoShow();
    }

    private bool DoShow()
    {
        if (willPause && pauseMenu != null)
        {
            if (noPause)
            {
                // do NOT show the pause screen when noPause is true
                // this happens during cutscenes and such where you
                // should not be able to pause the game
                return true;
            }
            if (_clickSnd != null)
            {
                Services.SoundManager.CreateSound(_clickSnd);
            }
            pauseMenu.Activate();
            return true;
        }
        return false;
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause && // app loses focus
            willPause && pauseMenu != null && // this is a level
            !noPause && // gameplay is not currently cutscene'd
            Services.CurrentScene != Services.StaticDatabase.WorldMapScene) // we are not in the world map
        {
            // show pause screen
            pauseMenu.FastActivate();
        }
    }

    private void OnClick()
    {
        // if the pause menu is active take it as a back button
        // otherwise show the pause menu
        if (DoShow())
        {
            return;
        }

        // show clicking animation and play the sound
        if (_clickSnd != null)
        {
            Services.SoundManager.CreateSound(_clickSnd);
        }

        Services.Back();
    }

    private void DoBack()
    {
        if (Services.CurrentScene != null && Services.CurrentScene.IsLevelScene && // game scene
            Services.WizardInput.PreventReload) // block reloading the level
        {
            // only the host can actually reload the level
            if (Services.NetworkManager.IsServerOrSingle) 
            {
                Services.LevelManager.SendLevelEnd();
            }
            return;
        }

        if (Services.NetworkManager.IsClient) // disconnect all clients
        {
            ownDisconnect = true;
            Services.NetworkManager.StopClient(MagickaServerUtil.Error.ClientDisconnected);
            Services.LoadMainMenuScene();
        }
        else if (Services.CurrentScene != null && Services.CurrentScene.IsLevelScene)
        { // unloading a level in server or singleplayer
            Services.LoadWorldMapScene();
        }
        else
        { // back to main menu from somewhere
            if (Services.NetworkManager.IsServer)
            {
                Services.NetworkHost.StopGame();
            }
            Services.LoadMainMenuScene();
        }
    }

    private void DisconnectedFromServer(NetworkDisconnection con)
    {
        if (!ownDisconnect)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("worldmap_disconnect"), null);
        }
        Services.LoadMainMenuScene();
    }

    private void OnDestroy()
    {
        Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
        Services.RemoveBackActionIfEqual(DoBack);
        if (pauseMenu != null)
        {
            pauseMenu.OnClickedQuit -= DoBack;
            Destroy(pauseMenu.gameObject);
        }
        if (willPause)
        {
            Cutscene.OnCutsceneStart -= CutsceneStarted;
            Cutscene.OnCutsceneEnd -= CutsceneEnded;
        }
    }

    public bool PauseActive
    {
        get
        {
            if (pauseMenu == null) return false;
            return pauseMenu.Active;
        }
    }
}
