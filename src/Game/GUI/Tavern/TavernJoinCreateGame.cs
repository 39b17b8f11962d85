/*
 * Drives the screen shown while a multiplayer game is joined or created. IntroStarted looks at the
 * screen that opened it and starts one coroutine: quick play, rejoin a previous host, join a
 * buddy, or create a game. Each coroutine waits until the network client or host is free, then
 * starts the operation. It polls the status every frame, updating a localized label and a spinner.
 * When the operation ends, it reads Result and Error and moves the tavern to the lobby, the
 * waiting screen, the login screen or back. The handle in `coroutine` lets Back and OutroStarted
 * stop the polling.
 */
using System.Collections;

using Coroutines;

using MagickaServer.Client;
using MagickaServer.Client.Interfaces;

using MagickaServerUtil.Data;

using UnityEngine;

public class TavernJoinCreateGame : TavernScreen
{
    [SerializeField]
    private UILabel _statusLabel;

    [SerializeField]
    private GuiRotationIndicator _loadingIndicator;

    [SerializeField]
    private string _linkSupportString;

    /// <summary>
    /// Handle of the one connection coroutine. It is overwritten by each IntroStarted and stopped
    /// by Back and OutroStarted.
    /// </summary>
    private ICoroutineID coroutine;

    public override TavernState StateType
    {
        get { return TavernState.JoinCreate; }
    }

    public TavernScreen PreviousState
    {
        get;
        private set;
    }

    /// <summary>
    /// Aborts both host and client, whichever was in use, then stops the coroutine and returns to
    /// the opening screen. It is also passed as the cancel callback to QuickPlay, StartPrivateGame
    /// and StartPublicGame. It needs PreviousState, so IntroStarted must already have run.
    /// </summary>
    public override void Back()
    {
        Debug.Log("TavernJoinCreateGame.Back ");
        Services.NetworkHost.Abort();
        Services.NetworkClient.Abort();
        Services.CoroutineManager.StopCoroutine(coroutine);
        this.Tavern.ChangeTo(PreviousState.StateType);
    }

    protected override void IntroStarted(TavernScreen previousState)
    {
        Show();
        // Set before any coroutine starts, because the coroutines' failure paths and Back read
        // PreviousState.
        PreviousState = previousState;
        // Any previous screen other than Multiplayer is cast to TavernPlayWithFriends. A screen of
        // another type would make that cast throw.
        if (previousState.StateType == TavernState.Multiplayer)
        {
            TavernMultiplayer state = (TavernMultiplayer)previousState;
            switch (state.Type)
            {
                // An unrecognised multiplayer type falls through to quick play.
                default:
                case TavernMultiplayer.MultiplayerType.QuickPlay:
                    {
                        coroutine = Services.CoroutineManager.StartCoroutine(QuickPlay());
                    } break;
                case TavernMultiplayer.MultiplayerType.CreateServer:
                    {
                        // Both create paths pass true, so only private games are started from this
                        // screen.
                        coroutine = Services.CoroutineManager.StartCoroutine(CreateGame(true));
                    } break;
                case TavernMultiplayer.MultiplayerType.Previously:
                    {
                        coroutine = Services.CoroutineManager.StartCoroutine(Previous(state.LastJoinedGame));
                    } break;
            }
        }
        else
        {
            TavernPlayWithFriends state = (TavernPlayWithFriends)previousState;
            if (state.CreateNewGame)
            {
                coroutine = Services.CoroutineManager.StartCoroutine(CreateGame(true));
            }
            else
            {
                coroutine = Services.CoroutineManager.StartCoroutine(JoinBuddy(state.BuddyToJoin));
            }
        }
    }

    protected override void OutroStarted(TavernScreen nextState)
    {
        Services.CoroutineManager.StopCoroutine(coroutine);
    }

    private IEnumerator QuickPlay()
    {
        // The three wrappers differ only in which argument is non-null. ClientOperations picks its
        // start call from that argument: host first, then buddy, else rejoin.
        return ClientOperations(Services.NetworkHost, null, null);
    }

    private IEnumerator JoinBuddy(IBuddy buddy)
    {
        return ClientOperations(null, buddy, null);
    }

    private IEnumerator Previous(IMagickaHostData previousHost)
    {
        return ClientOperations(null, null, previousHost);
    }

    private IEnumerator ClientOperations(IHost host, IBuddy buddy, IMagickaHostData previousHost)
    {
        var client = Services.NetworkClient;
        _statusLabel.text = "...";
        // Waits for any earlier client operation to finish before starting a new one.
        while (client.Status != ClientStatus.Idle && client.Status != ClientStatus.NotStarted)
        {
            RotateIndicator();
            yield return null;
        }

        //Start new
        ClientStatus lastStatus = client.Status;
        if (host != null)
        {
            client.QuickPlay(Services.GameSettings.GameRegion, Services.GameVersion, RoomState.MP, host, Services.PlayerAccount, Services.LocalProfile.LastUsedNick, Back);
        }
        else if (buddy != null)
        {
            client.JoinBuddy(buddy);
        }
        else
        {
            // Reached whenever host and buddy are both null, even if previousHost is also null.
            client.ReJoin(previousHost);
        }

        while (client.Status != ClientStatus.Idle)
        {
            if (client.Status != lastStatus)
            {
                lastStatus = client.Status;
                // The text key is built from the enum name. A status named Connecting, for
                // example, fetches "Network_ClientStatus_Connecting".
                _statusLabel.text = Services.TextFetcher.Fetch("Network_ClientStatus_" + lastStatus);
            }
            RotateIndicator();
            yield return null;
        }

        bool isSuccess = false;
        if (client.Result == Result.Success)
        {
            isSuccess = true;
        }
        else if (client.Result == Result.Abort)
        {
            // On Abort, only a server abort or timeout shows a message. isSuccess stays false and
            // no screen change is made here, so the tavern stays on this screen.
            if (client.Error == MagickaServerUtil.Error.SerwerAbort || client.Error == MagickaServerUtil.Error.SerwerTimeout)
            {
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Network_Error_MasterServerAborted"));
                // Only QuickPlay passes a host. Buddy joins and rejoins therefore always take the
                // log branch.
                if (host != null && host.MasterServerFailCallback != null)
                {
                    host.MasterServerFailCallback();
                }
                else 
                {
                    Debug.Log("No MasterServerFailCallback");
                }
            }
        }
        else
        {
            Services.MessageHandler.ShowMessage(client.GetErrorMessage(), Services.TextFetcher.Fetch(_linkSupportString), Services.NetworkManager.NetworkSupportUrl);
            // A failure whose error is SerwerAbort still counts as success after the message is
            // shown, so the flow goes on to the lobby switch below.
            if (client.Error == MagickaServerUtil.Error.SerwerAbort)
            {
                //Trying again, will clean server up this time
                isSuccess = true;
            }
            else if (client.Error == MagickaServerUtil.Error.BadAccountLogin || client.Error == MagickaServerUtil.Error.NotLogged)
            {
                Services.PlayerAccount.Logout();
                // Login errors clear the account before sending the player to the login screen.
                this.Tavern.ChangeTo(TavernState.Login);
            }
            else
            {
                this.Tavern.ChangeTo(PreviousState.StateType);
            }
        }

        if (isSuccess)
        {
            if (Services.NetworkManager.IsClient)
            {
                // When this side is a client, its target joining state chooses the next step: the
                // world map, the waiting screen, or the lobby as the default.
                switch(Services.NetworkManager.ClientUser.TargetJoiningState)
                {
                    case NetworkStateClient.JoiningState.WorldMap:
                        Services.NetworkManager.SwitchToWorldMapFromReJoin();
                        break;
                    case NetworkStateClient.JoiningState.Waiting:
                        this.Tavern.ChangeTo(TavernState.MultiplayerWaiting);
                        break;
                    default:
                        this.Tavern.ChangeTo(TavernState.Lobby);
                        break;
                }
            }
            else
            {
                this.Tavern.ChangeTo(TavernState.Lobby);
            }
        }
    }

    private IEnumerator CreateGame(bool friendsOnly)
    {
        var host = Services.NetworkHost;
        // Because && binds tighter than ||, the loop waits while startup is neither Idle nor
        // NotStarted, or while running is neither Aborting nor Idle.
        while (host.StartupStatus != HostStartupStatus.Idle && host.StartupStatus != HostStartupStatus.NotStarted || host.RunningStatus != HostRunningStatus.Aborting && host.RunningStatus != HostRunningStatus.Idle)
        {
            RotateIndicator();
            yield return null;
        }

        //Start new
        HostStartupStatus lastStatus = host.StartupStatus;
        
        if (friendsOnly)
        {
            host.StartPrivateGame(Services.PlayerAccount, Services.GameSettings.GameRegion, Back);
        }
        else
        {
            host.StartPublicGame(Services.PlayerAccount, Services.GameSettings.GameRegion, Back);
        }

        // Polls the startup status only. The text key is "Network_HostStatus_" plus the status
        // name.
        while (host.StartupStatus != HostStartupStatus.Idle)
        {
            if (host.StartupStatus != lastStatus)
            {
                lastStatus = host.StartupStatus;
                _statusLabel.text = Services.TextFetcher.Fetch("Network_HostStatus_" + lastStatus);
            }
            RotateIndicator();
            yield return null;
        }

        bool isSuccess = false;
        if (host.Result == Result.Success)
        {
            isSuccess = true;
        }
        else if (host.Result == Result.Abort)
        {
            // Unlike ClientOperations, abort and timeout show different messages here. Both still
            // call the master server fail callback when one is set.
            if (host.Error == MagickaServerUtil.Error.SerwerAbort)
            {
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Network_Error_MasterServerAborted"));
                if (host.MasterServerFailCallback != null)
                {
                    host.MasterServerFailCallback();
                }
                else
                {
                    Debug.Log("No MasterServerFailCallback");
                }
            }
            else if (host.Error == MagickaServerUtil.Error.SerwerTimeout)
            {
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Network_Error_MasterServerTimeout"));
                if (host.MasterServerFailCallback != null)
                {
                    host.MasterServerFailCallback();
                }
                else
                {
                    Debug.Log("No MasterServerFailCallback");
                }
            }
        }
        else
        {
            Services.MessageHandler.ShowMessage(host.GetErrorMessage(), Services.TextFetcher.Fetch(_linkSupportString), Services.NetworkManager.NetworkSupportUrl);
            // Same rule as the client path: SerwerAbort is shown, then treated as success so the
            // lobby opens.
            if (host.Error == MagickaServerUtil.Error.SerwerAbort)
            {
                //Trying again, will clean server up this time
                isSuccess = true;
            }
            else if (host.Error == MagickaServerUtil.Error.BadAccountLogin || host.Error == MagickaServerUtil.Error.NotLogged)
            {
                Services.PlayerAccount.Logout();
                this.Tavern.ChangeTo(TavernState.Login);
            }
            else
            {
                this.Tavern.ChangeTo(PreviousState.StateType);
            }
        }

        if (isSuccess)
        {
            this.Tavern.ChangeTo(TavernState.Lobby);
        }
    }

    private void RotateIndicator()
    {
        _loadingIndicator.RotateIndicator();
    }
}
