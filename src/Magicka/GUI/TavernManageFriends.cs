/*
 * Runs the friends screen, where buddy items are dragged between the friend list, the block list,
 * a trash can and a block button. Only one of the friend and block lists is visible at a time;
 * showingBlacklist tracks which one, and each drop goes to the visible list. Toggling the view
 * also swaps the handler on the block button, so it always moves items into the list that is
 * hidden. Changes are written to the local profile as they happen, and UpdateLists reloads all
 * three lists from it.
 */
using UnityEngine;

public class TavernManageFriends : TavernScreen
{
	[SerializeField]
	private TavernUserList _friendList;

	[SerializeField]
	private TavernUserList _blackList;

	[SerializeField]
	private TavernUserList _recentList;

	[SerializeField]
	private UISlicedSprite _blockedIcon;

	[SerializeField]
	private TavernDropButton _blockedDropButton;

	[SerializeField]
	private UILabel _blockedLabel;

	[SerializeField]
	private TavernDropButton _trashCanDropButton;

	[SerializeField]
	private FacebookWindowGUI _facebookWindowPrefab;

	[SerializeField]
	private GUIRoot.Anchor _facebookWindowAnchor = GUIRoot.Anchor.Center;

	private FacebookWindowGUI facebookWindow;

	private TavernState returnState;

	private bool showingBlacklist;

	public override TavernState StateType { get { return TavernState.ManageFriends; } }

	private void Awake()
	{
		_friendList.OnItemDropped += DropOnFriends;
		_blackList.OnItemDropped += DropOnFriends;
		_trashCanDropButton.OnItemDropped += RemoveUser;
		_blockedDropButton.OnItemDropped += MoveToBlacklist;
		Hide();
	}

	private void DropOnFriends(TavernUserListItem item)
	{
		// Both list drop events come here, so an item dropped on either list lands in the one
		// being shown.
		if (showingBlacklist)
		{
			_blackList.AddItem(item);
		}
		else
		{
			_friendList.AddItem(item);
		}
		if (item.Buddy != null)
		{
			if (showingBlacklist)
			{
				Services.LocalProfile.AddToBlacklist(item.Buddy);
			}
			else
			{
				Services.LocalProfile.AddToFriends(item.Buddy);
			}
		}
	}

	private void RemoveUser(TavernUserListItem item)
	{
		// Items with no buddy or a buddy who isn't a Facebook friend are deleted; Facebook friends
		// can't be deleted and are blocked instead, but only when the friend list is showing.
		if (item.Buddy == null || !item.Buddy.FacebookFriend)
		{
			GuiClickHoverScale componentInChildren = _trashCanDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
			if (componentInChildren != null)
			{
				componentInChildren.DoScale();
			}
			TavernUserList.RemoveItem(item);
			Services.LocalProfile.RemoveBuddy(item.Buddy);
		}
		else if (item.Buddy != null && item.Buddy.FacebookFriend && !showingBlacklist)
		{
			MoveToBlacklist(item);
		}
	}

	private void MoveToFriendlist(TavernUserListItem item)
	{
		GuiClickHoverScale componentInChildren = _blockedDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
		if (componentInChildren != null)
		{
			componentInChildren.DoScale();
		}
		_friendList.AddItem(item);
		if (item.Buddy != null)
		{
			Services.LocalProfile.AddToFriends(item.Buddy);
		}
	}

	private void MoveToBlacklist(TavernUserListItem item)
	{
		GuiClickHoverScale componentInChildren = _blockedDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
		if (componentInChildren != null)
		{
			componentInChildren.DoScale();
		}
		_blackList.AddItem(item);
		if (item.Buddy != null)
		{
			Services.LocalProfile.AddToBlacklist(item.Buddy);
		}
	}

	private void GUI_Blocked()
	{
		// In block-list view the button label names the friend list, since the button then moves
		// items back there.
		showingBlacklist = !showingBlacklist;
		if (showingBlacklist)
		{
			_blockedIcon.spriteName = "friendFriend";
			global::Tavern.OverrideHeaderText(Services.TextFetcher.Fetch("Tavern_Blocklist_Header"));
			NGUITools.SetActive(_blackList.gameObject, true);
			NGUITools.SetActive(_friendList.gameObject, false);
			_blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_FriendList");
			// The old handler is removed before the new one is added so the button fires exactly
			// one move per drop.
			_blockedDropButton.OnItemDropped -= MoveToBlacklist;
			_blockedDropButton.OnItemDropped += MoveToFriendlist;
		}
		else
		{
			_blockedIcon.spriteName = "blockFriend";
			global::Tavern.OverrideHeaderText(Services.TextFetcher.Fetch("Tavern_Preferences_Header"));
			NGUITools.SetActive(_blackList.gameObject, false);
			NGUITools.SetActive(_friendList.gameObject, true);
			_blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_BlockedList");
			_blockedDropButton.OnItemDropped -= MoveToFriendlist;
			_blockedDropButton.OnItemDropped += MoveToBlacklist;
		}
		UIDragPanelContents[] componentsInChildren = base.gameObject.GetComponentsInChildren<UIDragPanelContents>();
		foreach (UIDragPanelContents uIDragPanelContents in componentsInChildren)
		{
			uIDragPanelContents.OnPress(true);
		}
	}

	private void OnFacebookButton()
	{
		Services.LocalProfile.FacebookSettings = FacebookOption.OptIn;
		ShowFacebookWindow();
	}

	private void ShowFacebookWindow()
	{
		if (facebookWindow == null)
		{
			// Created once on first use and kept for later opens.
			facebookWindow = Services.GuiRoot.AttachPrefab(_facebookWindowPrefab, _facebookWindowAnchor);
		}
		// Closing the window reloads the lists so that friends brought in through Facebook show
		// up.
		facebookWindow.Activate(null, OnDeactivateFacebookWindow);
		facebookWindow.GUI_YES();
	}

	private void OnDeactivateFacebookWindow()
	{
		UpdateLists();
	}

	private void UpdateLists()
	{
		// The friend list gets the Facebook button callback, with the flag set true only while the
		// user hasn't opted in.
		_friendList.UpdateList(Services.LocalProfile.GetFriendlyBuddies(), Services.LocalProfile.FacebookSettings != FacebookOption.OptIn, OnFacebookButton);
		_blackList.UpdateList(Services.LocalProfile.GetBlacklistedBuddies(), false, null);
		_recentList.UpdateList(Services.LocalProfile.GetSavedBuddies(), false, null);
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		showingBlacklist = false;
		_blockedIcon.spriteName = "blockFriend";
		// Both handlers are removed first (removing one that isn't attached does nothing), so
		// exactly one MoveToBlacklist is attached whatever view was left last time.
		_blockedDropButton.OnItemDropped -= MoveToFriendlist;
		_blockedDropButton.OnItemDropped -= MoveToBlacklist;
		_blockedDropButton.OnItemDropped += MoveToBlacklist;
		UpdateLists();
		// Needs a non-null previous screen; Back returns to its state.
		returnState = previousState.StateType;
		_blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_BlockedList");
		UIDragPanelContents[] componentsInChildren = base.gameObject.GetComponentsInChildren<UIDragPanelContents>();
		foreach (UIDragPanelContents uIDragPanelContents in componentsInChildren)
		{
			UIDragPanelContents.DragEffect dragEffect = uIDragPanelContents.dragEffect;
			// The drag effect is turned off while the panels are pulled back within their bounds,
			// then put back.
			uIDragPanelContents.dragEffect = UIDragPanelContents.DragEffect.None;
			uIDragPanelContents.RestrictWithinBounds(false);
			uIDragPanelContents.dragEffect = dragEffect;
		}
		Show();
		NGUITools.SetActive(_blackList.gameObject, false);
		NGUITools.SetActive(_friendList.gameObject, true);
	}

	public override void Back()
	{
		Tavern.ChangeTo(returnState);
	}
}
