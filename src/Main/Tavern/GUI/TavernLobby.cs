/*
 * Runs the tavern lobby screen, where a hosting server and its joined clients gather before a
 * networked game starts on the world map. IntroStarted subscribes to network user events and
 * registers the "lobbyGamePrepare", "lobbyNewClient" and "lobbyClientReady" messages, and
 * OutroStarted or OnDestroy remove them again. The host's play button broadcasts a countdown. Each
 * client runs its own countdown and reports ready when it ends. The server counts down
 * waitClientNum as clients report ready or drop out, and starts the game when it reaches zero or
 * its own countdown finishes. isWaiting stops a second countdown from starting.
 */
using System;
using System.Collections.Generic;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

public class TavernLobby : TavernScreen
{
    [SerializeField]
    private SceneId _worldMapId;

    [SerializeField]
    private Vector2[] _playerPreviewPositions;

    [SerializeField]
    private Transform _playButton;

    [SerializeField]
    private TavernLobbyChat _chat;

    [SerializeField]
    private WaitForPlayersGui _waitForPlayersPrefab;

    [SerializeField]
    private WaitForPlayersClientGui _waitForPlayersClientPrefab;

    [SerializeField]
    private GUIRoot.Anchor _waitForPlayersAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private GUIRoot.Anchor _waitForPlayersClientAnchor = GUIRoot.Anchor.Top;

    [SerializeField]
    private TavernLobbyData _lobbyData;

    private TavernJoinCreateGame joinCreate;
    /// <summary>
    /// Senders of "lobbyClientReady" during the current countdown, so that a client that has
    /// already reported ready is not counted again if it later disconnects.
    /// </summary>
    private List<NetworkPlayer> readyPlayers = new List<NetworkPlayer>();
    private WaitForPlayersGui waitForPlayersObj;
    private WaitForPlayersClientGui waitForPlayersClientObj;

    /// <summary>
    /// Clients the server still waits on, for example 3 connected users gives 3, and two ready
    /// messages plus one unready disconnect bring it to 0, which starts the game.
    /// </summary>
    private int waitClientNum;
    private bool isWaiting;

    public override TavernState StateType
    {
        get
        {
            return TavernState.Lobby;
        }
    }

    /// <summary>
    /// Created on first access from the prefab, with CountdownDone hooked to its OnDone, so even a
    /// read of Active here can instantiate it.
    /// </summary>
    private WaitForPlayersGui WaitForPlayers
    {
        get
        {
            if (this.waitForPlayersObj == null)
            {
                this.waitForPlayersObj = Services.GuiRoot.AttachPrefab(this._waitForPlayersPrefab, this._waitForPlayersAnchor);
                this.waitForPlayersObj.OnDone += new WaitForPlayersGui.OnDoneFunc(this.CountdownDone);
            }

            return this.waitForPlayersObj;
        }
    }

    /// <summary>
    /// Created lazily like WaitForPlayers, with ClientDone hooked to its OnDone.
    /// </summary>
    private WaitForPlayersClientGui WaitForPlayersClient
    {
        get
        {
            if (this.waitForPlayersClientObj == null)
            {
                this.waitForPlayersClientObj = Services.GuiRoot.AttachPrefab(this._waitForPlayersClientPrefab, this._waitForPlayersClientAnchor);
                this.waitForPlayersClientObj.OnDone += new WaitForPlayersClientGui.OnDoneFunc(this.ClientDone);
            }

            return this.waitForPlayersClientObj;
        }
    }

    private void Awake()
    {
        // Previews and slot actions are matched to _playerPreviewPositions by index, so that array
        // needs at least as many entries as either list.
        _lobbyData.Setup(Root);

        TavernLobbyPreview[] players = _lobbyData.GetPlayerPreviews();
        for (int i = 0; i < players.Length; i++)
        {
            TavernLobbyPreview pp = players[i];
            pp.transform.localPosition = _playerPreviewPositions[i];
        }

        List<TavernLobbySlotAction> sp = _lobbyData.GetSlotActions();
        for (int i = 0; i < sp.Count; i++)
        {
            TavernLobbySlotAction pp = sp[i];
            pp.transform.localPosition = _playerPreviewPositions[i];
        }

        this._chat.Hide();
        this.Hide();
    }

    /// <summary>
    /// Expects to be entered from TavernJoinCreateGame, whose previous state Back returns to.
    /// </summary>
    protected override void IntroStarted(TavernScreen previousState)
    {
        this.joinCreate = previousState as TavernJoinCreateGame;
        if (this.joinCreate == null)
        {
            Debug.LogError("Entered Lobby without going via the JoinCreate Screen. This should not happen");
        }

        this.Show();
        this._chat.Show();

        _lobbyData.ShowCurrentProfiles();

        Services.NetworkManager.RegisterSimpleEvent("lobbyGamePrepare", this.NetworkStartCountdown);
        Services.NetworkManager.RegisterSimpleEvent("lobbyNewClient", this.NetworkNewClient);
        Services.NetworkManager.RegisterSimpleEvent("lobbyClientReady", this.NetworkClientReady);

        // A client shows its own preview in the slot of its user index, hides the host-only play
        // button and announces itself so the server can bring it into a running countdown.
        if (Services.NetworkManager.IsClient)
        {
            int myIdx = Services.NetworkManager.LocalUserId.Index;
            _lobbyData.GetPlayerPreviews()[myIdx].ShowPreview(Services.NetworkManager.LocalUserId);

            NGUITools.SetActive(_playButton.gameObject, false);

            Services.NetworkManager.DisconnectedFromServer += this.DisconnectedFromServer;
            Services.NetworkManager.SendSimpleEvent("lobbyNewClient", string.Empty);
            _lobbyData.HideSlotActions();
        }
        else if (Services.NetworkManager.IsServer)
        {
            _lobbyData.ActivateSlotActions();
        }

        Services.NetworkManager.UserDisconnected += this.UserDisconnected;
        Services.NetworkManager.UserSlotReserved += this.UserSlotReserved;
        Services.NetworkManager.UserConnected += this.UserConnected;
    }

    /// <summary>
    /// Undoes the subscriptions from IntroStarted and clears isWaiting, so a later visit can start
    /// a fresh countdown.
    /// </summary>
    protected override void OutroStarted(TavernScreen nextState)
    {
        Services.NetworkManager.UserSlotReserved -= this.UserSlotReserved;
        Services.NetworkManager.UserConnected -= this.UserConnected;
        Services.NetworkManager.DisconnectedFromServer -= this.DisconnectedFromServer;
        Services.NetworkManager.UserDisconnected -= this.UserDisconnected;

        Services.NetworkManager.UnregisterSimpleEvent("lobbyGamePrepare", this.NetworkStartCountdown);
        Services.NetworkManager.UnregisterSimpleEvent("lobbyClientReady", this.NetworkClientReady);
        Services.NetworkManager.UnregisterSimpleEvent("lobbyNewClient", this.NetworkNewClient);

        this.isWaiting = false;

        if ((this.waitForPlayersClientObj != null) && this.waitForPlayersClientObj.Active)
        {
            this.waitForPlayersClientObj.Deactivate();
        }

        if ((this.waitForPlayersObj != null) && this.waitForPlayersObj.Active)
        {
            this.waitForPlayersObj.Deactivate();
        }
    }

    /// <summary>
    /// Repeats the unsubscribing from OutroStarted in case the screen is destroyed while active,
    /// then removes the lazily created wait GUIs.
    /// </summary>
    private void OnDestroy()
    {
        Services.NetworkManager.UserSlotReserved -= this.UserSlotReserved;
        Services.NetworkManager.UserConnected -= this.UserConnected;
        Services.NetworkManager.DisconnectedFromServer -= this.DisconnectedFromServer;
        Services.NetworkManager.UserDisconnected -= this.UserDisconnected;

        Services.NetworkManager.UnregisterSimpleEvent("lobbyGamePrepare", this.NetworkStartCountdown);
        Services.NetworkManager.UnregisterSimpleEvent("lobbyClientReady", this.NetworkClientReady);
        Services.NetworkManager.UnregisterSimpleEvent("lobbyNewClient", this.NetworkNewClient);

        if (this.waitForPlayersObj != null)
        {
            this.waitForPlayersObj.OnDone -= new WaitForPlayersGui.OnDoneFunc(this.CountdownDone);
            UnityEngine.Object.Destroy(this.waitForPlayersObj.gameObject);
        }

        if (this.waitForPlayersClientObj != null)
        {
            this.waitForPlayersClientObj.OnDone -= new WaitForPlayersClientGui.OnDoneFunc(this.ClientDone);
            UnityEngine.Object.Destroy(this.waitForPlayersClientObj.gameObject);
        }

        _lobbyData.Destroy();
    }

    public override void Back()
    {
        this._chat.Hide();

        Debug.Log("TavernLobby.Back ");
        // DisconnectedFromServer itself calls Back, so it is detached before the connection is
        // stopped, and a disconnect raised by the stop no longer reaches this screen.
        Services.NetworkManager.DisconnectedFromServer -= this.DisconnectedFromServer;
        if (Services.NetworkManager.IsServer)
        {
            Services.NetworkHost.StopGame();
        }
        else if (Services.NetworkManager.IsClient)
        {
            Services.NetworkManager.StopClient(Error.LobbyLeave);
        }

        // Skips the join/create screen and returns to the state before it, or closes the tavern if
        // the lobby was entered another way.
        if (this.joinCreate != null)
        {
            this.Tavern.ChangeTo(this.joinCreate.PreviousState.StateType);
        }
        else
        {
            this.Tavern.Close();
        }

        _lobbyData.Hide();

        // Cleared so the host that was just left is not kept as the last joined host.
        Services.LocalProfile.LastJoinedHost = AccountId.Invalid;
    }

    private void DisconnectedFromServer(NetworkDisconnection disconnectReason)
    {
        // Detached at once so this handler runs only once per connection.
        Services.NetworkManager.DisconnectedFromServer -= this.DisconnectedFromServer;

        if (this.WaitForPlayersClient.Active)
        {
            this.WaitForPlayersClient.Deactivate();
        }

        // The message text is looked up by a key built from the converted disconnect reason.
        string text = Services.TextFetcher.Fetch("Network_ConnectionError_" + MagickaServer.Client.Utility.ConvertError(disconnectReason));
        Services.MessageHandler.ShowMessage(text);
        this.Back();
    }

    /// <summary>
    /// Only on the server during an active countdown: a leaving client that has not reported ready
    /// can no longer do so, so it is removed from the count, and the game starts if it was the last
    /// one awaited.
    /// </summary>
    private void UserDisconnected(NetworkUserId user)
    {
        if (Services.NetworkManager.IsServer)
        {
            if (this.WaitForPlayers.Active)
            {
                if (!this.readyPlayers.Contains(user.NetworkId))
                {
                    this.waitClientNum--;

                    if (this.waitClientNum == 0)
                    {
                        this.CountdownDone();
                    }
                }
            }
        }

        _lobbyData.UserDisconnected(user);
    }

    /// <summary>
    /// A client that joins during a countdown receives the remaining time instead of the full wait
    /// and is added to the count. Clients already waiting ignore the repeated message because of
    /// the isWaiting guard in NetworkStartCountdown.
    /// </summary>
    private void NetworkNewClient(string data, NetworkMessageInfo info)
    {
        if (Services.NetworkManager.IsServer)
        {
            if (this.isWaiting == true)
            {
                float timeLeft = this.WaitForPlayers.TimeLeft;
                Services.NetworkManager.SendSimpleEvent("lobbyGamePrepare", timeLeft.ToString(Services.DataCulture));

                this.waitClientNum++;
            }
        }
    }

    /// <summary>
    /// Reached from the server's own countdown end, from the last awaited client, or directly from
    /// GUI_Play when nobody is connected.
    /// </summary>
    private void CountdownDone()
    {
        Services.NetworkManager.StartNetworkGameFromLobby(this._worldMapId);
        this.WaitForPlayers.Deactivate();
        Debug.Log("Starting worldmap");
    }

    /// <summary>
    /// Runs when this client's countdown ends, and tells the server it is ready.
    /// </summary>
    private void ClientDone()
    {
        Services.NetworkManager.SendSimpleEvent("lobbyClientReady", string.Empty);
    }

    private void NetworkClientReady(string data, NetworkMessageInfo info)
    {
        if (Services.NetworkManager.IsServer)
        {
            if (this.WaitForPlayers.Active)
            {
                // info.sender is stored so that UserDisconnected can tell ready clients apart from
                // unready ones.
                this.readyPlayers.Add(info.sender);
                NetworkUserId nui = Services.NetworkManager.GetUserId(info.sender);
                this.WaitForPlayers.PlayerReady(nui.Index);
                this.waitClientNum--;

                if (this.waitClientNum == 0)
                {
                    this.CountdownDone();
                }
            }
        }
    }

    /// <summary>
    /// Entered again by duplicate or late "lobbyGamePrepare" messages, and the isWaiting guard
    /// keeps an active countdown from restarting.
    /// </summary>
    private void NetworkStartCountdown(string data, NetworkMessageInfo info)
    {
        if (this.isWaiting)
        {
            return;
        }

        if (Services.NetworkManager.IsServer)
        {
            // GUI_Play does not start the host countdown itself, because on the server it is
            // started here.
            this.WaitForPlayers.Activate();
            this.isWaiting = true;
        }
        else
        {
            // Parsed with the same DataCulture used to format it, so decimal separators match on
            // both ends. The message timestamp lets the client count from when the message was
            // sent.
            float timeLeft = float.Parse(data, Services.DataCulture);
            this.WaitForPlayersClient.Activate((float)info.timestamp, timeLeft);
            this.isWaiting = true;
        }
    }

    /// <summary>
    /// Host-only, since IntroStarted hides the play button on clients. The full WaitTime is
    /// broadcast and every connected user is awaited.
    /// </summary>
    private void GUI_Play()
    {
        Debug.Log("Starting countdown");

        float waitTime = this.WaitForPlayers.WaitTime;
        this.waitClientNum = Services.NetworkManager.ConnectedUserCount;

        if (this.waitClientNum > 0)
        {
            // Reset for the new countdown so ready senders from an earlier countdown do not affect
            // the disconnect check.
            this.readyPlayers.Clear();
            Services.NetworkManager.SendSimpleEvent("lobbyGamePrepare", waitTime.ToString(Services.DataCulture));
        }
        else
        {
            this.CountdownDone();
        }
    }

    private void UserSlotReserved(IBuddy reservedFor, int slotIndex)
    {
        _lobbyData.UserSlotReserved(reservedFor, slotIndex);
    }

    private void UserConnected(NetworkUserId user)
    {
        _lobbyData.UserConnected(user);
    }
}
