/*
 * Drives the main menu: shows its widgets and ambient sound on Awake, and routes button handlers
 * to scene loads, profile resets, lazily created tavern, shop and options screens, and Photon
 * address changes. Static Mode lets a caller request the tavern on the next menu load, and static
 * FirstTime limits the startup stats to one send per run. Opening the tavern hides this menu two
 * FixedUpdate calls later, and the tavern's close event shows it again. While the cloud label
 * exists, FixedUpdate rewrites it only when the cloud status changes.
 */
using UnityEngine;

public class MainMenuGui : MonoBehaviour
{
  public enum ShowMode
  {
    Normal,
    Tavern,
  }

  /// <summary>
  /// Read in Awake, which opens the tavern for Tavern and then resets Mode to Normal, so a request
  /// affects only the next menu load.
  /// </summary>
  public static ShowMode Mode { get; set; }

  [SerializeField]
  private SceneId _startSceneId;
  [SerializeField]
  private SceneId _tutorialSceneId;
  [SerializeField]
  private Tavern _tavernPrefab;
  [SerializeField]
  private ItemShop _itemShopPrefab;
  [SerializeField]
  private OptionsScreen _optionsPrefab;
  [SerializeField]
  private GameObject _mainStuffObject;
  [SerializeField]
  private UILabel _cloudStatusLabel;
  [SerializeField]
  private SoundClip _ambientSound;
  [SerializeField]
  bool _showDebug = true;
  [SerializeField]
  private GameObject _debugRoot;
  [SerializeField]
  private GameObject[] _hideOnFirst;
  [SerializeField]
  private GameObject[] _showOnFirst;
  [SerializeField]
  private GameObject[] _showOnPC;

  [SerializeField]
  private UIInput _photonCustomAddressInput;

  [SerializeField]
  private int _specialDebugMoney = 10000;

  [SerializeField]
  private DebugMenu _debugMenuPrefab;

  [SerializeField]
  private SceneId _debugUnlockLevelsScene;

  [SerializeField]
  private SceneId[] _specialDebugScenes;

  private Tavern tavern;
  private ItemShop itemShop;
  private OptionsScreen options;

  private ISound ambientSound;

  /// <summary>
  /// Starts as Unknown, so if the first observed status is also Unknown the label is never
  /// rewritten and keeps its authored text.
  /// </summary>
  private ProfileClouder.Status lastStatus = ProfileClouder.Status.Unknown;

  /// <summary>
  /// Automatic login started in Awake; while it is unfinished the label shows logging in, and
  /// OnDestroy cancels it.
  /// </summary>
  private INetworkJob loggingInJob;

  /// <summary>
  /// Flag pair used by UpdateHiding to hide the menu on the second FixedUpdate after the tavern
  /// opens.
  /// </summary>
  private bool enableNextUpdateDisable;
  private bool disableOnNextUpdate;

  /// <summary>
  /// Static, so it survives menu reloads and the startup stats in Awake go out only once per
  /// application run.
  /// </summary>
  private static bool FirstTime = true;

  /// <summary>
  /// True when the profile has no start level or its start level is the start or tutorial scene;
  /// any other start level gives false.
  /// </summary>
  private bool FirstGame
  {
    get
    {
      return !(Services.LocalProfile.StartLevel != null && Services.LocalProfile.StartLevel != _startSceneId && Services.LocalProfile.StartLevel != _tutorialSceneId);
    }
  }

  /// <summary>
  /// A first game records the tutorial start and loads the tutorial scene; otherwise the world map
  /// loads.
  /// </summary>
  private void GUI_StartClicked()
  {
    if (!FirstGame)
    {
      Services.LoadWorldMapScene();
    }
    else
    {
      Services.StatsOwner.SendData(new Stats.KeyValueData("start_tutorial", false));
      Services.LoadScene(_tutorialSceneId, true);
    }
  }

  private void GUI_QuitClicked()
  {
    Application.Quit();
  }

  /// <summary>
  /// The tavern is created and subscribed once; later clicks only show it again. The flag starts
  /// the delayed hide in UpdateHiding.
  /// </summary>
  private void GUI_TavernClicked()
  {
    if (tavern == null)
    {
      tavern = Services.GuiRoot.AttachPrefab<Tavern>(_tavernPrefab, GUIRoot.Anchor.Bottom);
      tavern.OnCloseTavern += GUI_TavernClosed;
    }

    tavern.Show();

    enableNextUpdateDisable = true;
  }

  private void GUI_StoreClicked()
  {
    if (itemShop == null)
      itemShop = ItemShop.GetShop(_itemShopPrefab);
    itemShop.Activate(Services.LocalProfile.GetTotalShopInfo(), null);
  }

  private void GUI_UnlockAllLevels()
  {
    Services.LocalProfile.UnlockAllLevels();
    // Only a first-game profile gets its start level moved; afterwards FirstGame is false unless
    // that scene is the start or tutorial scene.
    if (FirstGame)
      Services.LocalProfile.StartLevel = _debugUnlockLevelsScene;
  }

  /// <summary>
  /// After clearing, the cleared profile's user id is passed to the stats owner so later stats
  /// carry it.
  /// </summary>
  private void GUI_ClearProfile()
  {
    Services.LocalProfile.Clear();
    Services.GameSettings.Delete();

    AchievementListener.Clear();
    Services.StatsOwner.UpdateUserId(Services.LocalProfile.GetUserId());
  }

  /// <summary>
  /// Unlike GUI_ClearProfile, game settings are kept except difficulty, which is set to Normal; the
  /// profile gets _specialDebugMoney and each listed scene unlocked.
  /// </summary>
  private void GUI_SpecialClearProfile()
  {
    Services.LocalProfile.Clear();


    AchievementListener.Clear();

    Services.GameSettings.Difficulty = DifficultySetting.Normal;
    Services.LocalProfile.Money = _specialDebugMoney;
    foreach (SceneId s in _specialDebugScenes)
    {
      Services.LocalProfile.UnlockLevel(s);
    }
  }

  private void GUI_OptionsClicked()
  {
    if (options == null)
    {
      options = Services.GuiRoot.AttachPrefab<OptionsScreen>(_optionsPrefab, GUIRoot.Anchor.Center);
    }
    options.Show(OptionsScreen.State.MainMenu, null);
  }

  private void GUI_TavernClosed()
  {
    ShowGui();
  }

  private void GUI_ChangePhotonAddressLocalhost()
  {
    SetPhotonAddress("127.0.0.1");
  }

  private void GUI_ChangePhotonAddressSolvonor()
  {
    SetPhotonAddress("int.solvonor.example");
  }

  private void GUI_PhotonCustomAddress()
  {
    SetPhotonAddress(_photonCustomAddressInput.text);
  }

  private void GUI_DebugMenu()
  {
    DebugMenu debugMenu = Services.GuiRoot.AttachPrefab<DebugMenu>(_debugMenuPrefab, GUIRoot.Anchor.Bottom);
    debugMenu.Show();
  }

  /// <summary>
  /// Appends a fixed port suffix to the host, switches Photon to it, reports the change, and copies
  /// the host into the custom input when one is assigned.
  /// </summary>
  private void SetPhotonAddress(string address)
  {
    string fullAdress = address + ":4530";
    Services.ChangePhotonAddress(fullAdress);
    Services.MessageHandler.ShowMessage("Changed Photon server to " + address, null);
    if (_photonCustomAddressInput != null)
    {
      _photonCustomAddressInput.text = address;
    }
  }

  /// <summary>
  /// Undoes Awake's back action, detaches from the tavern, destroys each lazily created screen,
  /// stops the ambient sound and cancels an unfinished login.
  /// </summary>
  private void OnDestroy()
  {
    Services.PopBackAction(BackClicked);

    if (tavern != null)
    {
      tavern.OnCloseTavern -= GUI_TavernClosed;
      Destroy(tavern.gameObject);
    }

    if (options != null)
      Destroy(options.gameObject);

    if (itemShop != null)
      Destroy(itemShop.gameObject);

    if (ambientSound != null)
      ambientSound.Stop();

    if (loggingInJob != null)
    {
      loggingInJob.Cancel();
    }
  }

  /// <summary>
  /// On success a cloud profile load starts with 10f; on failure the account error is logged and
  /// the profile is marked unclouded.
  /// </summary>
  private void TavernLoginResult(MagickaServer.Client.Interfaces.IAccount account, MagickaServer.Client.Result result)
  {
    if (result == MagickaServer.Client.Result.OK)
    {
      Debug.Log("Attempting to load cloud data.");
      Services.ProfileClouder.TryLoadProfile(10f);
    }
    else
    {
      Debug.Log("Couldn't log in: " + result + " => " + account.Error);
      Services.LocalProfile.SetCloudStatus(ProfileCloudStatus.Unclouded);
    }
  }

  private void Awake()
  {
    SetupGui();

    // Sent on every menu load while FirstGame holds, not just once per run.
    if (FirstGame)
    {
      Stats.KeyValueData data = new Stats.KeyValueData("first_startup", false);
      data.AddValue("selected_language", LocalisationUtility.ToISO639_1(Services.GameSettings.Language));
      Services.StatsOwner.SendData(data);
    }

    if (FirstTime)
    {
      Stats.KeyValueData data2 = new Stats.KeyValueData("start_game", false);
      Services.StatsOwner.SendData(data2);
      Services.StatsOwner.SendData(new Stats.MetaData("os-language", LocalisationUtility.ToISO639_1(Application.systemLanguage), false));
      Services.StatsOwner.SendData(new Stats.MetaData("os-version", SystemInfo.operatingSystem, true));
      FirstTime = false;
    }

    enableNextUpdateDisable = false;
    Services.PushBackAction(BackClicked);
    // A tavern request opens it directly; otherwise, if logged out with a saved password, an
    // automatic login starts when possible and the profile is marked unclouded when not.
    if (Mode == ShowMode.Tavern)
    {
      GUI_TavernClicked();
    }
    else if (!Services.PlayerAccount.LoggedIn && Services.LocalProfile.DoSavePassword)
    {
      if (TavernLogin.CanGlobalLogin())
      {
        loggingInJob = TavernLogin.GlobalStartLogin(TavernLoginResult);
      }
      else
      {
        Services.LocalProfile.SetCloudStatus(ProfileCloudStatus.Unclouded);
      }
    }

    Mode = ShowMode.Normal;
  }

  /// <summary>
  /// After GUI_TavernClicked, the first call only arms disableOnNextUpdate; the second hides the
  /// menu and clears both flags.
  /// </summary>
  private void UpdateHiding()
  {
    if (enableNextUpdateDisable)
    {
      if (!disableOnNextUpdate)
      {
        //done this way to give tavern room to activate first
        disableOnNextUpdate = true;
      }
      else
      {
        HideGui();
        enableNextUpdateDisable = false;
        disableOnNextUpdate = false;
      }
    }
  }

  /// <summary>
  /// Statuses other than these four leave the label text unchanged.
  /// </summary>
  private void UpdateCloudStatus(UILabel label, ProfileClouder.Status status)
  {
    TextFetcher texts = Services.TextFetcher;
    if (status == ProfileClouder.Status.Active)
    {
      label.text = texts.Fetch("Clouding_LoggedInAs", Services.LocalProfile.CachedUsername);
    }
    else if (status == ProfileClouder.Status.Updating)
    {
      label.text = texts.Fetch("Clouding_Updating");
    }
    else if (status == ProfileClouder.Status.LoggingIn)
    {
      label.text = texts.Fetch("Clouding_LoggingIn");
    }
    else if (status == ProfileClouder.Status.Unknown)
    {
      label.text = texts.Fetch("Clouding_Offline");
    }
  }

  /// <summary>
  /// HideGui deactivates this object, which stops these calls until ShowGui reactivates it.
  /// </summary>
  private void FixedUpdate()
  {
    UpdateHiding();

    if (_cloudStatusLabel != null)
    {
      ProfileClouder.Status status = Services.ProfileClouder.CurrentStatus;
      // A running automatic login overrides the clouder's own status.
      if (loggingInJob != null && !loggingInJob.IsDone)
      {
        status = ProfileClouder.Status.LoggingIn;
      }

      if (status != lastStatus)
      {
        lastStatus = status;
        UpdateCloudStatus(_cloudStatusLabel, lastStatus);
      }

      Services.ProfileClouder.HideIndicatorThisFrame();
    }
  }

  /// <summary>
  /// Also runs when the tavern closes, so an existing ambient sound is stopped before a new looping
  /// one is created.
  /// </summary>
  private void ShowGui()
  {
    NGUITools.SetActive(gameObject, true);
    NGUITools.SetActive(_mainStuffObject, true);

    if (FirstGame)
    {
      if (_hideOnFirst != null)
      {
        foreach (GameObject go in _hideOnFirst)
        {
          NGUITools.SetActive(go, false);
        }
      }

      if (_showOnFirst != null)
      {
        foreach (GameObject go in _showOnFirst)
        {
          // First-game objects are moved to x = 0 and their BoxCollider enabled, so each of them
          // needs one.
          NGUITools.SetActive(go, true);
          Vector3 fix = go.transform.localPosition;
          fix.x = 0f;
          go.transform.localPosition = fix;
          go.GetComponent<BoxCollider>().enabled = true;
        }
      }
    }
    if (_showOnPC != null)
    {
      foreach (GameObject go in _showOnPC)
      {
        NGUITools.SetActive(go, true);
      }
    }

    // Debug widgets show only when _showDebug is set and the build is not a release build.
    if (_debugRoot != null)
      NGUITools.SetActive(_debugRoot, _showDebug && !Services.ReleaseBuild);

    //ambient background sound
    if (ambientSound != null)
      ambientSound.Stop();
    ambientSound = Services.SoundManager.CreateSound(_ambientSound, true);
  }

  private void HideGui()
  {
    NGUITools.SetActive(gameObject, false);

    if (ambientSound != null)
    {
      ambientSound.Stop();
      // Cleared so later ShowGui and OnDestroy calls skip stopping it again.
      ambientSound = null;
    }
  }

  private void SetupGui()
  {
    ShowGui();
  }

  /// <summary>
  /// Back action pushed in Awake; at the main menu it quits.
  /// </summary>
  private void BackClicked()
  {
    Application.Quit();
  }
}
