/*
 * Runs the tavern screen that searches the network client for games to join and lets the player
 * pick one. Every filter change (any, name, friends, free-slots checkmark) goes through
 * SearchForGame, which clears the current selection and list, stops the running search coroutine
 * and starts a new Search with the current Name and Friend values. Search polls the client each
 * frame until the request completes, then fills the game list or shows a no-games or error
 * message. Picking a game in the list sets BuddyToJoin and lights the join button, and joining
 * moves the tavern to the JoinCreate state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MagickaServer.Client;
using UnityEngine;

public class TavernPlayWithFriends : TavernScreen
{
	[SerializeField]
	private TavernGameList _friendGameList;

	[SerializeField]
	private GuiRotationIndicator _searchIndicator;

	[SerializeField]
	private UILabel _searchStatusLabel;

	[SerializeField]
	private UISprite _joinButtonSprite;

	[SerializeField]
	private string _joinButtonActivatedSprite;

	[SerializeField]
	private string _joinButtonDeactivatedSprite;

	[SerializeField]
	private UILabel _joinLabel;

	[SerializeField]
	private string _hostIcon;

	[SerializeField]
	private string _friendIcon;

	[SerializeField]
	private string _emptyIcon;

	[SerializeField]
	private string _blacklistedIcon;

	[SerializeField]
	private string _strangerIcon;

	[SerializeField]
	private UICheckbox _checkBoxName;

	[SerializeField]
	private UICheckbox _checkBoxFriend;

	[SerializeField]
	private FilterNameGui _filterNamePrefab;

	[SerializeField]
	private GUIRoot.Anchor _filterNameAnchor = GUIRoot.Anchor.Center;

	[SerializeField]
	private GameObject _checkMarkObject;

	private FilterNameGui filterName;

	/// <summary>
	/// Handle of the running Search coroutine, stopped before each new one starts so that only one
	/// search at a time updates the list and labels.
	/// </summary>
	private Coroutines.ICoroutineID searchCoroutine;

	public string HostIcon
	{
		get
		{
			return _hostIcon;
		}
	}

	public string FriendIcon
	{
		get
		{
			return _friendIcon;
		}
	}

	public string EmptyIcon
	{
		get
		{
			return _emptyIcon;
		}
	}

	public string BlacklistedIcon
	{
		get
		{
			return _blacklistedIcon;
		}
	}

	public string StrangerIcon
	{
		get
		{
			return _strangerIcon;
		}
	}

	public string Name { get; private set; }

	public bool Friend { get; private set; }

	public override TavernState StateType
	{
		get
		{
			return TavernState.PlayWithFriends;
		}
	}

	/// <summary>
	/// The visibility of the checkmark object is itself the free-slots filter state that Search
	/// passes to the game list.
	/// </summary>
	private bool Checkmark
	{
		get
		{
			return _checkMarkObject.active;
		}
		set
		{
			_checkMarkObject.active = value;
		}
	}

	public MagickaServer.Client.Interfaces.IBuddy BuddyToJoin { get; private set; }

	/// <summary>
	/// True whenever no game is selected, which includes right after every new search, since
	/// SearchForGame resets BuddyToJoin.
	/// </summary>
	public bool CreateNewGame
	{
		get
		{
			return BuddyToJoin == null;
		}
	}

	private void Awake()
	{
		// Paired with the unsubscribe in OnDestroy.
		_friendGameList.GameSelected += FriendsGameSelected;
		Hide();
		Friend = false;
		Name = null;
	}

	private void OnDestroy()
	{
		if (_friendGameList != null)
		{
			_friendGameList.GameSelected -= FriendsGameSelected;
		}
		if (filterName != null)
		{
			// The name filter is created through the GUI root instead of as part of this screen,
			// so it is destroyed here.
			UnityEngine.Object.Destroy(filterName.gameObject);
		}
	}

	public override void Back()
	{
		base.Tavern.ChangeTo(TavernState.Multiplayer);
	}

	private void GUI_FreeSlotsToggle()
	{
		// The list is rebuilt by a fresh search so that the new checkmark value reaches
		// UpdateList.
		Checkmark = !Checkmark;
		SearchForGame();
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		Show();
		// Each opening clears the checkmark and searches again; Name and Friend keep the values
		// left from the last visit, and only Awake resets them.
		Checkmark = false;
		SearchForGame();
	}

	protected override void OutroStarted(TavernScreen nextState)
	{
		if (filterName != null && filterName.Active)
		{
			filterName.Deactivate();
		}
	}

	private void SearchForGame()
	{
		BuddyToJoin = null;
		_joinButtonSprite.spriteName = _joinButtonDeactivatedSprite;
		_joinLabel.color = new Color(0.35f, 0.35f, 0.35f);
		_friendGameList.Clear();
		Services.CoroutineManager.StopCoroutine(searchCoroutine);
		searchCoroutine = Services.CoroutineManager.StartCoroutine(Search(Name, Friend));
	}

	private IEnumerator Search(string gameName, bool preferred)
	{
		MagickaServer.Client.Interfaces.IClient client = Services.NetworkClient;
		// Any earlier request is cancelled first; a search cancelled this way ends silently at the
		// Result.Abort check below.
		client.Abort();
		bool hasGameName = !string.IsNullOrEmpty(gameName);
		if (hasGameName)
		{
			gameName = gameName.Trim();
		}
		ClientStatus lastStatus = ClientStatus.Initialized;
		MagickaServer.Client.Interfaces.IMagickaHostData lastJoinedHost = null;
		// A non-empty name takes precedence over the Friend flag, and with neither the search
		// falls back to the player's region. The branch reads the Friend property, not the
		// parameter.
		if (hasGameName)
		{
			Debug.Log("Game search: " + gameName);
			client.SearchForGames(gameName, Services.GameVersion);
		}
		else if (Friend)
		{
			Debug.Log("Buddy search ");
			client.SearchForGames(new List<MagickaServer.Client.Interfaces.IBuddy>(Services.LocalProfile.GetFriendlyBuddies()), Services.GameVersion);
		}
		else
		{
			Debug.Log("Quick search ");
			client.SearchForGames(Services.GameSettings.GameRegion, Services.GameVersion);
		}
		lastStatus = client.Status;
		UpdateSearchLabel(client.Status);
		// Polled once per frame: the indicator rotates every frame, while the label is rebuilt
		// only when the status changes.
		while (client.Status != ClientStatus.RequestCompleted)
		{
			if (lastStatus != client.Status)
			{
				UpdateSearchLabel(client.Status);
			}
			lastStatus = client.Status;
			_searchIndicator.RotateIndicator();
			yield return null;
		}
		// With RequestCompleted this hides the indicator and label; the no-games branch below
		// turns the label back on with its own message.
		UpdateSearchLabel(client.Status);
		if (client.Result == MagickaServer.Client.Result.Success)
		{
			if (client.Games.Count == 0)
			{
				if (hasGameName)
				{
					_searchStatusLabel.text = Services.TextFetcher.Fetch("Tavern_PlayWithFriends_NoGamesFound", gameName);
				}
				else if (Friend)
				{
					_searchStatusLabel.text = Services.TextFetcher.Fetch("Tavern_PlayWithFriends_NoFriendGames");
				}
				else
				{
					_searchStatusLabel.text = Services.TextFetcher.Fetch("Tavern_PlayWithFriends_NoQuickPlayGames");
				}
				_searchStatusLabel.gameObject.active = true;
			}
			else
			{
				_friendGameList.UpdateList(lastJoinedHost, client.Games, Checkmark);
			}
		}
		else
		{
			if (client.Result == MagickaServer.Client.Result.Abort)
			{
				yield break;
			}
			// An authentication error logs the account out and returns to the login screen; the
			// error message is still shown afterwards.
			if (client.Error == MagickaServerUtil.Error.BadAuthTicket || client.Error == MagickaServerUtil.Error.AccountNotLoggedInToWAM)
			{
				Services.PlayerAccount.Logout();
				base.Tavern.ChangeTo(TavernState.Login);
			}
			// The text key is built from the error's enum name, for example
			// "Network_Error_BadAuthTicket", and the numeric code is passed as an argument.
			string message = Services.TextFetcher.Fetch("Network_Error_" + client.Error, (int)client.Error);
			Services.MessageHandler.ShowMessage(message);
		}
	}

	private void UpdateSearchLabel(ClientStatus status)
	{
		// Idle and finished states hide the indicator; every other status shows text keyed by its
		// name, such as "Network_ClientStatus_" plus the status.
		if (status == ClientStatus.RequestCompleted || status == ClientStatus.Initialized)
		{
			_searchIndicator.gameObject.active = false;
			_searchStatusLabel.gameObject.active = false;
			return;
		}
		_searchIndicator.gameObject.active = true;
		_searchStatusLabel.gameObject.active = true;
		_searchStatusLabel.text = Services.TextFetcher.Fetch("Network_ClientStatus_" + status);
	}

	private void FriendsGameSelected(MagickaServer.Client.Interfaces.IBuddy buddy)
	{
		// A null buddy deselects and greys the join button again.
		BuddyToJoin = buddy;
		if (BuddyToJoin != null)
		{
			_joinButtonSprite.spriteName = _joinButtonActivatedSprite;
			_joinLabel.color = new Color(1f, 1f, 1f);
		}
		else
		{
			_joinButtonSprite.spriteName = _joinButtonDeactivatedSprite;
			_joinLabel.color = new Color(0.35f, 0.35f, 0.35f);
		}
	}

	private void GUI_JoinGame()
	{
		// Does nothing until a game has been selected.
		if (BuddyToJoin != null)
		{
			Debug.Log("Joining buddy " + BuddyToJoin.Nick);
			base.Tavern.ChangeTo(TavernState.JoinCreate);
		}
	}

	private void GUI_Any()
	{
		Name = null;
		Friend = false;
		SearchForGame();
	}

	private void GUI_Name()
	{
		// The filter popup is created once on first use and reused, with OnEnterName as its
		// callback each time it opens.
		if (filterName == null)
		{
			filterName = Services.GuiRoot.AttachPrefab(_filterNamePrefab, _filterNameAnchor);
		}
		filterName.Activate(OnEnterName);
		if (_checkBoxFriend != null)
		{
			_checkBoxFriend.Uncheck();
		}
	}

	private void OnEnterName(string text)
	{
		// Friend is left as it was, but a non-empty name wins in Search anyway.
		Name = text;
		SearchForGame();
	}

	private void GUI_Friend()
	{
		Name = null;
		Friend = true;
		SearchForGame();
		// Friend mode clears the name filter and unchecks the name checkbox to match.
		_checkBoxName.Uncheck();
	}
}
