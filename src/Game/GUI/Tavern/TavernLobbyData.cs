/*
 * Builds and updates the lobby's four player previews and four matching slot-action widgets under
 * a given root, plus one player-action window under the GUI camera. Setup must run first, because
 * it allocates every array and object the other methods index. Previews show network users by
 * index, with index 0 always the server user. Slot actions are driven only on the server side;
 * choosing one writes Open, Friend or Closed into that index's player slot in NetworkManager.
 * Destroy releases everything Setup created.
 */
using System;
using System.Collections.Generic;

using MagickaServerUtil.Data;

using UnityEngine;

[Serializable]
public class TavernLobbyData
{
    [SerializeField]
    private TavernLobbyPreview _tavernLobbyPreviewPrefab;

    [SerializeField]
    private TavernLobbyPlayerAction _tavernLobbyPlayerActionPrefab;

    [SerializeField]
    private TavernLobbySlotAction _tavernLobbySlotActionPrefab;

    [SerializeField]
    private string _openSlotString;

    [SerializeField]
    private string _friendSlotString;

    [SerializeField]
    private string _closedSlotString;

    /// <summary>
    /// Indexed by network user index, 0 to 3, in step with slotActions.
    /// </summary>
    private TavernLobbyPreview[] playerPreviews;
    private TavernLobbyPlayerAction playerActionWindow;
    private List<TavernLobbySlotAction> slotActions = new List<TavernLobbySlotAction>();

    public void Setup(Transform rootTransform)
    {
        // The order must match the functions array below: index 0 opens the slot, 1 reserves it
        // for friends, 2 closes it.
        string[] strings = new string[]
        {
            _openSlotString,
            _friendSlotString,
            _closedSlotString
        };

        playerPreviews = new TavernLobbyPreview[4];

        for (int i = 0; i < playerPreviews.Length; i++)
        {
            TavernLobbyPreview preview = (TavernLobbyPreview)UnityEngine.Object.Instantiate(_tavernLobbyPreviewPrefab);
            preview.transform.parent = rootTransform;
            // Setting transform.parent keeps the world transform, so the prefab's local position
            // and scale are copied back after reparenting.
            preview.transform.localPosition = _tavernLobbyPreviewPrefab.transform.localPosition;
            preview.transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
            preview.Index = i;
            preview.Clicked += PreviewClicked;
            preview.HidePreview();
            playerPreviews[i] = preview;

            TavernLobbySlotAction slotAction = (TavernLobbySlotAction)UnityEngine.Object.Instantiate(_tavernLobbySlotActionPrefab);
            slotAction.transform.parent = rootTransform;
            slotAction.transform.localPosition = _tavernLobbySlotActionPrefab.transform.localPosition;
            slotAction.transform.localScale = _tavernLobbySlotActionPrefab.transform.localScale;

            // A copy of i per iteration. All lambdas capturing the loop variable itself would
            // share one variable and see 4 after the loop.
            int index = i;
            TavernLobbySlotAction.SelectFunc[] functions = new TavernLobbySlotAction.SelectFunc[]
            {
                () => SetSlotOpen(index),
                () => SetSlotFriend(index),
                () => SetSlotClosed(index)
            };

            slotAction.Setup(strings, functions);

            slotActions.Add(slotAction);
        }

        TavernLobbyPlayerAction prefab = Services.Factory.GetGuiPrefab<TavernLobbyPlayerAction>(_tavernLobbyPlayerActionPrefab);

        playerActionWindow = (TavernLobbyPlayerAction)UnityEngine.Object.Instantiate(prefab);
        // The window is parented under the GUI camera rather than rootTransform.
        playerActionWindow.transform.parent = Services.GuiRoot.GuiCamera.transform;
        playerActionWindow.transform.localPosition = prefab.transform.position;
        playerActionWindow.transform.localScale = prefab.transform.localScale;
    }

    /// <summary>
    /// Each object is null-checked so ones already destroyed are skipped. playerPreviews is
    /// allocated only in Setup, so this needs Setup to have run.
    /// </summary>
    public void Destroy()
    {
        foreach (TavernLobbyPreview tavernLobbyPlayerPreview in playerPreviews)
        {
            if (tavernLobbyPlayerPreview != null)
            {
                UnityEngine.Object.Destroy(tavernLobbyPlayerPreview.gameObject);
            }
        }

        foreach (TavernLobbySlotAction ts in this.slotActions)
        {
            if (ts != null)
            {
                UnityEngine.Object.Destroy(ts.gameObject);
            }
        }

        if (playerActionWindow != null)
        {
            UnityEngine.Object.Destroy(playerActionWindow.gameObject);
        }
    }

    /// <summary>
    /// Slot 0 shows the server user or is hidden. Each later slot shows the local user if it is the
    /// local index, otherwise whatever GetUserId returns, hidden when null. For example, with local
    /// index 2, slots 1 and 3 are looked up and slot 2 shows the local user. If LocalUserId is
    /// null, slots 1 to 3 are left unchanged.
    /// </summary>
    public void ShowCurrentProfiles()
    {
        if (Services.NetworkManager.ServerUserId != null)
        {
            this.playerPreviews[0].ShowPreview(Services.NetworkManager.ServerUserId);
        }
        else
        {
            this.playerPreviews[0].HidePreview();
        }

        for (int i = 1; i < this.playerPreviews.Length; i++)
        {
            if (Services.NetworkManager.LocalUserId != null && i != Services.NetworkManager.LocalUserId.Index)
            {
                NetworkUserId id = Services.NetworkManager.GetUserId(i);
                if (id == null)
                {
                    this.playerPreviews[i].HidePreview();
                }
                else
                {
                    this.playerPreviews[i].ShowPreview(id);
                }
            }
            else if (Services.NetworkManager.LocalUserId != null)
            {
                this.playerPreviews[i].ShowPreview(Services.NetworkManager.LocalUserId);
            }
        }
    }

    /// <summary>
    /// Index 0 reads ServerUserId and other indices read GetUserId. Either value is passed to
    /// ShowPreview without a null check.
    /// </summary>
    public void UpdatePreview(int index)
    {
        if (index == 0)
        {
            this.playerPreviews[index].ShowPreview(Services.NetworkManager.ServerUserId);
        }
        else
        {
            this.playerPreviews[index].ShowPreview(Services.NetworkManager.GetUserId(index));
        }
    }

    /// <summary>
    /// Any state other than Open or Friend maps to the closed label.
    /// </summary>
    private string GetStringForSlot(PlayerSlot slot)
    {
        if (slot.State == SlotState.Open)
        {
            return this._openSlotString;
        }
        if (slot.State == SlotState.Friend)
        {
            return this._friendSlotString;
        }
        return this._closedSlotString;
    }

    private void SetSlotFriend(int slot)
    {
        Services.NetworkManager.GetPlayerSlot(slot).SetState(SlotState.Friend);
        Debug.Log("slot " + slot + " is friend");
    }

    private void SetSlotClosed(int slot)
    {
        Services.NetworkManager.GetPlayerSlot(slot).SetState(SlotState.Closed);
        Debug.Log("slot " + slot + " is closed");
    }

    private void SetSlotOpen(int slot)
    {
        Services.NetworkManager.GetPlayerSlot(slot).SetState(SlotState.Open);
        Debug.Log("slot " + slot + " is open");
    }

    /// <summary>
    /// Clicking the local player's own preview opens nothing. LocalUserId must be set when any
    /// preview is clicked.
    /// </summary>
    private void PreviewClicked(int previewIndex)
    {
        if (previewIndex != Services.NetworkManager.LocalUserId.Index)
        {
            this.playerActionWindow.Show(this.playerPreviews[previewIndex]);
        }
    }

    public void Hide()
    {
        foreach (TavernLobbyPreview r in this.playerPreviews)
        {
            r.HidePreview();
        }
        foreach (TavernLobbySlotAction r in this.slotActions)
        {
            r.Hide();
        }
    }

    /// <summary>
    /// The server re-enables the freed slot's action, labelled with that slot's current state, so
    /// the host can change it.
    /// </summary>
    public void UserDisconnected(NetworkUserId user)
    {
        this.playerPreviews[user.Index].HidePreview();
        if (Services.NetworkManager.IsServer)
        {
            this.slotActions[user.Index].Activate(GetStringForSlot(Services.NetworkManager.GetPlayerSlot(user.Index)));
        }
    }

    public void UserConnected(NetworkUserId user)
    {
        this.playerPreviews[user.Index].ShowPreview(user);
        if (Services.NetworkManager.IsServer)
        {
            // An occupied slot cannot be reconfigured, so its action is hidden.
            this.slotActions[user.Index].Hide();
        }
    }

    public void UserSlotReserved(MagickaServer.Client.Interfaces.IBuddy reservedFor, int slotIndex)
    {
        // Only stores the buddy on the preview; no redraw is triggered here.
        this.playerPreviews[slotIndex].Buddy = reservedFor;
    }

    public void HideSlotActions()
    {
        this.slotActions.ForEach(delegate(TavernLobbySlotAction sa)
        {
            sa.Hide();
        });
    }

    /// <summary>
    /// Does nothing off the server. Slot 0 is the host's own and is always hidden. Empty slots show
    /// their state label, and occupied ones are hidden.
    /// </summary>
    public void ActivateSlotActions()
    {
        if (Services.NetworkManager.IsServer)
        {
            this.slotActions[0].Hide();
            for (int i = 1; i < this.slotActions.Count; i++)
            {
                NetworkUserId id = Services.NetworkManager.GetUserId(i);
                if (id == null)
                {
                    PlayerSlot playerSlot = Services.NetworkManager.GetPlayerSlot(i);
                    string stringForSlot = GetStringForSlot(playerSlot);
                    this.slotActions[i].Activate(stringForSlot);
                }
                else
                {
                    this.slotActions[i].Hide();
                }
            }
        }
    }

    public TavernLobbyPreview[] GetPlayerPreviews()
    {
        // Returns the internal array itself, so changes made by callers affect this object.
        return this.playerPreviews;
    }

    public List<TavernLobbySlotAction> GetSlotActions()
    {
        return this.slotActions;
    }
}
