/*
 * Creates the game's global subsystems once in Awake, keeps them alive across scene loads and
 * hands them out through static properties that read a single live instance. Scene changes run in
 * stages across frames. LoadScene queues nextScene, and FixedUpdate switches currentScene and
 * shows the loading screen. When that screen has played in, OnLoadScreenDone loads an intermediate
 * scene, and OnLevelWasLoaded then loads the real one and runs PreReadyLoadedScene. FixedUpdate
 * waits until every peer has loaded before it runs PostReadyLoadedScene and any queued
 * notifications. The same object also keeps the Back-button action stacks and the table of wizards
 * by player index, and it copies Unity log output to a file that can be emailed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Coroutines;
using ManagedSteam;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using MagickaServer.Client.Requests;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

#region Utilities

using Stopwatch = System.Diagnostics.Stopwatch;
using Object = UnityEngine.Object;

#endregion

/// <summary>
/// Singleton MonoBehaviour that manages global assets and general functionality.
/// </summary>
public class Services : MonoBehaviour
{
	#region Nested Types

	/// <summary>
	/// Serializable holder for three scene references, filled in the inspector; the properties are
	/// read-only, so the values come only from Unity serialization.
	/// </summary>
	[Serializable]
	public class SceneCollection
	{
		/// <summary> The world map scene </summary>
		[Tooltip("The world map scene")]
		[SerializeField]
		private SceneId _worldMap;

		[SerializeField]
		private SceneId _mainMenu;

		[SerializeField]
		private SceneId[] _episodeScenes;

		public SceneId WorldMap
		{
			get { return _worldMap; }
		}

		public SceneId MainMenu
		{
			get { return _mainMenu; }
		}

		public SceneId[] EpisodeScenes
		{
			get { return _episodeScenes; }
		}
	}

	/// <summary>
	/// Copies Unity log entries into a text file under the persistent data path. The constructor is
	/// private, so instances come from Register, which returns null instead of throwing when the
	/// file cannot be opened.
	/// </summary>
	public class LogListener
	{
		#region Constants

		public const string LogFolder = "iMagickaLogs";

		#endregion

		#region Private Fields

		private static LogListener listener;

		private StreamWriter writer;

		#endregion

		/// <summary>
		/// Opens the file at once; any exception from Setup reaches Register's catch.
		/// </summary>
		private LogListener() { Setup(); }

		public string CurrentFileName { get; private set; }

		private void Setup()
		{
			string folder = Path.Combine(Application.persistentDataPath, LogFolder);
			System.DateTime time = System.DateTime.Now;
			// Each part is zero-padded to two digits, so a file opened at 9:05:03 ends in
			// "09-05-03.txt". Names only go down to the second.
			string filename = string.Format("{0}-{1:00}-{2:00} {3:00}-{4:00}-{5:00}.txt", time.Year, time.Month,
				time.Day, time.Hour,
				time.Minute, time.Second);
			CurrentFileName = Path.Combine(folder, filename);

			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			// File.OpenWrite creates the file if it is missing and starts writing at position 0.
			FileStream stream = File.OpenWrite(CurrentFileName);
			writer = new StreamWriter(stream, Encoding.UTF8);

			// The header reads Services.GameVersion, BuildNumber and BuildId, which dereference
			// the Services instance. Awake therefore sets instance and runs
			// ReadVersionAndBuildInfo before AddLogListener builds this object.
			writer.Write("Version ");
			writer.Write(GameVersion);
			writer.Write(".");
			writer.Write(BuildNumber);
			writer.Write(" Built by ");
			writer.WriteLine(BuildId);

			writer.Write("Running on: ");
			writer.WriteLine(SystemInfo.deviceModel);
			writer.Write("Name: ");
			writer.WriteLine(SystemInfo.deviceName);

			writer.WriteLine("==================================================");

			// Flushing right away keeps the header on disk even if the process ends before the
			// next entry.
			writer.Flush();
		}

		/// <summary>
		/// An error logged here goes through Services.LogCallback while logListener is still null,
		/// so it reaches the console but not a file.
		/// </summary>
		internal static LogListener Register()
		{
			try
			{
				return new LogListener();
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to initialize LogListener: " + e.Message + "\n" + e.StackTrace + "\n");
			}
			return null;
		}

		/// <summary>
		/// After this, Log would dereference a null writer until Setup runs again; DumpAndReOpen
		/// calls Setup immediately.
		/// </summary>
		public void Cleanup()
		{
			writer.Close();
			writer = null;
		}

		/// <summary>
		/// Each entry is the log type with a millisecond timestamp, then the message, then the
		/// stack trace. It is flushed per entry so File.ReadAllText in DumpAndReOpen sees
		/// everything written so far.
		/// </summary>
		public void Log(string condition, string stackTrace, LogType type)
		{
			System.DateTime now = System.DateTime.Now;
			string time = string.Format(" {0:00}:{1:00}:{2:00}.{3:000}", now.Hour, now.Minute, now.Second,
				now.Millisecond);

			writer.Write(type.ToString());
			writer.WriteLine(time);
			writer.WriteLine(condition);
			writer.WriteLine(stackTrace);

			writer.Flush();
		}

		/// <summary>
		/// Closes the current file so it can be read, remembers its name and starts a new file
		/// through Setup, which changes CurrentFileName. It then returns the old file's text, or an
		/// empty string if reading fails.
		/// </summary>
		public string DumpAndReOpen()
		{
			Cleanup();

			string filename = CurrentFileName;
			Setup();

			string logFile = string.Empty;
			try
			{
				logFile = File.ReadAllText(filename);
			}
			catch (Exception e)
			{
				Debug.LogError("Error reading debug log: " + e.Message);
			}

			return logFile;
		}
	}

	#endregion

	public delegate void SceneChangingEvent(SceneId currentScene, SceneId newScene);

	public delegate void SceneLoadedEvent(SceneId sceneId);

	public enum FontType
	{
		Normal,
		LevelName
	}

	/// <summary>
	/// Loaded by OnLoadScreenDone between scenes; when it finishes loading, OnLevelWasLoaded at
	/// once loads currentScene's real scene.
	/// </summary>
	private const string IntermediateSceneName = "IntermediateScene";

	#region Public Static Properties

	/// <summary> Gets a boolean value that indicates whether the Services component has been initialized. </summary>
	public static bool IsAvailable
	{
		// The other static members dereference instance without a check, so they throw
		// NullReferenceException before Awake has run.
		get { return instance != null; }
	}

	protected internal static Camera2D LevelCamera2D
	{
		get { return instance.levelCamera2D; }
	}

	protected internal static Camera2D MapCamera2D
	{
		get { return instance.mapCamera2D; }
	}

	/// <summary>
	/// Raised from InvokeChangingScene while currentScene is still the old scene and nextScene is
	/// the target.
	/// </summary>
	public static event SceneChangingEvent ChangingScene;

	/// <summary>
	/// Raised from PostReadyLoadedScene, after all peers have loaded and before the level or menu
	/// objects are created.
	/// </summary>
	public static event SceneLoadedEvent SceneLoaded;

	/// <summary>
	/// For level scenes this comes from the sceneSetupDone network event; for other scenes
	/// FixedUpdate raises it directly.
	/// </summary>
	public static event SceneLoadedEvent SceneFinishedSetup;

	/// <summary> Gets the current presentation culture. </summary>
	public static CultureInfo PresentationCulture
	{
		get { return CultureInfo.CurrentCulture; }
	}

	/// <summary> Gets the invariant data culture used by the game </summary>
	public static CultureInfo DataCulture
	{
		get { return CultureInfo.InvariantCulture; }
	}

	/// <summary> Gets the invariant text encoding used by the game </summary>
	public static Encoding TextEncoding
	{
		get { return Encoding.UTF8; }
	}

	public static string GameVersion
	{
		get { return instance._gameVersion.Version; }
	}

	public static string BuildNumber
	{
		// Empty when the VersionInfo resource is missing.
		get { return instance.buildVersionString; }
	}

	public static string BuildId
	{
		get { return instance.buildId; }
	}

	public static bool ReleaseBuild
	{
		get { return instance.releaseBuild; }
	}

	/// <summary> Gets a collection for scene-related metadata. </summary>
	public static StaticDatabase StaticDatabase
	{
		get { return instance._staticDatabase; }
	}

	public static SceneId CurrentScene
	{
		get { return instance.currentScene; }
	}

	public static GameSettings GameSettings
	{
		get { return instance.gameSettings; }
	}

	public static TextFetcher TextFetcher
	{
		get { return instance.textFetcher; }
	}

	public static LocalDebugData LocalDebugData
	{
		get { return instance._localDebugData; }
	}

	public static LogListener DebugLogListener
	{
		get { return instance.logListener; }
	}

	public static InputManager InputManager
	{
		get { return instance.inputManager; }
	}

	public static Camera2D Camera
	{
		get { return instance.currentCamera; }
		// Besides storing the camera, rebinds the sound manager's listener and the ragdoll
		// colliders to those under the new camera, so value must not be null.
		internal set
		{
			instance.currentCamera = value;
			instance.soundManager.Listener = value.GetComponentInChildren<AudioListener>();
			instance.ragdollColliders = value.GetComponentInChildren<RagdollColliders>();
		}
	}

	public static SoundManager SoundManager
	{
		get { return instance.soundManager; }
	}

	public static ILevelManager LevelManager
	{
		get { return instance.levelManager; }
	}

	public static Coroutines.Manager CoroutineManager
	{
		get { return instance.coroutineScheduler.CoroutineManager; }
	}

	public static RagdollColliders RagdollColliders
	{
		get { return instance.ragdollColliders; }
	}

	public static GUIRoot GuiRoot
	{
		get { return instance.guiRoot; }
	}

	public static PrefabManager PrefabManager
	{
		get { return instance._prefabManager; }
	}

	public static NetworkManager NetworkManager
	{
		get { return instance.networkManager; }
	}

	public static NetworkMagic NetworkMagic
	{
		get { return instance.networkMagic; }
	}

	public static Factory Factory
	{
		get { return instance.factory; }
	}

	public static StatsOwner StatsOwner
	{
		get { return instance.statsOwner; }
	}

	public static LogicDataOwner LogicData
	{
		get { return instance.logicData; }
	}

	public static MagicButtons MagicButtons
	{
		get { return instance.magicButtons; }
	}

	public static HudGui HudGui
	{
		get { return instance.hudGui; }
	}

	public static MessageHandler MessageHandler
	{
		get { return instance.messageHandler; }
	}

	public static IStore MoneyStore
	{
		// Created lazily on first read: a SteamStore when Steamworks has an interface, otherwise a
		// TestStore. Once created it is kept, so Awake reads it only after Steam has been set up.
		get
		{
			if (instance.moneyStore == null)
			{
				if (Steamworks.SteamInterface != null)
				{
					instance.moneyStore = new SteamStore(Steamworks.SteamInterface, CoroutineManager, StaticDatabase,
						TextFetcher, instance.gameSettings.Language.ToISO639_1(), false);
				}
				else
				{
					instance.moneyStore = new TestStore();
				}
			}

			return instance.moneyStore;
		}
	}

	public static IProfile LocalProfile
	{
		get { return instance.localProfile; }
	}

	public static ProfileClouder ProfileClouder
	{
		get { return instance.profileClouder; }
	}

	/// <summary>Gets the server ProfileClouder</summary>
	public static IServerProfile ServerProfile
	{
		get
		{
			// A server or single player serves its own local profile; a client gets the server's
			// profile from the network manager.
			if (NetworkManager.IsServerOrSingle)
				return instance.localProfile;
			return NetworkManager.ServerProfile;
		}
	}

	/// <summary> The global state of the game. </summary>
	public static GlobalState State
	{
		get { return instance.state; }

		// The room state is pushed to the network host only on a real change and only on the
		// server. SceneTransition leaves the room state as it is, and any unlisted value maps to
		// LOADING. The local field is updated in every case.
		set
		{
			if (instance.state != value && NetworkManager.IsServer)
			{
				switch (value)
				{
					case GlobalState.Splash:
						instance.networkHost.ChangeState(RoomState.LOADING);
						break;
					case GlobalState.MainMenu:
						instance.networkHost.ChangeState(RoomState.MAIN_MENU);
						break;
					case GlobalState.WorldMap:
						instance.networkHost.ChangeState(RoomState.MAP);
						break;
					case GlobalState.Level:
						instance.networkHost.ChangeState(RoomState.LEVEL);
						break;
					case GlobalState.SceneTransition:
						break;
					default:
						instance.networkHost.ChangeState(RoomState.LOADING);
						break;
				}
			}

			instance.state = value;
		}
	}

	public static Stats.StatsTimer PlayTimeCounter
	{
		get { return instance.playTimeCounter; }
	}

	public static FacebookIntegration FacebookIntegration
	{
		get { return instance._facebookIntegration; }
	}

	public static Steam SteamInterface
	{
		get { return Steamworks.SteamInterface; }
	}

	public static ILeaderboards Leaderboards
	{
		get { return instance.leaderBoards; }
	}

	/// <summary>
	/// -1 means no start encounter. It is reset by DisableStartAtEncounter whenever LoadScene
	/// targets a different scene.
	/// </summary>
	public static int StartAtEncounter {get {return instance.startAtEncounter;} }

	public static IAccount PlayerAccount
	{
		get { return instance.playerAccount; }
	}

	public static WizardInput WizardInput
	{
		get { return instance.wizardInput; }
	}

	public static CameraFollow CameraFollow
	{
		get { return instance.cameraFollow; }
	}

	public static int LocalWizardIndex
	{
		// Falls back to 0 when there is no network user id, the same slot GetLocalWizard uses in
		// that case.
		get { return NetworkManager.LocalUserId == null ? 0 : NetworkManager.LocalUserId.Index; }
	}

	public static IClient NetworkClient
	{
		get { return instance.networkClient; }
	}

	public static IHost NetworkHost
	{
		get { return instance.networkHost; }
	}

	public static bool HaveAllFinishedSetup
	{
		get { return instance.haveAllFinishedSetup; }
	}

	public static bool IsChangingLevel
	{
		get { return instance.changingLevel; }
	}

	#endregion

	#region Public Instance Methods

	/// <summary>
	/// Does nothing when debugMsgGui was not created, which is the case in release builds or when
	/// no prefab is assigned.
	/// </summary>
	public static void ShowDebugMessage()
	{
		if (instance.debugMsgGui != null)
		{
			NGUITools.SetActive(instance.debugMsgGui.gameObject, true);
		}
	}

	#endregion

	#region Private Static Fields

	private static Services instance = null;

	#endregion

	[SerializeField]
	private StaticDatabase _staticDatabase;

	[SerializeField]
	private LocalDebugData _localDebugData;

	/// <summary>
	/// A prefab of the TextFetcher class used to set up serives.
	/// </summary>
	[SerializeField]
	private TextFetcher _textFetcherPrefab;

	/// <summary>
	/// A prefab of the InputManager used to set up services.
	/// </summary>
	[SerializeField]
	private InputManager _inputManagerPrefab;

	/// <summary>
	/// The prefab of the Camera2D used by levels.
	/// </summary>
	[SerializeField]
	private Camera2D _camera2DPrefab;

	[SerializeField]
	private Camera2D _mapCamera2DPrefab;

	/// <summary>
	/// Prefab used to set up sounds.
	/// </summary>
	[SerializeField]
	private SoundManager _soundManagerPrefab;

	/// <summary>
	/// Prefab of the LevelManager.
	/// </summary>
	[SerializeField]
	private LevelManager _levelManagerPrefab;

	/// <summary>
	/// Prefab of PrefabManager
	/// </summary>
	[SerializeField]
	private PrefabManager _prefabManager;

	[SerializeField]
	private LogicDataOwner _logicDataPrefab;

	[SerializeField]
	/// <summary> The magic buttons on mobile. </summary>
	private MagicButtons _magicButtonsPrefab;

	[SerializeField] private MagicButtons _magicButtonsPrefabPC;

	[SerializeField]
	private HudGui _hudGuiPrefab;

	[SerializeField]
	private GUIRoot _guiRootPrefab;

	[SerializeField]
	private MessageHandler _messageHandlerPrefab;

	[SerializeField]
	private CloudCheckGui _cloudCheckPrefab;

	[SerializeField]
	private GuiCloudIndicator _cloudIndicatorPrefab;

	[SerializeField]
	private GameVersion _gameVersion;

	[SerializeField]
	private LoadScreenGui _loadingScreenGuiPrefab;

	[SerializeField]
	private AchievementListener _achievementsPrefab;

	#region Internal Links

	/// <summary>
	/// Objects under Internal Links already exist in the scene. Awake passes them through Link,
	/// which only marks them DontDestroyOnLoad and does not instantiate them.
	/// </summary>
	[SerializeField]
	private Factory _factoryLink;

	[SerializeField]
	private NetworkManager _networkManagerLink;

	[SerializeField]
	private NetworkMagic _networkMagicLink;

	[SerializeField]
	private StatsOwner _statsOwnerLink;

	#endregion

	[SerializeField]
	private FacebookIntegration _facebookIntegration;

	[SerializeField]
	private DebugMsgGui _debugMsgGuiPrefab;

	private string gameVersion;
	private string buildVersionString;
	private string buildId;
	private bool releaseBuild;
	private SceneId currentScene;
	/// <summary>
	/// Non-null means a queued scene change that FixedUpdate has not yet started.
	/// </summary>
	private SceneId nextScene;
	/// <summary>
	/// True from the start of a transition in FixedUpdate until every peer reports the level
	/// loaded.
	/// </summary>
	private bool waitingForAllToLoad;
	private bool haveAllFinishedSetup;
	/// <summary>
	/// True from LoadScene until loading completes; while it is set, Back skips its default
	/// navigation.
	/// </summary>
	private bool changingLevel;
	private bool shouldFade;
	/// <summary>
	/// Holds Escape from triggering Back more than once until the key is released.
	/// </summary>
	private bool backPressed;

	private GameSettings gameSettings;
	private TextFetcher textFetcher;
	private InputManager inputManager;
	private SoundManager soundManager;
	private LevelManager levelManager;
	private Camera2D levelCamera2D;
	private Camera2D mapCamera2D;
	private Camera2D currentCamera;
	private RagdollColliders ragdollColliders;
	private CoroutineScheduler coroutineScheduler;
	private NetworkManager networkManager;
	private NetworkMagic networkMagic;
	private Factory factory;
	private StatsOwner statsOwner;
	private LogicDataOwner logicData;
	private MagicButtons magicButtons;
	private HudGui hudGui;

	private IProfile localProfile;
	private IStore moneyStore;
	private IMagickaPeer magickaPeer;
	private ProfileClouder profileClouder;
	private IClient networkClient;
	private IHost networkHost;
	private GUIRoot guiRoot;
	private MessageHandler messageHandler;
	private IAccount playerAccount;
	private WizardInput wizardInput;
	private CameraFollow cameraFollow;

	/// <summary>
	/// Back consults priorityBackActionStack first, then backActionStack, then the single
	/// backAction.
	/// </summary>
	private Stack<System.Action> backActionStack = new Stack<System.Action>();
	private Stack<System.Action> priorityBackActionStack = new Stack<System.Action>();
	private System.Action backAction;
	/// <summary>
	/// Callbacks queued by NotifyWhenSceneHaveLoaded during a transition; FixedUpdate runs and
	/// clears them once loading completes.
	/// </summary>
	private List<SceneLoadedEvent> sceneLoadNotifications;

	private LoadScreenGui loadingScreenGui;
	private DebugMsgGui debugMsgGui;
	private Stats.StatsTimer playTimeCounter = new Stats.StatsTimer();

	private SteamAchievements steamAchievements;
	private ILeaderboards leaderBoards;

	private GlobalState state;

	private LogListener logListener;

	[SerializeField]
	private bool _enableSteamIfPossible = true;
	private int startAtEncounter = -1;

	/// <summary>
	/// One slot per player index, with 0 the server's wizard. InvokeChangingScene clears every slot
	/// on each scene change.
	/// </summary>
	private IWizard[] wizards = new IWizard[4];

	/// <summary>
	/// Set by LogCallback when a matching error is logged, and consumed on the next FixedUpdate.
	/// </summary>
	private bool hack_NATPunchthroughFailed;

	#region Instance

	#region Lifetime

	/// <summary>
	/// A second Services destroys itself, so the first instance survives scene loads and stays the
	/// one the static members read.
	/// </summary>
	private void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(this);

		// base.transform controls the availabiliy of global stuff
		// so keep it at a location we know won't affect children
		// instantiated as a result of calling Create or Link.

		transform.position = Vector3.zero;

		State = GlobalState.Splash;

		// Must run before AddLogListener, because the log file header and the ReleaseBuild check
		// read these values.
		ReadVersionAndBuildInfo();

		AddLogListener();

		// We don't want the device to go to sleep
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Since we want this to be the first thing we do, we don't use CreateComponent
		coroutineScheduler = BaseUtility.CreateComponent<CoroutineScheduler>("Coroutines", transform);

		gameSettings = GameSettings.GetSettings();


		// Converted by numeric value, not by name.
		gameSettings.GameRegion = (Region) (int) Application.systemLanguage;


		textFetcher = Create(_textFetcherPrefab);
		textFetcher.Load(gameSettings.Language);

		networkManager = Link(_networkManagerLink);
		var master = (UnityMasterServer) networkManager.MasterServer;
		DontDestroyOnLoad(master);
		// Lets this peer receive the server's sceneSetupDone broadcast in OnSceneSetupDone.
		networkManager.RegisterSimpleEvent("sceneSetupDone", OnSceneSetupDone);

		factory = Link(_factoryLink);
		networkMagic = Link(_networkMagicLink);
		statsOwner = Link(_statsOwnerLink);

		inputManager = Create(_inputManagerPrefab);
		guiRoot = Create(_guiRootPrefab);
		hudGui = guiRoot.AttachPrefab(_hudGuiPrefab, GUIRoot.Anchor.Center);
		messageHandler = guiRoot.AttachPrefab(_messageHandlerPrefab, GUIRoot.Anchor.Center);
		// The on-screen message panel exists only in non-release builds with a prefab assigned,
		// and it starts hidden.
		if (!ReleaseBuild && _debugMsgGuiPrefab != null)
		{
			debugMsgGui = guiRoot.AttachPrefab(_debugMsgGuiPrefab, GUIRoot.Anchor.TopLeft);
			NGUITools.SetActive(debugMsgGui.gameObject, false);
		}

		// With a null parent, Create marks the camera DontDestroyOnLoad, since it is not under
		// Services.
		levelCamera2D = Create(_camera2DPrefab, null);
		levelCamera2D.RecalculateCameraSettings();

		mapCamera2D = Create(_mapCamera2DPrefab, null);
		mapCamera2D.RecalculateCameraSettings();

		// Starts out as the level camera's colliders; the Camera setter replaces them when the
		// camera changes.
		ragdollColliders = levelCamera2D.GetComponentInChildren<RagdollColliders>();

		soundManager = Create(_soundManagerPrefab);
		levelManager = Create(_levelManagerPrefab);
		logicData = Create(_logicDataPrefab);

		localProfile = Profile.CreateProfile();
		if (LocalDebugData.UnlockAllLevels)
			localProfile.UnlockAllLevels();
		if (LocalDebugData.UnlockAllItems)
			localProfile.UnlockAllItems();

		Utility.UnusedVar(_magicButtonsPrefab);
		// Parented under the level camera, so it is outside Services and Create marks it
		// DontDestroyOnLoad.
		magicButtons = Create(_magicButtonsPrefabPC, LevelCamera2D.transform);

		sceneLoadNotifications = new List<SceneLoadedEvent>(5);

		// Steam initialization must be called last in chain as other initializations
		// may use steam in their initialization
		Steamworks steamworks = null;
		if (_enableSteamIfPossible)
		{
			steamworks = gameObject.AddComponent<Steamworks>();
		}

		// Stays null when Steam is disabled or fails to start, and the services below are then
		// skipped.
		var steamworksInterface = Steamworks.SteamInterface;

		var achievementsListener = Create(_achievementsPrefab);
		achievementsListener.transform.parent = transform;

		if (steamworksInterface != null)
		{
			steamAchievements = new SteamAchievements(steamworksInterface, achievementsListener);
			// Uploads again the achievement items the profile has already unlocked.
			steamAchievements.ReuploadAchievements(Profile.GetUnlockedItemsOfType<ItemIdAchievement>(localProfile));
			leaderBoards = new SteamLeaderboards(steamworksInterface, CoroutineManager);
		}
		else if (steamworks != null)
			Debug.LogWarning("Steam achievements and leaderboards not enabled.");

		// This one peer is shared by the account, matchmaking, client, host, stats uplink, profile
		// clouder and log emails, and ChangePhotonAddress retargets it for all of them.
		magickaPeer = MagickaServer.Client.Factory.CreatePeer(Logger.Instance);

		ClientData clientData = new ClientData
		{
			GameVersion = GameVersion,
			BuildVersion = BuildNumber,
			BuildComputer = BuildId,
			RunningOn = SystemInfo.deviceModel,
			DeviceName = SystemInfo.deviceName
		};
		playerAccount = MagickaServer.Client.Factory.CreateAccount(magickaPeer, localProfile, gameSettings.Language, clientData);

		var matchmakingClient = MagickaServer.Client.Factory.CreateMatchmakingClient(magickaPeer);
		var matchmakingHost = MagickaServer.Client.Factory.CreateMatchmakingHost(magickaPeer, Logger.Instance);
		networkClient = MagickaServer.Client.Factory.CreateClient(networkManager, magickaPeer, matchmakingClient, Logger.Instance);
		networkHost = MagickaServer.Client.Factory.CreateHost(networkManager, matchmakingHost, Logger.Instance, magickaPeer);

		statsOwner.Setup(MakeStatsUplink(), localProfile.GetUserId());
		profileClouder = new ProfileClouder(magickaPeer, localProfile, _cloudCheckPrefab, _cloudIndicatorPrefab);

		playTimeCounter.Start();
		// Reading MoneyStore here forces it to be created now, after Steam setup, rather than on
		// some later first use.
		var m = MoneyStore;
		Debug.Log(m.GetType());

		// The first scene is not reached through LoadScene, so both readiness steps run straight
		// away without waiting for other peers.
		currentScene = StaticDatabase.GetScene(Application.loadedLevelName);
		networkManager.SceneLoaded(currentScene);
		PreReadyLoadedScene();

		PostReadyLoadedScene();
	}

	public static void ChangePhotonAddress(string address)
	{
		instance.magickaPeer.ServerAddress = address;
	}

	/// <summary>
	/// Each call builds a new uplink over the shared peer.
	/// </summary>
	public static Stats.IStatsUplink MakeStatsUplink()
	{
		return new Stats.RealStatsUplink(instance.magickaPeer);
	}

	/// <summary>
	/// Only the live instance saves unsaved profile data, sends the session length, shuts the peer
	/// down and closes the log file.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (this != instance)
			return; // Not important

		if (localProfile.UnsavedChanges)
			localProfile.Save();

		statsOwner.SendData(new Stats.TimerData("exit_game", "session-length", this.playTimeCounter));
		statsOwner.ForceSave();
		magickaPeer.Shutdown();

		if (logListener != null)
		{
			logListener.Cleanup();
		}
	}

	/// <summary>
	/// Read version info from file versionInfo.txt in resource directory
	/// This file is generated in bulid server.
	/// </summary>
	private void ReadVersionAndBuildInfo()
	{
		TextAsset buildInfoTextAsset = Resources.Load("VersionInfo", typeof (TextAsset)) as TextAsset;
		if (buildInfoTextAsset != null)
		{
			// Splits on any whitespace and drops empty pieces, then expects at least three tokens:
			// build number, configuration and build id. "123 Release abc" gives buildVersionString
			// "123", releaseBuild true (compared ignoring case) and buildId "abc". Fewer tokens
			// throw IndexOutOfRangeException out of Awake.
			string[] buildInfo = buildInfoTextAsset.text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			buildVersionString = buildInfo[0];
			releaseBuild = StringComparer.OrdinalIgnoreCase.Compare(buildInfo[1], "Release") == 0;
			buildId = buildInfo[2];
		}
		else
		{
			// buildId stays null here, and releaseBuild false turns the debug features on.
			buildVersionString = string.Empty;
			releaseBuild = false;
		}
	}

	private T Create<T>(T prefab) where T : MonoBehaviour
	{
		return Create(prefab, transform);
	}

	/// <summary>
	/// Objects outside the Services hierarchy get DontDestroyOnLoad; children of Services already
	/// survive with it.
	/// </summary>
	private T Create<T>(T prefab, Transform parent) where T : MonoBehaviour
	{
		T instance = (T) Instantiate(prefab);

		if (parent == null || parent.root != transform)
		{
			// We're not a child of Services, so avoid destruction
			DontDestroyOnLoad(instance);
		}

		instance.transform.parent = parent;
		// The prefab's world position becomes the local position. Since Awake puts Services at the
		// origin, children keep their authored placement.
		instance.transform.localPosition = prefab.transform.position;

		return instance;
	}

	private T Link<T>(T link) where T : MonoBehaviour
	{
		DontDestroyOnLoad(link);
		return link;
	}

	private void OnGUI()
	{
		// Non-release builds show the version line. If the log file could not be opened, a warning
		// in random colours redrawn each GUI pass is shown as well.
		if (!releaseBuild)
		{
			GUILayout.Label(GameVersion + "." + buildVersionString + " Built by " + buildId, GUIStyle.none);
			if (logListener == null)
			{
				GUIStyle s = new GUIStyle(GUIStyle.none);
				s.normal.textColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value,
					UnityEngine.Random.value);
				GUILayout.Label("Logs are not saved. Please restart.", s);
			}
		}
	}

	#endregion

	#region Functionality

	/// <summary>
	/// Replaces the base action and empties the normal stack; the priority stack is left as it is.
	/// </summary>
	public static void SetBackAction(System.Action backAction)
	{
		instance.backAction = backAction;
		instance.backActionStack.Clear();
	}

	/// <summary>
	/// Delegate equality compares target and method, so only the same handler clears the action.
	/// </summary>
	public static void RemoveBackActionIfEqual(System.Action backAction)
	{
		if (instance.backAction == backAction)
			instance.backAction = null;
	}

	public static void PushBackAction(System.Action backAction)
	{
		instance.backActionStack.Push(backAction);
	}

	public static void PushPriorityBackAction(System.Action backAction)
	{
		instance.priorityBackActionStack.Push(backAction);
	}

	/// <summary>
	/// Pops entries until the given action has been popped or the stack is empty, so anything
	/// pushed after it goes as well. With A, B, C (C on top), PopBackAction(B) removes C then B and
	/// leaves A. The Contains check keeps a stack that lacks the action from being emptied.
	/// </summary>
	public static void PopBackAction(System.Action backAction)
	{
		if (instance.backActionStack.Contains(backAction))
		{
			while (instance.backActionStack.Pop() != backAction && instance.backActionStack.Count > 0)
			{
			}
		}

		if (instance.priorityBackActionStack.Contains(backAction))
		{
			while (instance.priorityBackActionStack.Pop() != backAction && instance.priorityBackActionStack.Count > 0)
			{
			}
		}
	}

	/// <summary>
	/// Handlers are peeked, not popped, so one stays active until its owner calls PopBackAction.
	/// Default navigation runs only when no handler is registered and no level change is underway.
	/// </summary>
	public static void Back()
	{
		if (instance.priorityBackActionStack.Count > 0)
		{
			var backAction2 = instance.priorityBackActionStack.Peek();
			backAction2();
			return;
		}

		if (instance.backActionStack.Count > 0)
		{
			var backAction2 = instance.backActionStack.Peek();
			backAction2();
			return;
		}

		if (instance.backAction != null)
		{
			instance.backAction();
			return;
		}

		if (instance.changingLevel)
			return;

		// From a level, a client goes to the main menu while a server or single player goes to the
		// world map.
		if (CurrentScene.IsLevelScene)
		{
			// We're in a level.
			// Go back to the map, no questions asked.
			if (NetworkManager.IsClient)
			{
				LoadMainMenuScene();
			}
			else
			{
				LoadWorldMapScene();
			}
		}
		else if (CurrentScene == StaticDatabase.WorldMapScene)
		{
			// We're in the map.
			// Go back to the title screen, no questions asked.
			LoadMainMenuScene();
		}
		else
		{
			// We're in the menu.
			// Quit.
			Application.Quit();
		}
		// Runs after any navigation above, so a client disconnects whenever default navigation was
		// taken.
		if (NetworkManager.IsClient)
		{
			NetworkManager.StopClient(Error.Disconnected);
		}
	}

	/// <summary>
	/// Nothing loads here: the target is queued in nextScene and FixedUpdate starts the transition.
	/// A second call before that replaces the queued scene and logs an error. Reloading the same
	/// scene keeps the start encounter and accumulated deaths. The server also forwards the load to
	/// clients.
	/// </summary>
	public static void LoadScene(SceneId sceneId, bool withFade = true)
	{
		if (sceneId == null)
			throw new ArgumentNullException("sceneId");

		if (instance.nextScene != null)
			Debug.LogError("Loading " + sceneId.SceneName + " while " + instance.nextScene.SceneName +
			               " is already queued for loading.");

		State = GlobalState.SceneTransition;


		if (sceneId != instance.currentScene)
		{
			DisableStartAtEncounter();
			instance.levelManager.ClearAccumulatedDeaths();
		}

		MagicObject.KillAll(false);
		InfoObject.RemoveAll();

		instance.shouldFade = withFade;
		instance.changingLevel = true;
		instance.nextScene = sceneId;

		if (instance.networkManager.IsServer)
		{
			Debug.Log("Sending load message");
			instance.networkManager.LoadScene(sceneId, withFade);
		}
	}

	/// <summary>
	/// Deaths are accumulated first; because the target equals currentScene, LoadScene does not
	/// clear them.
	/// </summary>
	public static void ReloadCurrentScene()
	{
		// Acumulate deaths
		instance.levelManager.AccumulateWizardDeaths();


		// Reload 
		LoadScene(instance.currentScene);
	}

	public static void LoadWorldMapScene()
	{
		LoadScene(StaticDatabase.WorldMapScene);
	}

	public static void LoadMainMenuScene()
	{
		LoadScene(StaticDatabase.MainMenuScene);
	}

	private void OnLevelWasLoaded()
	{
		if (this != instance)
			return;

		// currentScene was already switched in FixedUpdate, so after the intermediate scene this
		// loads the target. Only the target's arrival reaches the network manager and
		// PreReadyLoadedScene.
		if (Application.loadedLevelName == IntermediateSceneName)
			Application.LoadLevel(currentScene.SceneName);
		else
		{
			networkManager.SceneLoaded(currentScene);
			PreReadyLoadedScene();
		}
	}

	/// <summary>
	/// Hides the HUD, passes false to HideAndDisable for level scenes and true otherwise, and tells
	/// the level manager. PostReadyLoadedScene waits in FixedUpdate until all peers have loaded.
	/// </summary>
	private void PreReadyLoadedScene()
	{
		hudGui.Deactivate();
		var sceneHasUI = currentScene != null && currentScene.IsLevelScene;
		if (sceneHasUI)
			magicButtons.HideAndDisable(false);
		else
			magicButtons.HideAndDisable(true);

		levelManager.SceneLoaded(currentScene);
	}

	private void PostReadyLoadedScene()
	{
		var sceneHasUI = currentScene != null && currentScene.IsLevelScene;

		// Subscribers are notified before the level's wizard input or the menu state exists.
		if (SceneLoaded != null)
			SceneLoaded(currentScene);

		if (sceneHasUI)
		{
			CreateLevelSceneStuff();
			hudGui.Activate();
		}
		else
		{
			CreateMenuSceneStuff();
		}

		// Unpauses PauseableBehaviour before the state and music are set.
		HideLoadingScreen();

		// Set current state
		if (currentScene != null && currentScene.IsLevelScene)
			State = GlobalState.Level;
		else if (currentScene == StaticDatabase.WorldMapScene)
			State = GlobalState.WorldMap;
		else if (currentScene == StaticDatabase.MainMenuScene)
			State = GlobalState.MainMenu;
		else
			State = GlobalState.SceneTransition;
		// Plays the scene's default music with its fade time, or fades the current music out. With
		// a null scene the music is left untouched.
		if (currentScene != null && currentScene.DefaultMusic != null)
			SoundManager.PlayMusic(currentScene.DefaultMusic, currentScene.MusicFadeTime);
		else
			if (currentScene != null)
				SoundManager.StopMusic(currentScene.MusicFadeTime);
	}

	private void CreateLevelSceneStuff()
	{
		// Clears the cutscene and encounter sync points before the new level's objects use them.
		if (networkManager != null && networkManager.SyncPointOwner != null)
		{
			networkManager.SyncPointOwner.ClearSyncPoint(Cutscene.SyncPointId);
			networkManager.SyncPointOwner.ClearSyncPoint(EncounterArea.SyncPointId);
			networkManager.SyncPointOwner.ClearSyncPoint(EncounterArea.EndSyncPointId);
			networkManager.SyncPointOwner.ClearSyncPoint(BigCutscene.SyncPointId);
		}

		Camera.X = 0;

		// CameraFollow is read from the new wizard input; menu scenes clear both in
		// CreateMenuSceneStuff.
		wizardInput = factory.CreateWizardInput();
		cameraFollow = wizardInput.GetComponent<CameraFollow>();
	}

	private void CreateMenuSceneStuff()
	{
		wizardInput = null;
		cameraFollow = null;
	}

	/// <summary>
	/// Reached through the sceneSetupDone simple event registered in Awake, which FixedUpdate
	/// broadcasts once the server sees every wizard in place.
	/// </summary>
	private void OnSceneSetupDone(string data, NetworkMessageInfo info)
	{
		Debug.Log(LocalWizardIndex + " got scene start");
		haveAllFinishedSetup = true;

		if (SceneFinishedSetup != null)
		{
			SceneFinishedSetup(this.currentScene);
		}
	}

	private void Update()
	{
		// Back fires once per press; backPressed clears on key up.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (!backPressed)
				Back();

			backPressed = true;
		}


		if (Input.GetKeyUp(KeyCode.Escape))
		{
			backPressed = false;
		}

		// Dirty profile data is written every frame it is marked unsaved.
		if (localProfile.UnsavedChanges)
			localProfile.Save();
	}

	private void FixedUpdate()
	{
		// Simulate NAT punchthrough add failure
		if (hack_NATPunchthroughFailed)
		{
			networkManager.OnFailedToConnect(NetworkConnectionError.NATPunchthroughFailed);
			hack_NATPunchthroughFailed = false;
		}

		// Completes a transition once every peer has the level: runs PostReadyLoadedScene, then
		// queued notifications, then clears the flags that block Back and new notifications.
		if (waitingForAllToLoad && networkManager.HaveAllLoadedLevel)
		{
			PostReadyLoadedScene();

			foreach (SceneLoadedEvent e in sceneLoadNotifications)
				e(currentScene);

			sceneLoadNotifications.Clear();
			waitingForAllToLoad = false;
			changingLevel = false;

			if (SceneFinishedSetup != null)
			{
				// Sometimes the server can be stopped when using the WorldMap
				// and we end up calling SceneFinishedSetup with null currentScene
				// causing crashes.
				if (currentScene != null)
				{
					// Non-level scenes finish setup here. haveAllFinishedSetup is set only inside
					// this block, so with no SceneFinishedSetup subscribers it stays false. Level
					// scenes wait for sceneSetupDone instead.
					if (!currentScene.IsLevelScene)
					{
						SceneFinishedSetup(this.currentScene);
						haveAllFinishedSetup = true;
					}
				}
			}
		}

		// Server or single player only: a level counts as set up once every used wizard slot is
		// filled. Slot 0 is always needed, and other slots are needed when GetProfile returns a
		// profile. With profiles at 0 and 2, wizards[2] still null keeps it waiting. Setting the
		// flag stops the event being sent again.
		if (!haveAllFinishedSetup && networkManager.IsServerOrSingle)
		{
			if (currentScene != null)
			{
				if (currentScene.IsLevelScene && networkManager.HaveAllLoadedLevel)
				{
					bool allWizardsLoaded = true;

					for (int wizardIndex = 0; wizardIndex < wizards.Length; wizardIndex++)
					{
						if (wizardIndex == 0 || GetProfile(wizardIndex) != null)
						{
							if (wizards[wizardIndex] == null)
							{
								allWizardsLoaded = false;
								break;
							}
						}
					}

					if (allWizardsLoaded)
					{
						networkManager.SendSimpleEvent("sceneSetupDone", string.Empty);
						haveAllFinishedSetup = true;
					}
				}
			}
		}

		// Starts the queued transition. InvokeChangingScene must see the old currentScene and the
		// new nextScene before the swap. The loading screen's animation then leads to
		// OnLoadScreenDone and the actual load.
		if (nextScene)
		{
			InvokeChangingScene();
			currentScene = nextScene;
			nextScene = null;

			if (currentScene.IsLevelScene)
				InputManager.CurrentLayer = InputLayers.LevelScenes;
			else
				InputManager.CurrentLayer = InputLayers.Map;

			waitingForAllToLoad = true;
			ShowLoadingScreen(shouldFade);
		}

		// Ticks the network layers each fixed step; inside FixedUpdate, Unity's Time.deltaTime
		// returns the fixed step length.
		magickaPeer.Tick();
		playerAccount.Tick();
		networkHost.Tick(Time.deltaTime);
		networkClient.Tick(Time.deltaTime);
	}

	private static void OnLoadScreenDone(bool playedIn)
	{
		// true means the loading screen has finished playing in: the scene is hidden, coroutines
		// tick once, sounds stop, setup is reset and the intermediate scene loads. false, passed
		// by HideLoadingScreen when no screen exists, does nothing.
		if (playedIn)
		{
			instance.guiRoot.HideScene(); // force level unload
			instance.changingLevel = true;
			CoroutineManager.Tick();
			instance.soundManager.StopAllSounds();
			instance.haveAllFinishedSetup = false;
			Application.LoadLevel(IntermediateSceneName);
		}
	}

	private void ShowLoadingScreen(bool withFade = false)
	{
		// The loading screen is attached on first use and then reused; its animation callback
		// drives OnLoadScreenDone.
		if (!loadingScreenGui)
		{
			loadingScreenGui = guiRoot.AttachPrefab(_loadingScreenGuiPrefab, GUIRoot.Anchor.Center);
			loadingScreenGui.OnAnimationDone = OnLoadScreenDone;
		}

		// Activate receives the inverse of withFade. Gameplay pauses until HideLoadingScreen runs.
		loadingScreenGui.Activate(!withFade);
		PauseableBehaviour.Paused = true;
	}

	private void HideLoadingScreen()
	{
		PauseableBehaviour.Paused = false;

		if (loadingScreenGui)
			loadingScreenGui.Deactivate();
		else
			OnLoadScreenDone(false);

		instance.guiRoot.ShowScene();
	}

	public static void NotifyWhenSceneHaveLoaded(SceneLoadedEvent target)
	{
		if (target == null)
			throw new ArgumentNullException("target", "target is null.");

		// During a transition the callback waits in the queue that FixedUpdate runs once all peers
		// have loaded; otherwise it runs now with the current scene.
		if (instance.waitingForAllToLoad)
			instance.sceneLoadNotifications.Add(target);
		else
			target(instance.currentScene);
	}

	private void InvokeChangingScene()
	{
		// Empties every wizard slot so wizards from the old scene are not returned once the new
		// one loads; they register again through AddWizard.
		for (int i = 0; i < wizards.Length; i++)
			wizards[i] = null;

		networkManager.ChangingScene(currentScene, nextScene);
		EncounterArea.RemoveEncounterReferences();

		if (ChangingScene != null)
		{
			ChangingScene (currentScene, nextScene);
		}
	}

	public static IPeerProfile GetProfile(int index)
	{
		return NetworkManager.GetProfile(index);
	}

	public static IWizard GetLocalWizard()
	{
		// Without a network user id the local player is taken to be slot 0.
		if (NetworkManager.LocalUserId == null)
			return instance.wizards[0];

		return instance.wizards[NetworkManager.LocalUserId.Index];
	}

	public static IWizard GetServerWizard()
	{
		return instance.wizards[0];
	}

	public static IWizard GetWizard(NetworkUserId playerId)
	{
		// An index outside 0 to 3 throws IndexOutOfRangeException.
		return instance.wizards[playerId.Index];
	}

	public static IWizard GetWizard(int index)
	{
		return instance.wizards[index];
	}

	public static IWizard GetClosestWizard(WorldPosition P, bool mustBeAlive = true)
	{
		IWizard closest = null;
		float minDist = float.PositiveInfinity;
		foreach (IWizard wiz in instance.wizards)
		{
			if (wiz == null)
				continue;

			if (mustBeAlive && wiz.IsDead)
				continue;

			// Squared distance gives the same ordering as distance without a square root.
			float d = WorldPosition.DistanceSquared(P, wiz.Position);
			if (d < minDist)
			{
				closest = wiz;
				minDist = d;
			}
		}

		// If no living wizard exists, it searches again counting dead ones. The second call has
		// mustBeAlive false, so it recurses at most once and returns null when every slot is
		// empty.
		if (mustBeAlive && closest == null)
			return GetClosestWizard(P, false);

		return closest;
	}

	public static void AddWizard(IWizard p)
	{
		// Replaces whatever is in the wizard's slot; p.Index must be 0 to 3.
		instance.wizards[p.Index] = p;
	}

	public static void RemoveWizard(int index)
	{
		instance.wizards[index] = null;
	}

	public static void SetStartAtEncounter(int id)
	{
		instance.startAtEncounter = id;
	}

	public static void DisableStartAtEncounter()
	{
		instance.startAtEncounter = -1;
	}

	private void AddLogListener()
	{
		// The callback is registered in every build so the debug panel and the NAT error flag
		// work; the log file is opened only outside release builds.
		Application.RegisterLogCallback(LogCallback);
		if (!ReleaseBuild)
		{
			logListener = LogListener.Register();
		}
	}

	private void LogCallback(string condition, string stackTrace, LogType type)
	{
		if (logListener != null)
		{
			logListener.Log(condition, stackTrace, type);
		}
		// Plain Log messages are not shown. Errors map to Error, exceptions and asserts to
		// Exception, and anything else to Warning.
		if (debugMsgGui != null && type != LogType.Log)
		{
			DebugMsgGui.MsgMode msgMode = DebugMsgGui.MsgMode.Warning;
			if (type == LogType.Error)
			{
				msgMode = DebugMsgGui.MsgMode.Error;
			}
			else if (type == LogType.Exception || type == LogType.Assert)
			{
				msgMode = DebugMsgGui.MsgMode.Exception;
			}
			System.DateTime now = System.DateTime.Now;
			string time = string.Format("{0:00}:{1:00}:{2:00}.{3:000}: ", now.Hour, now.Minute, now.Second,
				now.Millisecond);
			debugMsgGui.ShowMessage(time + condition, msgMode);
		}

		// Simulate NATpunchthrough construction error
		if (type == LogType.Error)
		{
			// A matching error sets the flag, and FixedUpdate reports it to the network manager on
			// its next step.
			if (condition.StartsWith("Receiving NAT punchthrough attempt from target",
				StringComparison.Ordinal))
				hack_NATPunchthroughFailed = true;
		}
	}

	public static void DumpCurrentLogToMail(string message, string addMail = null)
	{
		// Needs logListener, which is null in release builds or when the file failed to open. The
		// log file is rotated, and the old contents are mailed only when not empty, with any
		// message placed before a separator line.
		string logContent = instance.logListener.DumpAndReOpen();

		if (!string.IsNullOrEmpty(logContent))
		{
			if (string.IsNullOrEmpty(message))
				instance.magickaPeer.DebugEmail(logContent, addMail);
			else
				instance.magickaPeer.DebugEmail(message + "\n\n------\n\n" + logContent, addMail);

			Debug.Log("Dumped current log");
		}
	}

	/// <summary>
	/// Reads any log file by path; a read failure is logged and nothing is sent. The "Dumped log"
	/// line is written even when nothing was mailed.
	/// </summary>
	public static void DumpLogToMail(string logfile, string message, string addMail = null)
	{
		string logContent = string.Empty;
		try
		{
			logContent = File.ReadAllText(logfile);
		}
		catch (Exception e)
		{
			Debug.LogError("Error reading log file: " + e.Message);
		}

		if (!string.IsNullOrEmpty(logContent))
		{
			if (string.IsNullOrEmpty(message))
				instance.magickaPeer.DebugEmail(logContent, addMail);
			else
				instance.magickaPeer.DebugEmail(message + "\n\n------\n\n" + logContent, addMail);
		}

		Debug.Log("Dumped log " + logfile);
	}

	#endregion

	#endregion
}
