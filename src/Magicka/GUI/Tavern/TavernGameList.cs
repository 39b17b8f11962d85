using System;
using System.Collections.Generic;
using UnityEngine;
using MagickaServer;
using MagickaServer.Client.Interfaces;

/// <summary>
/// Builds the scrollable list of hosted games as items in _grid. UpdateList rebuilds it from
/// scratch: it can place the last joined host between two captions, then adds every host sorted by
/// name, or only hosts with open slots. Items report clicks through ItemActivated, which raises
/// GameSelected. The icon names come from the owning TavernPlayWithFriends.
/// </summary>
public class TavernGameList : MonoBehaviour, IComparer<IMagickaHostData>
{
    #region Inspector variables

    [SerializeField]
    TavernGameListItem _itemPrefab = null;
    [SerializeField]
    UIDragPanelContents _itemSeparatorPrefab = null;

    [SerializeField]
    TavernGameInfo _gameInfo = null;

    [SerializeField]
    UIGrid _grid = null;

    [SerializeField]
    UIDragPanelContents _panelDrag = null;

    [SerializeField]
    TavernPlayWithFriends _parent = null;

    #endregion

    #region Public events
    /// <summary>
    /// Event for when a game in the list is selected.
    /// </summary>
    public event Action<IBuddy> GameSelected;
    #endregion

    #region IComparer implementation

    /// <summary>
    /// Ordinal comparison that ignores case, so "alpha" sorts before "Beta".
    /// </summary>
    int IComparer<IMagickaHostData>.Compare(IMagickaHostData x, IMagickaHostData y)
    {
        return StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
    }

    #endregion

    #region Public properties
    public UIPanel Panel
    {
        get { return _panelDrag.panel; }
    }

    public string HostIcon
    {
        get { return _parent.HostIcon; }
    }

    public string FriendIcon
    {
        get { return _parent.FriendIcon; }
    }

    public string EmptyIcon
    {
        get { return _parent.EmptyIcon; }
    }

    public string BlacklistedIcon
    {
        get { return _parent.BlacklistedIcon; }
    }

    public string StrangerIcon
    {
        get { return _parent.StrangerIcon; }
    }

    public TavernGameInfo GameInfo
    {
        get { return _gameInfo; }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Drops all subscribers so that they are not kept referenced after the list is destroyed.
    /// </summary>
    void OnDestroy()
    {
        GameSelected = null;
    }

    internal void ItemActivated(IBuddy buddy)
    {
        if (GameSelected != null)
        {
            GameSelected(buddy);
        }
    }

    /// <summary>
    /// Detaching comes before Destroy because Unity defers destruction to the end of the frame.
    /// Without it childCount would not drop and the loop would never end.
    /// </summary>
    public void Clear()
    {
        while (_grid.transform.childCount > 0)
        {
            Transform t = _grid.transform.GetChild(0);

            t.parent = null;

            Destroy(t.gameObject);
        }

        _gameInfo.Clear();
    }

    /// <summary>
    /// Each row is named by a running counter. With a last joined host and three hosts, the names
    /// are "0" caption, "1" last host, "2" caption and "3" to "5" hosts. Without one, the hosts
    /// start at "0". The last joined host also appears again if it is in hosts.
    /// </summary>
    public void UpdateList(IMagickaHostData lastJoinedHost, IList<IMagickaHostData> hosts, bool showFreeOnly)
    {
        Clear();

        int itemCounter = 0;

        if (lastJoinedHost != null)
        {
            AddCaption("Tavern_PlayWithFriends_LastJoinedHostCaption", itemCounter++);

            AddItem(lastJoinedHost, itemCounter++);

            AddCaption("Tavern_PlayWithFriends_FriendsListCaption", itemCounter++);
        }

        // Sorts a copy, so the caller's list keeps its order.
        IMagickaHostData[] sortedHosts = new IMagickaHostData[hosts.Count];

        for (int i = 0; i < sortedHosts.Length; ++i)
        {
            sortedHosts[i] = hosts[i];
        }

        Array.Sort<IMagickaHostData>(sortedHosts, this);

        foreach (IMagickaHostData host in sortedHosts)
        {
            if (showFreeOnly)
            {
                // Four slots per game, so fewer than 4 peers means a free slot.
                if (host.PeerCount < 4) AddItem(host, itemCounter++);
            }
            else
            {
                AddItem(host, itemCounter++);
            }
        }

        // Runs only after every row exists, so the scroll position resets and the grid lays out
        // the full set.
        _panelDrag.ResetPosition();
        _grid.Reposition();
    }

    void AddCaption(string captionType, int itemNumber)
    {
        string caption = Services.TextFetcher.Fetch(captionType);

        UIDragPanelContents caption_item = (UIDragPanelContents)Instantiate(_itemSeparatorPrefab);
        caption_item.transform.parent = _grid.transform;
        // The local position is taken from the prefab's world position.
        caption_item.transform.localPosition = _itemSeparatorPrefab.transform.position;
        caption_item.transform.localScale = _itemSeparatorPrefab.transform.localScale;
        // Assigning the panel makes the caption scroll with the list.
        caption_item.panel = Panel;
        caption_item.name = itemNumber.ToString();

        UILabel label = caption_item.GetComponentInChildren<UILabel>();
        label.text = caption;
    }

    void AddItem(IMagickaHostData host, int itemNumber)
    {
        IBuddy buddy = host.GetHostBuddy(Logger.Instance);

        TavernGameListItem item = (TavernGameListItem)Instantiate(_itemPrefab);

        item.transform.parent = _grid.transform;
        item.transform.localPosition = _itemPrefab.transform.position;
        item.transform.localScale = _itemPrefab.transform.localScale;
        item.name = itemNumber.ToString();

        // A Facebook-friend host is shown by nick, wrapped in Utility.FacebookColorS and NGUI's
        // closing [-] colour tag. Other hosts are shown by host name.
        item.SetHost(this, buddy, Utility.IsFacebookFriend(buddy.Id.Id) ? Utility.FacebookColorS + buddy.Nick + "[-]" : host.Name);

        // Always fills four slots. Slots at or beyond PeerCount get null, so with PeerCount 2
        // slots 2 and 3 are empty.
        for (int i = 0; i < 4; ++i)
        {
            IBuddy playerBuddy = null;
            if (i < host.PeerCount)
            {
                playerBuddy = host.GetBuddy(i);
            }

            item.AddBuddy(i, playerBuddy);
        }
    }
    #endregion
}
