/*
 * Runs the tavern's multiplayer menu. On intro it shows the player's nick, tests the network and
 * sets the version label. Unless it was entered from Lobby or MultiplayerWaiting, it starts a
 * coroutine that looks up the last joined host and offers to rejoin it. Button handlers set Type,
 * which is public for other screens to read, and switch the tavern state. Child windows are
 * attached on first use and reused after that; OutroStarted deactivates any that are open, and
 * OnDestroy removes the NAT and name windows. NatHealth stores the reported NAT state and picks
 * the matching status sprite.
 */
using System.Collections;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

public class TavernMultiplayer : TavernScreen
{
	/// <summary>
	/// Previously is set only when the player accepts the rejoin prompt from FindPreviousGame.
	/// </summary>
	public enum MultiplayerType
	{
		QuickPlay = 0,
		CreateServer = 1,
		Previously = 2
	}

	[SerializeField]
	private UILabel _loggedInAsLabel;

	[SerializeField]
	private FoundGameGUI _foundGamePrefab;

	[SerializeField]
	private GUIRoot.Anchor _enterNameAnchor = GUIRoot.Anchor.Center;

	[SerializeField]
	private EnterNameGui _enterNamePrefab;

	[SerializeField]
	private TavernLobbyPreview _previewPrefab;

	[SerializeField]
	private Vector3 _previewPosition = new Vector3(174f, 263f, 0f);

	[SerializeField]
	private ItemShop _shopPrefab;

	[SerializeField]
	private NatMenuGui _natMenuPrefab;

	[SerializeField]
	private GUIRoot.Anchor _natMenuAnchor = GUIRoot.Anchor.Center;

	[SerializeField]
	private UISlicedSprite _natSymbol;

	[SerializeField]
	private GUIRoot.Anchor _facebookWindowAnchor = GUIRoot.Anchor.Center;

	[SerializeField]
	private FacebookWindowGUI _facebookWindowPrefab;

	[SerializeField]
	private GameObject _facebookNewFriendIcon;

	[SerializeField]
	private GameObject _newVersionExists;

	[SerializeField]
	private UILabel _newVersionLabel;

	private ItemShop shop;

	private TavernLobbyPreview preview;

	private FoundGameGUI foundGameGUI;

	private EnterNameGui enterName;

	private FacebookWindowGUI facebookWindow;

	private NatMenuGui natMenu;

	/// <summary>
	/// Stopped before a new search starts, so re-entering the screen does not leave an earlier
	/// search running alongside the new one.
	/// </summary>
	private Coroutines.ICoroutineID findPreviousCoroutine;

	/// <summary>
	/// Cleared once each search completes, then set to the first game the search returned, if there
	/// is one.
	/// </summary>
	private IMagickaHostData lastJoinedGame;

	private NATHealth natHealth;

	public IMagickaHostData LastJoinedGame
	{
		get
		{
			return lastJoinedGame;
		}
	}

	public override TavernState StateType
	{
		get
		{
			return TavernState.Multiplayer;
		}
	}

	public MultiplayerType Type { get; private set; }

	public override void Back()
	{
		Tavern.Close();
	}

	/// <summary>
	/// The int argument is ignored. The back button stays disabled until shop_OnDeactivate runs.
	/// </summary>
	private void preview_Clicked(int obj)
	{
		Tavern.BackButtonHardEnabled = false;
		shop = ItemShop.GetShop(_shopPrefab);
		shop.Activate(Services.LocalProfile.GetTotalShopInfo(), null);
		shop.OnDeactivate += shop_OnDeactivate;
	}

	/// <summary>
	/// Unsubscribes itself, so opening the shop again does not add a second handler.
	/// </summary>
	private void shop_OnDeactivate()
	{
		Tavern.BackButtonHardEnabled = true;
		preview.ShowPreview();
		shop.OnDeactivate -= shop_OnDeactivate;
	}

	/// <summary>
	/// The shop handler is detached here as well, because the screen can be destroyed while the
	/// shop is still open.
	/// </summary>
	private void OnDestroy()
	{
		if (shop != null)
		{
			shop.OnDeactivate -= shop_OnDeactivate;
		}
		if (natMenu != null)
		{
			UnityEngine.Object.Destroy(natMenu.gameObject);
		}
		if (enterName != null)
		{
			UnityEngine.Object.Destroy(enterName.gameObject);
		}
	}

	/// <summary>
	/// Attaches the prefab once and reuses it. OnEnterNameDeactivate refreshes the nick label after
	/// the name is entered.
	/// </summary>
	private void ShowEnterName()
	{
		if (enterName == null)
		{
			enterName = Services.GuiRoot.AttachPrefab(_enterNamePrefab, _enterNameAnchor);
		}
		enterName.Activate(OnEnterNameDeactivate);
	}

	/// <summary>
	/// When goDirectlyToFunction is true, the relogin handler runs right after activation, as if
	/// the player had pressed yes.
	/// </summary>
	private void ShowFacebookWindow(bool goDirectlyToFunction = false)
	{
		if (facebookWindow == null)
		{
			facebookWindow = Services.GuiRoot.AttachPrefab(_facebookWindowPrefab, _facebookWindowAnchor);
		}
		facebookWindow.Activate(_facebookNewFriendIcon, null);
		if (goDirectlyToFunction)
		{
			facebookWindow.GUI_YES_Relogin();
		}
	}

	private void OnEnterNameDeactivate()
	{
		_loggedInAsLabel.text = Services.LocalProfile.Buddy.Nick;
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		_loggedInAsLabel.text = Services.LocalProfile.Buddy.Nick;
		Services.NetworkManager.TestNetworkConnection();
		Show();
		_facebookNewFriendIcon.SetActiveRecursively(false);
		TextFetcher textFetcher = Services.TextFetcher;
		// On a version mismatch the label turns red and its collider is enabled so it can be
		// clicked. Otherwise the collider is disabled.
		if (Services.PlayerAccount.NewVersionExists)
		{
			_newVersionLabel.text = textFetcher.Fetch("VersionInfo_Wrong", Services.GameVersion);
			_newVersionLabel.color = Color.red;
			BoxCollider componentInChildren = _newVersionExists.GetComponentInChildren<BoxCollider>();
			if (componentInChildren != null)
			{
				componentInChildren.enabled = true;
			}
		}
		else
		{
			_newVersionLabel.text = textFetcher.Fetch("VersionInfo_Correct", Services.GameVersion);
			_newVersionLabel.color = Color.white;
			BoxCollider componentInChildren2 = _newVersionExists.GetComponentInChildren<BoxCollider>();
			if (componentInChildren2 != null)
			{
				componentInChildren2.enabled = false;
			}
		}
		_newVersionExists.SetActiveRecursively(true);
		// A null previousState also skips the search, as does arriving from Lobby or
		// MultiplayerWaiting.
		if (previousState != null && previousState.StateType != TavernState.Lobby && previousState.StateType != TavernState.MultiplayerWaiting)
		{
			Services.CoroutineManager.StopCoroutine(findPreviousCoroutine);
			findPreviousCoroutine = Services.CoroutineManager.StartCoroutine(FindPreviousGame());
		}
		if (Services.LocalProfile == null || string.IsNullOrEmpty(Services.LocalProfile.LastUsedNick))
		{
			ShowEnterName();
		}
		// Built once and kept for later intros. The wizard is nudged down 8 units inside the
		// preview.
		if (preview == null)
		{
			preview = (TavernLobbyPreview)Object.Instantiate(_previewPrefab);
			preview.Wizard.transform.localPosition += new Vector3(0f, -8f, 0f);
			preview.transform.parent = Root;
			preview.transform.localPosition = _previewPosition;
			preview.transform.localScale = new Vector3(1f, 1f, 1f);
			preview.Index = 0;
			preview.Clicked += preview_Clicked;
		}
		preview.ShowPreview();
		preview.ShowName(false);
	}

	/// <summary>
	/// Only windows that are currently active get deactivated.
	/// </summary>
	protected override void OutroStarted(TavernScreen nextState)
	{
		if (facebookWindow != null && facebookWindow.Active)
		{
			facebookWindow.Deactivate();
		}
		if (enterName != null && enterName.Active)
		{
			enterName.Deactivate();
		}
		if (natMenu != null && natMenu.Active)
		{
			natMenu.Deactivate();
		}
		if (shop != null)
		{
			shop.OnDeactivate -= shop_OnDeactivate;
		}
		base.OutroStarted(nextState);
	}

	private IEnumerator FindPreviousGame()
	{
		// The whole search is skipped when no previous host is recorded.
		if (Services.LocalProfile.LastJoinedHost != AccountId.Invalid)
		{
			IClient client = Services.NetworkClient;
			// Aborts whatever the shared client is doing before it starts a new search. It then
			// polls once per frame until the status is Done.
			client.Abort();
			client.SearchForGames(Services.LocalProfile.LastJoinedHost, Services.GameVersion);
			while (client.Status != ClientStatus.Done)
			{
				yield return null;
			}
			lastJoinedGame = null;
			if (client.Result == MagickaServer.Client.Result.Success)
			{
				if (client.Games.Count > 0)
				{
					lastJoinedGame = client.Games[0];
					if (lastJoinedGame != null)
					{
						if (foundGameGUI == null)
						{
							foundGameGUI = Services.GuiRoot.AttachPrefab(_foundGamePrefab, GUIRoot.Anchor.Center);
						}
						foundGameGUI.Activate(FoundGameCallback);
					}
				}
			}
			else
			{
				// An aborted search, such as one cut short by a later Abort call, ends quietly
				// with no message.
				if (client.Result == MagickaServer.Client.Result.Abort)
				{
					yield break;
				}
				// Logout and the switch to Login happen here, but the error message below is still
				// shown.
				if (client.Error == Error.AccountLoggedOut || client.Error == Error.AccountDeactivated)
				{
					Services.PlayerAccount.Logout();
					Tavern.ChangeTo(TavernState.Login);
				}
				// The tag uses the error's enum name, and the numeric code is passed in as an
				// insert. For example, AccountLoggedOut gives the tag
				// Network_Error_AccountLoggedOut.
				string tag = "Network_Error_" + client.Error;
				object[] insert = new object[1] { (int)client.Error };
				string message = Services.TextFetcher.Fetch(tag, insert);
				Services.MessageHandler.ShowMessage(message);
			}
		}
	}

	/// <summary>
	/// The prompt is dismissed whichever answer is given. Only yes records Previously and moves on.
	/// </summary>
	private void FoundGameCallback(bool yes)
	{
		if (yes)
		{
			Type = MultiplayerType.Previously;
			Tavern.ChangeTo(TavernState.JoinCreate);
		}
		foundGameGUI.Deactivate();
	}

	/// <summary>
	/// Switches to Login at once instead of waiting for the profile send. The callback later logs
	/// out and switches to Login again.
	/// </summary>
	public void GUI_Logout()
	{
		Services.ProfileClouder.TrySendProfile(15f, delegate
		{
			Services.PlayerAccount.Logout();
			Tavern.ChangeTo(TavernState.Login);
		});
		Tavern.ChangeTo(TavernState.Login);
	}

	private void GUI_Nat()
	{
		if (natMenu == null)
		{
			natMenu = Services.GuiRoot.AttachPrefab(_natMenuPrefab, _natMenuAnchor);
		}
		natMenu.Activate(this);
	}

	private void GUI_Facebook()
	{
	}

	private void GUI_QuickPlay()
	{
		Type = MultiplayerType.QuickPlay;
		Tavern.ChangeTo(TavernState.JoinCreate);
	}

	private void GUI_PlayWithFriends()
	{
		Tavern.ChangeTo(TavernState.PlayWithFriends);
	}

	private void GUI_ManageFriends()
	{
		Tavern.ChangeTo(TavernState.ManageFriends);
	}

	private void GUI_DEBUG_ForceServer()
	{
		Type = MultiplayerType.CreateServer;
		Tavern.ChangeTo(TavernState.JoinCreate);
	}

	private void GUI_CreateGame()
	{
		Type = MultiplayerType.CreateServer;
		Tavern.ChangeTo(TavernState.JoinCreate);
	}

	private new void GUI_Update()
	{
	}

	/// <summary>
	/// The sprite name is NATstatus followed by the enum member's name, so each NATHealth value
	/// needs a sprite named to match.
	/// </summary>
	public void NatHealth(NATHealth health)
	{
		natHealth = health;
		_natSymbol.spriteName = "NATstatus" + health.ToString();
	}

	public NATHealth GetNATHealth()
	{
		return natHealth;
	}
}
