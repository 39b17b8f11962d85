/*
 * Lobby overlay whose player previews live in an icon holder; opening the holder shows the slots
 * and tracks network users live. Awake builds the lobby data at the center anchor, attaches the
 * icon holder, and adds each preview as an icon with its slot action parented on it. The holder's
 * OnActivate drives HolderActivate. On open, it subscribes to NetworkManager and profile events,
 * refreshes the slots and registers DeactivateHolder as the back action; on close, it undoes both.
 * The event handlers only forward to _lobbyData.
 */
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class QuickLobbyGui : MonoBehaviour
{
    [SerializeField]
    GUIRoot.Anchor _iconHolderAnchor = GUIRoot.Anchor.Top;
    [SerializeField]
    IconHolderGui _iconHolder;
    [SerializeField]
    TavernLobbyData _lobbyData;

    IconHolderGui iconHolder;

    /// <summary>
    /// Guards against subscribing twice when the holder reports active again while already open.
    /// </summary>
    bool wasActive;

    void HolderActivate(bool active)
    {
        if (active)
        {
            if (!wasActive)
            {
                Services.NetworkManager.UserConnected += UserConnected;
                Services.NetworkManager.UserDisconnected += UserDisconnected;
                Services.NetworkManager.UserSlotReserved += UserSlotReserved;
                Services.LocalProfile.OnGlobalUpdate += ProfileChanged;

                wasActive = true;
            }

            // Hidden and then reactivated so that slot actions reflect the current state on each
            // open.
            _lobbyData.HideSlotActions();
            _lobbyData.ActivateSlotActions();
            _lobbyData.ShowCurrentProfiles();
            Services.PushBackAction(DeactivateHolder);
        }
        else
        {
            Services.NetworkManager.UserConnected -= UserConnected;
            Services.NetworkManager.UserDisconnected -= UserDisconnected;
            Services.NetworkManager.UserSlotReserved -= UserSlotReserved;
            Services.LocalProfile.OnGlobalUpdate -= ProfileChanged;

            wasActive = false;

            Services.PopBackAction(DeactivateHolder);
        }
    }

    void DeactivateHolder()
    {
        iconHolder.Hide();
    }

    void UserDisconnected(NetworkUserId user)
    {
        _lobbyData.UserDisconnected(user);
    }

    void UserSlotReserved(IBuddy reservedFor, int slotIndex)
    {
        _lobbyData.UserSlotReserved(reservedFor, slotIndex);
    }

    void UserConnected(NetworkUserId user)
    {
        _lobbyData.UserConnected(user);
    }

    void ProfileChanged(IProfile profile)
    {
        // Refreshes only the local wizard's preview; the changed profile argument is not used.
        _lobbyData.UpdatePreview(Services.LocalWizardIndex);
    }

    public void Activate(WorldChatGui chat)
    {
        iconHolder.SetChat(chat);
    }

    void Awake()
    {
        _lobbyData.Setup(Services.GuiRoot.TransformForAnchor(GUIRoot.Anchor.Center));
        iconHolder = Services.GuiRoot.AttachPrefab(_iconHolder, _iconHolderAnchor);

        TavernLobbyPreview[] previews = _lobbyData.GetPlayerPreviews();
        List<TavernLobbySlotAction> actions = _lobbyData.GetSlotActions();

        // Slot actions are matched to previews by index, so the action list needs at least as many
        // entries as there are previews.
        for (int i = 0; i < previews.Length; i++)
        {
            actions[i].transform.parent = previews[i].transform;
            // Centers the action on its preview.
            actions[i].transform.localPosition = Vector3.zero;

            iconHolder.AddIcon(previews[i].transform);
        }

        iconHolder.OnActivate += HolderActivate;

        wasActive = false;
    }

    void Start()
    {
        _lobbyData.ShowCurrentProfiles();
    }

    void OnDestroy()
    {
        Services.PopBackAction(DeactivateHolder);

        // Unsubscribes unconditionally, because the holder may still be open when this object is
        // destroyed.
        Services.NetworkManager.UserConnected -= UserConnected;
        Services.NetworkManager.UserDisconnected -= UserDisconnected;
        Services.NetworkManager.UserSlotReserved -= UserSlotReserved;
        Services.LocalProfile.OnGlobalUpdate -= ProfileChanged;

        if (iconHolder != null)
        {
            iconHolder.OnActivate -= HolderActivate;
            GameObject.Destroy(iconHolder.gameObject);
        }

        // _lobbyData is cleaned up last, after the holder that displayed its previews is gone.
        _lobbyData.Destroy();
    }
}
