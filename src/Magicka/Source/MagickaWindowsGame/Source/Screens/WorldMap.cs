/*
 * Runs the world-map screen. Once the scene has loaded, it builds the map wizard input and the HUD
 * buttons and windows on GuiRoot, then creates the map wizard, either locally or through an RPC
 * that the server sends to every peer with a freshly allocated view ID. The server or single
 * player picks a level in the level-info window. StartLevel then either arms the load at once or
 * waits until every client has sent a ready RPC, counted down in clientWaitCount. FixedUpdate does
 * the actual load once the level-info window has closed. Static show events let other code open
 * the spellbook, shop or equip window, and most openings first close the other overlay windows
 * through DeactivateGui.
 */
using System;
using System.Diagnostics;

using Magicka.Network;

using MagickaServer.Client;

using MagickaServerUtil;


using UnityEngine;

using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

/// <summary>
/// The NetworkView is required because every RPC wrapper is bound to this component's networkView,
/// and Awake puts it in the WorldMap network group.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class WorldMap : MonoBehaviour
{
    #region GUI externals

    /// <summary>
    /// Each prefab below is paired with the GuiRoot anchor CreateGui attaches it at. The equip,
    /// alchemy, achievement, quit-to-multiplayer and icon-holder prefabs may be null, and CreateGui
    /// then skips that element.
    /// </summary>
    [SerializeField]
    private GUIRoot.Anchor _travelButtonAnchor = GUIRoot.Anchor.BottomRight;

    [SerializeField]
    private UIEventListener _travelMenuButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _equipButtonAnchor = GUIRoot.Anchor.BottomLeft;

    [SerializeField]
    private UIEventListener _equipButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _spellbookButtonAnchor = GUIRoot.Anchor.TopRight;

    [SerializeField]
    private UIEventListener _spellbookButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _alchemyButtonAnchor = GUIRoot.Anchor.BottomRight;

    [SerializeField]
    private UIEventListener _alchemyButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _achieveButtonAnchor = GUIRoot.Anchor.BottomRight;

    [SerializeField]
    private UIEventListener _achieveButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _quitToMultiButtonAnchor = GUIRoot.Anchor.BottomLeft;

    [SerializeField]
    private UIEventListener _quitToMultiButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _backButtonAnchor = GUIRoot.Anchor.TopLeft;

    [SerializeField]
    private BackButtonGui _backButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _shopButtonAnchor = GUIRoot.Anchor.Bottom;

    [SerializeField]
    private ShopButtonGui _shopButtonPrefab;

    [SerializeField]
    private AlchemyStore _alchemyStorePrefab;

    [SerializeField]
    private GUIRoot.Anchor _worldChatAnchor = GUIRoot.Anchor.Bottom;

    [SerializeField]
    private WorldChatGui _worldChatPrefab;

    [SerializeField]
    private GUIRoot.Anchor _iconButtonAnchor = GUIRoot.Anchor.BottomLeft;

    [SerializeField]
    private IconHolderGui _iconButtonPrefab;

    [SerializeField]
    private GUIRoot.Anchor _waitForPlayersAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private WaitForPlayersGui _waitForPlayersPrefab;

    [SerializeField]
    private GUIRoot.Anchor _waitForPlayersClientAnchor = GUIRoot.Anchor.Top;

    [SerializeField]
    private WaitForPlayersClientGui _waitForPlayersClientPrefab;

    [SerializeField]
    private GUIRoot.Anchor _quickLobbyAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private QuickLobbyGui _quickLobbyPrefab;

    [SerializeField]
    private GUIRoot.Anchor _quitToMultiAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private QuitToMultiGui _quitToMultiPrefab;

    /// <summary>
    /// The ItemId is passed unchanged to the target window's Activate and is null when the caller
    /// gives none.
    /// </summary>
    public delegate void ShowGuiFunc(ItemId item);

    /// <summary>
    /// These are static so code with no reference to the world map can open its windows. Awake
    /// subscribes the instance and OnDestroy unsubscribes it, so with no subscriber the Show
    /// methods below do nothing.
    /// </summary>
    private static event ShowGuiFunc OnShowSpellbook;
    private static event ShowGuiFunc OnShowItemShop;
    private static event ShowGuiFunc OnShowEquip;

    /// <summary>
    /// The null check turns the call into a no-op when no WorldMap instance is subscribed; the same
    /// holds for ShowItemShop and ShowEquip.
    /// </summary>
    public static void ShowSpellbook(ItemId forItem = null)
    {
        if (OnShowSpellbook != null)
        {
            OnShowSpellbook(forItem);
        }
    }

    public static void ShowItemShop(ItemId forItem = null)
    {
        if (OnShowItemShop != null)
        {
            OnShowItemShop(forItem);
        }
    }

    public static void ShowEquip(ItemId forItem = null)
    {
        if (OnShowEquip != null)
        {
            OnShowEquip(forItem);
        }
    }
    #endregion

    /// <summary>
    /// Lists button prefab objects in the order the icon holder should receive them.
    /// GetIconForObject matches each one against the button prefabs to find its live instance.
    /// </summary>
    [SerializeField]
    private GameObject[] _iconHolderOrder;

    [SerializeField]
    private SpellbookGui _spellbookPrefab;

    [SerializeField]
    private EquipGui _equipViewPrefab;

    /// <summary>
    /// Created per scene, locally in SceneLoaded when offline or in RPC_WorldMap_CreateWizard when
    /// online. The user connect and disconnect handlers and EquipOrShopClosed call into it
    /// directly, so it must exist by then.
    /// </summary>
    [NonSerialized]
    private MapWizard mapWizard;
    [NonSerialized]
    private MapWizardInput wizardInput;

    [SerializeField]
    private MapObject[] _maps;
    /// <summary>
    /// Index into _maps of the selected episode. CreateGui sets it to the start level's episode,
    /// leaving it at 0 if no name matches. ActivateMap sets it to -1 when the selected map is
    /// clicked again, and SwitchToMapClicked treats -1 as no selection.
    /// </summary>
    [NonSerialized]
    private int mapCandidateIndex;

    [SerializeField]
    private MapWizardInput _mapWizardInputPrefab;
    [SerializeField]
    private MapWizard _mapWizardPrefab;
    [SerializeField]
    private MapViewGui _mapViewPrefab;
    [NonSerialized]
    private MapViewGui mapViewWindow;
    [SerializeField]
    private LevelInfoGui _levelInfoPrefab;
    [NonSerialized]
    private LevelInfoGui levelInfoWindow;
    [NonSerialized]
    private UIEventListener travelButton;

    /// <summary>
    /// Gives the instance's transform only when icon is exactly this prefab's GameObject and the
    /// instance exists. For example, if the equip prefab is set but equipButton was never created,
    /// the result is null.
    /// </summary>
    static private Transform TryGetTransform<T>(GameObject icon, T prefab, T result)
        where T : Component
    {
        if (prefab != null && icon == prefab.gameObject && result != null)
        {
            return result.transform;
        }
        return null;
    }

    /// <summary>
    /// Tries each button prefab in a fixed order, and the first match wins. The back and shop
    /// buttons are matched through their GuiRoot-attached components. An icon that matches nothing,
    /// or whose button was not created, yields null, and CreateGui passes that null to AddIcon as
    /// is.
    /// </summary>
    private Transform GetIconForObject(GameObject icon)
    {
        Transform trans = TryGetTransform(icon, _travelMenuButtonPrefab, travelButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _equipButtonPrefab, equipButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _spellbookButtonPrefab, spellbookButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _backButtonPrefab, backButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _shopButtonPrefab, shopButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _alchemyButtonPrefab, alchemyButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _achieveButtonPrefab, achieveButton);
        if (trans != null)
        {
            return trans;
        }

        trans = TryGetTransform(icon, _quitToMultiButtonPrefab, quitToMultiButton);
        if (trans != null)
        {
            return trans;
        }
        return null;
    }

    #region Network

    /// <summary>
    /// Live instances made from the prefabs above. Buttons are created in CreateGui, the equip,
    /// spellbook and quit-to-multiplayer windows are created lazily on first use, and OnDestroy
    /// destroys whichever exist.
    /// </summary>
    [NonSerialized]
    private UIEventListener equipButton;
    [NonSerialized]
    private UIEventListener spellbookButton;
    [NonSerialized]
    private UIEventListener alchemyButton;
    [NonSerialized]
    private UIEventListener achieveButton;
    [NonSerialized]
    private UIEventListener quitToMultiButton;
    [NonSerialized]
    private IconHolderGui iconButton;
    [NonSerialized]
    private BackButtonGui backButton;
    [NonSerialized]
    private ShopButtonGui shopButton;
    [NonSerialized]
    private SpellbookGui spellbookWindow;
    [NonSerialized]
    private EquipGui equipWindow;
    [NonSerialized]
    private AlchemyStore alchemyWindow;
    [NonSerialized]
    private WorldChatGui worldChatWindow;
    [NonSerialized]
    private WaitForPlayersGui waitForPlayersWindow;
    [NonSerialized]
    private WaitForPlayersClientGui waitForPlayersClientWindow;
    [NonSerialized]
    private QuickLobbyGui quickLobby;
    [NonSerialized]
    private QuitToMultiGui quitToMulti;

    /// <summary>
    /// When networked, the view joins the WorldMap group and the RPC wrappers are built by role.
    /// The server gets the broadcast wrappers and a client gets only clientReady. Wrappers for the
    /// other role stay null, and callers test them with if (wrapper) before calling, so the same
    /// methods run on every role.
    /// </summary>
    private void Awake()
    {
        if (Services.NetworkManager.NetworkInUse)
        {
            networkView.group = (int)NetworkGroup.WorldMap;
            UnityEngine.Debug.Log("networkView " + networkView.viewID);

            Services.NetworkManager.UserDisconnected += UserDisconnected;
            Services.NetworkManager.UserConnected += UserConnected;

            if (Services.NetworkManager.IsServer)
            {
                createMapWizard = new RpcWrapper<NetworkViewID>(networkView, RPC_WorldMap_CreateWizard);
                showLevelInfo = new RpcWrapper<int>(networkView, RPC_WorldMap_ShowLevelInfo);
                hideLevelInfo = new RpcWrapper(networkView, RPC_WorldMap_HideLevelInfo);
                switchMap = new RpcWrapper<int>(networkView, RPC_WorldMap_SwitchToMap);
                prepareToStart = new RpcWrapper<float>(networkView, RPC_WorldMap_PrepareToStart);
            }
            else
            {
                clientReady = new RpcWrapper<int>(networkView, RPC_WorldMap_ClientDone);
                // Only a client listens for the server link dropping; the handler returns to the
                // main menu.
                Services.NetworkManager.DisconnectedFromServer += DisconnectedFromServer;
            }
        }
        OnShowEquip += DoShowEquip;
        OnShowItemShop += DoShowItemShop;
        OnShowSpellbook += DoShowSpellbook;
        // GUI and wizard creation wait for the scene to finish loading and happen in SceneLoaded.
        Services.NotifyWhenSceneHaveLoaded(SceneLoaded);
        // OnDestroy removes this back action only if it is still the registered one.
        Services.SetBackAction(BackButtonPressed);
    }

    /// <summary>
    /// A client disconnects itself and sets ownDisconnect first so DisconnectedFromServer shows no
    /// error. A host stops the whole game. Offline play goes straight to the main menu.
    /// </summary>
    private void BackButtonPressed()
    {
        if (Services.NetworkManager.NetworkInUse)
        {
            if (Services.NetworkManager.IsClient)
            {
                ownDisconnect = true;
                Services.NetworkManager.StopClient(Error.Disconnect);
            }
            else
            {
                Services.NetworkHost.StopGame();
            }
        }
        else
        {
            Services.LoadMainMenuScene();
        }
    }

    /// <summary>
    /// Unsubscribes before loading the menu so the handler runs at most once. The disconnect
    /// message appears only when the drop did not come from this player's own back button.
    /// </summary>
    private void DisconnectedFromServer(UnityEngine.NetworkDisconnection obj)
    {
        Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
        Services.LoadMainMenuScene();

        if (!ownDisconnect)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("worldmap_disconnect"), null);
        }
    }

    /// <summary>
    /// Forwards the user index to the existing map wizard; UserConnected does the same for
    /// arrivals.
    /// </summary>
    private void UserDisconnected(NetworkUserId player)
    {
        mapWizard.PlayerDisconnected(player.Index);
    }

    private void UserConnected(NetworkUserId player)
    {
        mapWizard.PlayerConnected(player.Index);
    }

    /// <summary>
    /// The wizardInput null check keeps CreateGui to a single run, because
    /// RPC_WorldMap_CreateWizard may already have built the input. The server allocates a view ID,
    /// stores it on the network manager, and RPCs all peers, itself included, to create the wizard.
    /// A client whose join target is the world map builds the wizard itself from that stored ID and
    /// clears its join state. A client with any other join target waits for the RPC.
    /// </summary>
    private void SceneLoaded(SceneId sceneId)
    {
        if (wizardInput == null)
        {
            wizardInput = (MapWizardInput)Instantiate(_mapWizardInputPrefab);
            CreateGui();
        }
        if (Services.NetworkManager.NetworkInUse)
        {
            if (Services.NetworkManager.IsServer)
            {
                NetworkViewID viewId = Network.AllocateViewID();
                Services.NetworkManager.WorldMapWizardId = viewId;
                createMapWizard.Call(RPCMode.All, viewId);
            }
            else if (Services.NetworkManager.ClientUser.TargetJoiningState == NetworkStateClient.JoiningState.WorldMap)
            {
                RPC_WorldMap_CreateWizard(Services.NetworkManager.WorldMapWizardId);
                Services.NetworkManager.ClientUser.ClearJoinState();
            }
        }
        else
        {
            // Offline the wizard gets no network view setup and is handed to the input right away.
            mapWizard = (MapWizard)Instantiate(_mapWizardPrefab);
            wizardInput.Initialize(this, mapWizard);
        }
    }

    /// <summary>
    /// Unsubscribes the static show handlers and the back action, then destroys every GUI object
    /// that exists. Click handlers and window events are detached before each destroy. The network
    /// manager events are removed last, on every path.
    /// </summary>
    void OnDestroy()
    {
        Services.RemoveBackActionIfEqual(BackButtonPressed);
        OnShowEquip -= DoShowEquip;
        OnShowItemShop -= DoShowItemShop;
        OnShowSpellbook -= DoShowSpellbook;
        if (mapViewWindow)
        {
            Destroy(mapViewWindow.gameObject);
        }
        if (levelInfoWindow)
        {
            levelInfoWindow.OnCancelClicked -= HideLevelInfo;
            Destroy(levelInfoWindow.gameObject);
        }
        if (travelButton)
        {
            travelButton.onClick = null;
            Destroy(travelButton.gameObject);
        }
        if (spellbookButton != null)
        {
            spellbookButton.onClick = null;
            Destroy(spellbookButton.gameObject);
        }
        if (spellbookWindow != null)
        {
            Destroy(spellbookWindow.gameObject);
        }
        if (equipButton != null)
        {
            equipButton.onClick = null;
            Destroy(equipButton.gameObject);
        }
        if (equipWindow != null)
        {
            Destroy(equipWindow.gameObject);
        }
        if (alchemyButton != null)
        {
            Destroy(alchemyButton.gameObject);
        }
        if (alchemyWindow != null)
        {
            Destroy(alchemyWindow.gameObject);
        }
        if (achieveButton != null)
        {
            Destroy(achieveButton.gameObject);
        }
        if (worldChatWindow != null)
        {
            Destroy(worldChatWindow.gameObject);
        }
        if (backButton != null)
        {
            Destroy(backButton.gameObject);
        }
        if (shopButton != null)
        {
            shopButton.OnActivate -= ShopOpened;
            Destroy(shopButton.gameObject);
        }
        if (iconButton != null)
        {
            Destroy(iconButton.gameObject);
        }
        if (waitForPlayersWindow != null)
        {
            waitForPlayersWindow.OnDone -= WaitForPlayersDone;
            Destroy(waitForPlayersWindow.gameObject);
        }
        if (waitForPlayersClientWindow != null)
        {
            waitForPlayersClientWindow.OnDone -= WaitForPlayersClientDone;
            Destroy(waitForPlayersClientWindow.gameObject);
        }
        if (quickLobby != null)
        {
            Destroy(quickLobby.gameObject);
        }
        if (quitToMultiButton != null)
        {
            Destroy(quitToMultiButton.gameObject);
        }
        if (quitToMulti != null)
        {
            Destroy(quitToMulti.gameObject);
        }
        Services.NetworkManager.UserConnected -= this.UserConnected;
        Services.NetworkManager.UserDisconnected -= this.UserDisconnected;
        Services.NetworkManager.DisconnectedFromServer -= this.DisconnectedFromServer;
    }

    /// <summary>
    /// Stores the scene for FixedUpdate to load. Only the server has showLevelInfo, so only the
    /// server mirrors the window to others, sending the scene's network index. The map view is
    /// closed when it is open.
    /// </summary>
    public void ShowLevelInfo(SceneId sceneId)
    {
        levelToLoad = sceneId;
        levelInfoWindow.Activate(sceneId);
        if (showLevelInfo)
        {
            showLevelInfo.Call(RPCMode.Others, sceneId.NetworkIndex);
        }
        if (mapViewWindow != null && mapViewWindow.Active)
        {
            mapViewWindow.Deactivate();
        }
    }

    /// <summary>
    /// The hide RPC goes out only if the window was actually open, so repeated calls send nothing.
    /// Closing this window is also what lets FixedUpdate start a pending load.
    /// </summary>
    public void HideLevelInfo()
    {
        if (levelInfoWindow.Active)
        {
            levelInfoWindow.Deactivate();

            if (hideLevelInfo)
            {
                hideLevelInfo.Call(RPCMode.Others);
            }
        }
    }

    /// <summary>
    /// Server-side end of the wait. It runs when the last client reports ready or when the wait
    /// window raises OnDone, and it arms the deferred load.
    /// </summary>
    private void WaitForPlayersDone()
    {
        waitForPlayersWindow.Deactivate();
        loadNewLevel = true;
        HideLevelInfo();
    }

    /// <summary>
    /// Sends this client's own user index to the server, which counts it down in
    /// RPC_WorldMap_ClientDone.
    /// </summary>
    private void WaitForPlayersClientDone()
    {
        clientReady.Call(RPCMode.Server, Services.NetworkManager.LocalUserId.Index);
    }

    /// <summary>
    /// Each wrapper is null on the role that does not use it; Awake decides which ones exist.
    /// </summary>
    RpcWrapper<NetworkViewID> createMapWizard;
    RpcWrapper<int> showLevelInfo;
    RpcWrapper hideLevelInfo;
    RpcWrapper<int> switchMap;
    RpcWrapper<int> clientReady;
    RpcWrapper<float> prepareToStart;
    /// <summary>
    /// Set by StartLevel or WaitForPlayersDone, and cleared by FixedUpdate when it starts the load.
    /// </summary>
    bool loadNewLevel;
    SceneId levelToLoad;

    /// <summary>
    /// Number of clients still to report ready. StartLevel sets it from ConnectedUserCount and each
    /// ClientDone RPC decrements it.
    /// </summary>
    int clientWaitCount;
    /// <summary>
    /// True after this client pressed back, so the following disconnect shows no error message.
    /// </summary>
    bool ownDisconnect;
    /// <summary>
    /// Remembers whether the alchemy button was visible before the shop or alchemy store hid it, so
    /// closing can restore exactly that state.
    /// </summary>
    bool shouldShowAlchemy;

    /// <summary>
    /// Sent with RPCMode.All, so it also runs on the server. Giving every peer's wizard the same
    /// view ID ties them to one network identity. If this arrives before SceneLoaded has built the
    /// input and GUI, it builds them here.
    /// </summary>
    [RPC]
    private void RPC_WorldMap_CreateWizard(NetworkViewID wizardId)
    {
        UnityEngine.Debug.Log("WorldMap.RPC_WorldMap_CreateWizard with id " + wizardId);

        mapWizard = (MapWizard)Instantiate(_mapWizardPrefab);
        mapWizard.networkView.group = (int)NetworkGroup.WorldMap;
        mapWizard.networkView.viewID = wizardId;

        if (wizardInput == null)
        {
            wizardInput = (MapWizardInput)Instantiate(_mapWizardInputPrefab);
            CreateGui();
        }

        wizardInput.Initialize(this, mapWizard);
    }

    /// <summary>
    /// Client mirror of the server's level-info window. It is ignored while a local overlay or the
    /// pause menu is open, and it does not set levelToLoad.
    /// </summary>
    [RPC]
    void RPC_WorldMap_ShowLevelInfo(int sceneIndex)
    {
        if (!IsGuiActive)
        {
            levelInfoWindow.Activate(Services.StaticDatabase.GetScene(sceneIndex));
        }
    }

    [RPC]
    void RPC_WorldMap_HideLevelInfo()
    {
        if (levelInfoWindow.Active)
        {
            levelInfoWindow.Deactivate();
        }
    }

    /// <summary>
    /// The index comes over the network, so it is range-checked before indexing _maps. An
    /// out-of-range value only logs a warning.
    /// </summary>
    [RPC]
    private void RPC_WorldMap_SwitchToMap(int mapIndex)
    {
        if (mapIndex < 0 || mapIndex >= _maps.Length)
        {
            UnityEngine.Debug.LogWarning("WorldMap.RPC_WorldMap_SwitchToMap with invalid index " + mapIndex);
            return;
        }
        wizardInput.SwitchToMap(_maps[mapIndex]);
    }

    /// <summary>
    /// Server side. Each message marks that player ready in the wait window and decrements the
    /// count, and the load is armed only when the count hits exactly zero. For example, with 2
    /// clients the count goes 2, 1, 0, and the second message calls WaitForPlayersDone.
    /// </summary>
    [RPC]
    private void RPC_WorldMap_ClientDone(int clientIndex)
    {
        var user = Services.NetworkManager.GetUserId(clientIndex);
        waitForPlayersWindow.PlayerReady(user.Index);

        --clientWaitCount;
        if (clientWaitCount == 0)
        {
            WaitForPlayersDone();
        }
    }

    /// <summary>
    /// Client side. Closes any open level info, then starts the client wait window with the
    /// sender's timestamp from NetworkMessageInfo and the server's wait time.
    /// </summary>
    [RPC]
    private void RPC_WorldMap_PrepareToStart(float waitTime, NetworkMessageInfo info)
    {
        if (levelInfoWindow.Active)
        {
            levelInfoWindow.Deactivate();
        }
        waitForPlayersClientWindow.Activate((float)info.timestamp, waitTime);
    }

    #endregion

    /// <summary>
    /// Picks the starting map: the first non-null entry whose object name equals the start level's
    /// episode name, ignoring case.
    /// </summary>
    private void CreateGui()
    {
        string p1EpisodeName = Services.ServerProfile.StartLevel.EpisodeName;
        for (int i = 0; i < _maps.Length; ++i)
        {
            if (_maps[i] == null)
            {
                continue;
            }

            if (String.Compare(_maps[i].name, p1EpisodeName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                mapCandidateIndex = i;
                break;
            }
        }
        // Hides every map. Shows the travel button when the start episode is locked, or when more
        // than one map is unlocked. For example, start A unlocked and B locked gives a count of 1
        // and no button, while A and B both unlocked gives 2 and shows it.
        bool showTravelmap = false;
        int unlockedEpisodes = 0;
        foreach (MapObject map in _maps)
        {
            if (map != null)
            {
                map.Visible = false;
                bool episodeUnlocked = Services.ServerProfile.IsEpisodeUnlocked(map.name);
                if (_maps[mapCandidateIndex] == map && !episodeUnlocked)
                {
                    showTravelmap = true;
                }
                else if (episodeUnlocked)
                {
                    ++unlockedEpisodes;
                }
            }
        }
        showTravelmap = showTravelmap || unlockedEpisodes > 1;

        // Created hidden for every role, but only the server or single player wires its Start and
        // Cancel below.
        levelInfoWindow = Services.GuiRoot.AttachPrefab(_levelInfoPrefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(levelInfoWindow.gameObject, false);

        // Online play gets chat and the quick lobby. Offline play gets the quit-to-multiplayer
        // button, provided both of its prefabs are set.
        if (Services.NetworkManager.NetworkInUse)
        {
            worldChatWindow = Services.GuiRoot.AttachPrefab(_worldChatPrefab, _worldChatAnchor);
            quickLobby = Services.GuiRoot.AttachPrefab(_quickLobbyPrefab, GUIRoot.Anchor.Center);
            quickLobby.Activate(worldChatWindow);
        }
        else if (_quitToMultiButtonPrefab != null && _quitToMultiPrefab != null)
        {
            quitToMultiButton = Services.GuiRoot.AttachPrefab(_quitToMultiButtonPrefab,
                    _quitToMultiButtonAnchor);
            quitToMultiButton.onClick = QuitToMultiClicked;
        }

        if (_alchemyButtonPrefab != null)
        {
            alchemyButton = Services.GuiRoot.AttachPrefab(_alchemyButtonPrefab, _alchemyButtonAnchor);
            alchemyButton.onClick += AlchemyStoreClicked;
        }
        // Host-side controls: the travel map, the alchemy store window when offline or the
        // wait-for-players window when online, and the level start and cancel handlers.
        if (Services.NetworkManager.IsServerOrSingle)
        {
            if (showTravelmap)
            {
                travelButton = Services.GuiRoot.AttachPrefab(_travelMenuButtonPrefab, _travelButtonAnchor);
                travelButton.onClick += TravelButtonClicked;

                mapViewWindow = Services.GuiRoot.AttachPrefab(_mapViewPrefab, GUIRoot.Anchor.Center);

                mapViewWindow.OnActivateMap += ActivateMap;
                mapViewWindow.OnSwitchToMap += SwitchToMapClicked;

                // The current candidate is passed as the map initially selected in the map view.
                mapViewWindow.SetMaps(_maps, _maps[mapCandidateIndex]);
                NGUITools.SetActive(mapViewWindow.gameObject, false);
            }

            if (!Services.NetworkManager.NetworkInUse)
            {
                if (_alchemyStorePrefab != null)
                {
                    alchemyWindow = AlchemyStore.GetStore(_alchemyStorePrefab);
                }
            }
            else
            {
                waitForPlayersWindow = Services.GuiRoot.AttachPrefab(_waitForPlayersPrefab,
                        _waitForPlayersAnchor);
                waitForPlayersWindow.OnDone += WaitForPlayersDone;
            }
            levelInfoWindow.OnStartClicked += StartLevel;
            levelInfoWindow.OnCancelClicked += HideLevelInfo;
        }
        else if (Services.NetworkManager.IsClient)
        {
            // Clients get only the ready-wait window, whose OnDone sends the ready RPC to the
            // server.
            waitForPlayersClientWindow = Services.GuiRoot.AttachPrefab(_waitForPlayersClientPrefab,
                    _waitForPlayersClientAnchor);
            waitForPlayersClientWindow.OnDone += WaitForPlayersClientDone;
        }

        if (_equipButtonPrefab != null)
        {
            equipButton = Services.GuiRoot.AttachPrefab(_equipButtonPrefab, _equipButtonAnchor);
            equipButton.onClick += EquipButtonClicked;
        }

        spellbookButton = Services.GuiRoot.AttachPrefab(_spellbookButtonPrefab,
                _spellbookButtonAnchor);
        spellbookButton.onClick += SpellbookClicked;

        if (_achieveButtonPrefab != null)
        {
            achieveButton = Services.GuiRoot.AttachPrefab(_achieveButtonPrefab, _achieveButtonAnchor);
            achieveButton.onClick += AchieveButtonClicked;
        }

        shopButton = Services.GuiRoot.AttachPrefab(_shopButtonPrefab, _shopButtonAnchor);
        shopButton.Shop.OnDeactivate += EquipOrShopClosed;
        shopButton.OnActivate += ShopOpened;

        // This must run after every button exists, because GetIconForObject looks up the live
        // instances.
        if (_iconButtonPrefab != null)
        {
            iconButton = Services.GuiRoot.AttachPrefab(_iconButtonPrefab, _iconButtonAnchor);
            foreach (GameObject icon in _iconHolderOrder)
            {
                iconButton.AddIcon(GetIconForObject(icon));
            }
        }

        backButton = Services.GuiRoot.AttachPrefab(_backButtonPrefab, _backButtonAnchor);

        // ChangingScene hides the HUD buttons when a scene switch begins and then unsubscribes
        // itself.
        Services.ChangingScene += ChangingScene;

        // Runs last, handing the wizard input the selected starting map once all GUI exists.
        wizardInput.Prepare(this, _maps[mapCandidateIndex]);
    }

    /// <summary>
    /// An online host with connected users opens the wait window and sends the other peers its wait
    /// time, deferring the load until they all report ready or the window finishes. With 0
    /// connected users it falls through and loads at once.
    /// </summary>
    private void StartLevel()
    {
        if (Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsServer)
        {
            clientWaitCount = Services.NetworkManager.ConnectedUserCount;
            if (clientWaitCount > 0)
            {
                waitForPlayersWindow.Activate();
                prepareToStart.Call(RPCMode.Others, waitForPlayersWindow.WaitTime);
                return;
            }
        }

        // Load the level right away if local gameplay or we dont have connected users
        loadNewLevel = true;
        HideLevelInfo();
    }

    /// <summary>
    /// Runs only once the level-info window is inactive; StartLevel and WaitForPlayersDone hide it
    /// right after arming. The flag is cleared before loading so the scene is requested only once.
    /// </summary>
    void FixedUpdate()
    {
        if (loadNewLevel && !levelInfoWindow.Active)
        {
            loadNewLevel = false;
            Services.LoadScene(levelToLoad, true);
        }
    }

    /// <summary>
    /// Hides, rather than destroys, every HUD button that exists. OnDestroy handles destruction
    /// later.
    /// </summary>
    private void ChangingScene(SceneId currentScene, SceneId newScene)
    {
        if (travelButton)
        {
            NGUITools.SetActive(travelButton.gameObject, false);
        }
        if (equipButton)
        {
            NGUITools.SetActive(equipButton.gameObject, false);
        }
        if (spellbookButton)
        {
            NGUITools.SetActive(spellbookButton.gameObject, false);
        }
        if (backButton)
        {
            NGUITools.SetActive(backButton.gameObject, false);
        }
        if (shopButton)
        {
            NGUITools.SetActive(shopButton.gameObject, false);
        }
        if (alchemyButton)
        {
            NGUITools.SetActive(alchemyButton.gameObject, false);
        }
        if (achieveButton)
        {
            NGUITools.SetActive(achieveButton.gameObject, false);
        }
        if (iconButton)
        {
            NGUITools.SetActive(iconButton.gameObject, false);
        }
        if (quitToMultiButton)
        {
            NGUITools.SetActive(quitToMultiButton.gameObject, false);
        }
        Services.ChangingScene -= ChangingScene;
    }

    /// <summary>
    /// Works as a toggle. Clicking the selected map clears the selection to -1, and any other map
    /// in _maps becomes selected. A map not found in _maps leaves the selection unchanged.
    /// </summary>
    private void ActivateMap(MapObject map)
    {
        for (int i = 0; i < _maps.Length; ++i)
        {
            if (_maps[i] == map)
            {
                if (mapCandidateIndex == i)
                {
                    mapCandidateIndex = -1;
                }
                else
                {
                    mapCandidateIndex = i;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing when no map is selected. Otherwise it closes the map view, switches locally,
    /// and, only on the server, sends clients the chosen index.
    /// </summary>
    private void SwitchToMapClicked()
    {
        if (mapCandidateIndex >= 0)
        {
            mapViewWindow.Deactivate();
            wizardInput.SwitchToMap(_maps[mapCandidateIndex]);
            if (switchMap)
            {
                switchMap.Call(RPCMode.Others, mapCandidateIndex);
            }
        }
    }

    /// <summary>
    /// Toggles the map view. Opening it closes the other overlay windows and the level-info window.
    /// </summary>
    private void TravelButtonClicked(GameObject button)
    {
        if (mapViewWindow.Active)
        {
            mapViewWindow.Deactivate();
        }
        else
        {
            DeactivateGui(mapViewWindow.gameObject);
            mapViewWindow.Activate();
            HideLevelInfo();
        }
    }

    /// <summary>
    /// Closes every open overlay window except the one passed in, so callers pass the window they
    /// are about to open. The level-info and wait windows are not touched here.
    /// </summary>
    private void DeactivateGui(GameObject except)
    {
        if (mapViewWindow != null && mapViewWindow.gameObject != except && mapViewWindow.Active)
        {
            mapViewWindow.Deactivate();
        }
        if (alchemyWindow != null && alchemyWindow.gameObject != except && alchemyWindow.Active)
        {
            alchemyWindow.Deactivate();
        }
        if (equipWindow != null && equipWindow.gameObject != except && equipWindow.Active)
        {
            equipWindow.Deactivate();
        }
        if (shopButton != null && shopButton.gameObject != except && shopButton.ShopActive)
        {
            shopButton.DeactivateShop();
        }
        if (spellbookWindow != null && spellbookWindow.gameObject != except && spellbookWindow.Active)
        {
            spellbookWindow.Deactivate();
        }
        if (quitToMulti != null && quitToMulti.gameObject != except && quitToMulti.Active)
        {
            quitToMulti.Deactivate();
        }
    }

    /// <summary>
    /// Creates the equip window hidden on first use and hooks its close event. Returns false only
    /// when no prefab is set, and callers then do nothing.
    /// </summary>
    private bool CheckEquip()
    {
        if (equipWindow == null)
        {
            if (_equipViewPrefab != null)
            {
                equipWindow = Services.GuiRoot.AttachPrefab(_equipViewPrefab,
                        GUIRoot.Anchor.Center);
                NGUITools.SetActive(equipWindow.gameObject, false);
                equipWindow.OnClose += EquipOrShopClosed;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same lazy pattern for the spellbook, fetched through SpellbookGui.GetBook. Both the
    /// spellbook and achievement buttons share this one window.
    /// </summary>
    private bool CheckSpellbook()
    {
        if (spellbookWindow == null)
        {
            if (_spellbookPrefab != null)
            {
                spellbookWindow = SpellbookGui.GetBook(_spellbookPrefab);
                NGUITools.SetActive(spellbookWindow.gameObject, false);
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Target of the static ShowSpellbook. An already open book is left as it is rather than
    /// toggled, unlike SpellbookClicked.
    /// </summary>
    private void DoShowSpellbook(ItemId forItem)
    {
        if (CheckSpellbook() && !spellbookWindow.Active)
        {
            DeactivateGui(spellbookWindow.gameObject);
            spellbookWindow.Activate(forItem, false);
        }
    }

    private void DoShowEquip(ItemId forItem)
    {
        if (CheckEquip() && !equipWindow.Active)
        {
            DeactivateGui(equipWindow.gameObject);
            equipWindow.Activate(forItem);
        }
    }

    /// <summary>
    /// Target of the static ShowItemShop. Opening goes through the shop button, which also raises
    /// OnActivate and so ShopOpened.
    /// </summary>
    private void DoShowItemShop(ItemId forItem)
    {
        if (!shopButton.ShopActive)
        {
            DeactivateGui(shopButton.gameObject);
            shopButton.ActivateShop(forItem);
        }
    }

    /// <summary>
    /// Creates the quit-to-multiplayer window hidden on first click, then toggles it like the other
    /// buttons.
    /// </summary>
    private void QuitToMultiClicked(GameObject button)
    {
        if (_quitToMultiPrefab != null)
        {
            if (quitToMulti == null)
            {
                quitToMulti = Services.GuiRoot.AttachPrefab(_quitToMultiPrefab, _quitToMultiAnchor);
                NGUITools.SetActive(quitToMulti.gameObject, false);
            }
            if (!quitToMulti.Active)
            {
                DeactivateGui(quitToMulti.gameObject);
                quitToMulti.Activate();
            }
            else
            {
                quitToMulti.Deactivate();
            }
        }
    }

    private void SpellbookClicked(GameObject button)
    {
        if (CheckSpellbook())
        {
            if (!spellbookWindow.Active)
            {
                DeactivateGui(spellbookWindow.gameObject);
                spellbookWindow.Activate(null, false);
            }
            else
            {
                spellbookWindow.Deactivate();
            }
        }
    }

    private void EquipButtonClicked(GameObject button)
    {
        if (CheckEquip())
        {
            if (!equipWindow.Active)
            {
                DeactivateGui(equipWindow.gameObject);
                equipWindow.Activate(null);
            }
            else
            {
                equipWindow.Deactivate();
            }
        }
    }

    /// <summary>
    /// Opens the same spellbook window as SpellbookClicked, but with Activate's second argument
    /// true. While the book is open, either button closes it.
    /// </summary>
    private void AchieveButtonClicked(GameObject button)
    {
        if (CheckSpellbook())
        {
            if (!spellbookWindow.Active)
            {
                DeactivateGui(spellbookWindow.gameObject);
                spellbookWindow.Activate(null, true);
            }
            else
            {
                spellbookWindow.Deactivate();
            }
        }
    }

    /// <summary>
    /// Raised by the equip window's close and the shop's deactivate. It refreshes the wizard's
    /// equipment and restores the alchemy button if it was visible before.
    /// </summary>
    private void EquipOrShopClosed()
    {
        mapWizard.UpdateEquips();
        if (shouldShowAlchemy)
        {
            NGUITools.SetActive(alchemyButton.gameObject, true);
        }
    }

    /// <summary>
    /// Records the alchemy button's visibility before hiding it, so EquipOrShopClosed can restore
    /// that exact state.
    /// </summary>
    private void ShopOpened()
    {
        DeactivateGui(shopButton.gameObject);
        if (alchemyButton != null)
        {
            shouldShowAlchemy = alchemyButton.gameObject.active;
            NGUITools.SetActive(alchemyButton.gameObject, false);
        }
    }

    /// <summary>
    /// True while any overlay window or the pause menu is open; the level-info window does not
    /// count. RPC_WorldMap_ShowLevelInfo uses this to avoid opening over them.
    /// </summary>
    public bool IsGuiActive
    {
        get
        {
            return (mapViewWindow != null && mapViewWindow.Active) ||
                (spellbookWindow != null && spellbookWindow.Active) ||
                (equipWindow != null && equipWindow.Active) ||
                (alchemyWindow != null && alchemyWindow.Active) ||
                (shopButton != null && shopButton.ShopActive) ||
                (quitToMulti != null && quitToMulti.Active) ||
                backButton.PauseActive;
        }
    }

    /// <summary>
    /// The profile must save first. If saving fails, or play is online, only a message is shown.
    /// Otherwise the button's visibility is recorded, the button is hidden, and the store is opened
    /// with AlchemyClosed as its callback. The store instance is reused after the first fetch.
    /// </summary>
    private void AlchemyStoreClicked(GameObject button)
    {
        if (!Services.LocalProfile.Save())
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("store_cantsave"), null);
        }
        else if (Services.NetworkManager.NetworkInUse)
        {
            Services.MessageHandler.ShowMessage(
                    Services.TextFetcher.Fetch("shop_noalchemy"), null);
        }
        else
        {
            if (alchemyButton != null)
            {
                shouldShowAlchemy = alchemyButton.gameObject.active;
                NGUITools.SetActive(alchemyButton.gameObject, false);
            }
            if (alchemyWindow == null)
            {
                alchemyWindow = AlchemyStore.GetStore(_alchemyStorePrefab);
            }
            alchemyWindow.Activate(AlchemyClosed);
        }
    }

    /// <summary>
    /// Restores the alchemy button if it was visible. When the store reports a change, it refreshes
    /// the money display on the button's MoneyButton.
    /// </summary>
    private void AlchemyClosed(bool changed)
    {
        if (shouldShowAlchemy)
        {
            NGUITools.SetActive(alchemyButton.gameObject, true);
        }
        if (changed)
        {
            alchemyButton.GetComponent<MoneyButton>().UpdateMoney();
        }
    }
}
