/*
 * Pop-up menu of player actions (add as friend, kick, ban), placed under a clicked lobby preview.
 * Show stores the preview, moves the panel below it and clears the three checkboxes. Do applies
 * each checked action to that preview's player and then hides the panel, while the cancel paths
 * only hide it. Show must run before Do, because Do reads the stored preview.
 */
using System;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

public class TavernLobbyPlayerAction : MonoBehaviour
{
    [SerializeField]
    private UICheckbox _addAsFriendCheckbox;

    [SerializeField]
    private UICheckbox _kickCheckbox;

    [SerializeField]
    private UICheckbox _banCheckbox;

    private TavernLobbyPreview currentPreview;

    /// <summary>
    /// Runs on the first enabled frame only: it hides the menu and disables itself, and Show never
    /// re-enables it, so later menus stay open.
    /// </summary>
    private void Update()
    {
        Hide();
        this.enabled = false;
    }

    public void Show(TavernLobbyPreview clickedPreview)
    {
        currentPreview = clickedPreview;
        NGUITools.SetActive(this.gameObject, true);

        Vector3 pos = clickedPreview.transform.position;
        pos.z = this.transform.position.z;
        // Takes the preview's world x and y but keeps this panel's own z depth.
        this.transform.position = pos;

        Vector3 ltPos = this.transform.localPosition;
        // Shifts down by half the preview's Size, which is its background's x scale; a Size of 80
        // moves the panel down 40 local units.
        ltPos.y -= clickedPreview.Size / 2.0f;
        this.transform.localPosition = ltPos;

        // Only the server may kick, so clients hide that checkbox, and Do checks IsServer again.
        if (!Services.NetworkManager.IsServer)
        {
            NGUITools.SetActive(_kickCheckbox.gameObject, false);
        }

        // With option on, NGUI ignores setting a checkbox to false, so option is turned off first.
        // Fade is set to zero so the boxes clear without animating. Both settings are then
        // restored, and all three boxes take the friend box's fade time.
        this._addAsFriendCheckbox.option = this._kickCheckbox.option = this._banCheckbox.option = false;
        float temp = _addAsFriendCheckbox.fadeDuration;
        this._addAsFriendCheckbox.fadeDuration = this._kickCheckbox.fadeDuration = this._banCheckbox.fadeDuration = 0;
        this._addAsFriendCheckbox.isChecked = this._kickCheckbox.isChecked = this._banCheckbox.isChecked = false;
        this._addAsFriendCheckbox.option = this._kickCheckbox.option = this._banCheckbox.option = true;
        this._addAsFriendCheckbox.fadeDuration = this._kickCheckbox.fadeDuration = this._banCheckbox.fadeDuration = temp;
    }

    private void OnClick()
    {
        Cancel();
    }

    private void GUI_DoPlayerAction()
    {
        Do();
    }

    private void GUI_CancelPlayerAction()
    {
        Cancel();
    }

    private void Do()
    {
        // The resolved buddy is used for the log name, friend list and blacklist, while the kick
        // looks up the user by the preview's slot index.
        IBuddy realBuddy = Utility.ReplaceWithFacebookBuddy(currentPreview.Buddy);

        if (this._addAsFriendCheckbox.isChecked)
        {
            Services.LocalProfile.AddToFriends(realBuddy);
        }

        if (this._kickCheckbox.isChecked && Services.NetworkManager.IsServer)
        {
            Debug.Log("Kicked " + realBuddy.Nick + "(" + realBuddy.Id + ")");
            Services.NetworkManager.DisconnectUser(Services.NetworkManager.GetUserId(currentPreview.Index).NetworkId, Error.YouHaveBeenKicked);
        }

        if (this._banCheckbox.isChecked)
        {
            Debug.Log("Ban");
            Services.LocalProfile.AddToBlacklist(realBuddy);
        }

        Hide();
    }

    private void Cancel()
    {
        Debug.Log("Cancel");
        Hide();
    }

    private void Hide()
    {
        NGUITools.SetActive(this.gameObject, false);
    }
}
