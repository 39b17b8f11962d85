/*
 * A row in a tavern game list that shows a hosted game's name and one icon per player slot.
 * SetHost ties the row to its owning list and host, and it must run before AddBuddy or a click,
 * since both read those fields. AddBuddy picks each slot's icon from the player's relation to the
 * local profile. A click enables the component, and the next FixedUpdate, if the checkbox is
 * checked, reports the host to the list and refills its game info panel. FixedUpdate then disables
 * the component again.
 */
using UnityEngine;
using MagickaServer.Client.Interfaces;
public class TavernGameListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;

    [SerializeField]
    private UICheckbox _checkbox;

    [SerializeField]
    private UIDragPanelContents _dragPanel;

    [SerializeField]
    private UISprite[] _buddyIcons;

    private TavernGameList parent;
    private IBuddy hostBuddy;

    public void SetHost(TavernGameList parent, IBuddy buddy, string gameName)
    {
        this.parent = parent;
        hostBuddy = buddy;
        // Pointing the drag contents at the list's panel lets dragging this row scroll the shared
        // list.
        _dragPanel.panel = parent.Panel;
        _label.text = gameName;
    }

    public void AddBuddy(int index, IBuddy buddy)
    {
        if (buddy == null)
        {
            _buddyIcons[index].spriteName = parent.EmptyIcon;
        }
        else
        {
            IProfile localProfile = Services.LocalProfile;
            // The host check comes first, so a host who is also a friend still shows the host
            // icon.
            if (hostBuddy.Equals(buddy))
            {
                _buddyIcons[index].spriteName = parent.HostIcon;
            }
            else if (localProfile.IsFriend(buddy))
            {
                _buddyIcons[index].spriteName = parent.FriendIcon;
            }
            else if (localProfile.IsBlacklisted(buddy))
            {
                _buddyIcons[index].spriteName = parent.BlacklistedIcon;
            }
            else
            {
                _buddyIcons[index].spriteName = parent.StrangerIcon;
            }
        }
    }

    private void OnClick()
    {
        // Enabling the component lets FixedUpdate run once, because FixedUpdate disables it again
        // at its end.
        enabled = true;
    }

    private void FixedUpdate()
    {
        if (_checkbox.isChecked)
        {
            parent.ItemActivated(hostBuddy);
            parent.GameInfo.Clear();
            for (int i = 0; i < _buddyIcons.Length; i++)
            {
                bool isBuddy = false;
                string name = string.Empty;
                // Slots past the host's peer count keep an empty name and a false flag. For
                // example, with 2 peers and 4 icons, slots 2 and 3 show only their icon.
                if (i < hostBuddy.Host.PeerCount)
                {
                    isBuddy = Utility.IsFacebookFriend(hostBuddy.Host.GetPeerId(i).Id);
                    // The "[-]" closes the colour tag that the prefix opens, so only the friend's
                    // name is coloured.
                    name = isBuddy ? Utility.FacebookColorS + hostBuddy.Host.GetPeerName(i) + "[-]" : hostBuddy.Host.GetPeerName(i);
                }
                parent.GameInfo.ShowGameInfo(i, _buddyIcons[i].spriteName, name, isBuddy);
            }
        }
        enabled = false;
    }
}
