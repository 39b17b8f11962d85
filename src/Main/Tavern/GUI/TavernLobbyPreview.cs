/*
 * One lobby slot: it shows a player's name label and wizard model and reports clicks by slot
 * index. Setting Index looks up that network user and fills the slot through ShowPreview, or hides
 * the model when the index is negative or has no user. The parameterless ShowPreview fills the
 * slot from the local profile instead, passing equip index 0. Setting Buddy writes the label, and
 * Active controls whether clicks raise Clicked.
 */
using System;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class TavernLobbyPreview : MonoBehaviour
{
    [SerializeField]
    private UISlicedSprite _background;

    [SerializeField]
    private UILabel _nameLabel;

    [SerializeField]
    private WizardPreview _wizardPreview;

    private int index;
    private IBuddy buddy;
    /// <summary>
    /// When this is false, the Buddy setter clears the label; ShowName switches it.
    /// </summary>
    private bool showName = true;

    public event Action<int> Clicked;

    public int Index
    {
        get
        {
            return index;
        }
        set
        {
            this.index = value;
            // A negative index marks an empty slot; Awake starts at -1.
            if (this.index >= 0)
            {
                NetworkUserId nui = Services.NetworkManager.GetUserId(this.index);
                if (nui != null)
                {
                    ShowPreview(nui);
                }
                else
                {
                    _wizardPreview.Hide();
                }
            }
            else
            {
                _wizardPreview.Hide();
            }
        }
    }

    public IBuddy Buddy
    {
        get
        {
            return this.buddy;
        }
        set
        {
            this.buddy = value;
            if (showName && (buddy != null))
            {
                string name = this.buddy.Nick;
                if (string.IsNullOrEmpty(name))
                {
                    // An empty nick falls back to the first 12 characters of the id's string form.
                    name = this.buddy.Id.Id.ToString().Substring(0, 12);
                }

                // Friends' names are wrapped in the shared color tag and closed with [-].
                this._nameLabel.text = (Utility.IsFacebookFriend(this.buddy.Id.Id)) ? Utility.FacebookColorS + name + "[-]" : name;

                if (!string.IsNullOrEmpty(name))
                {
                    this.Active = true;
                }

                this._nameLabel.gameObject.SetActiveRecursively(true);
            }
            else
            {
                // A null buddy or hidden names only clear the label and leave Active as it was;
                // HidePreview resets Active itself.
                this._nameLabel.text = string.Empty;
            }
        }
    }

    public WizardPreview Wizard
    {
        get
        {
            return this._wizardPreview;
        }
    }

    public float Size
    {
        get
        {
            return this._background.transform.localScale.x;
        }
    }

    public bool Active
    {
        get;
        private set;
    }

    public void ShowName(bool isTrue)
    {
        this.showName = isTrue;
        // Expects a buddy to be set already, since it reads the nick directly.
        if (isTrue)
        {
            this._nameLabel.gameObject.SetActiveRecursively(true);
            string name = this.buddy.Nick;
            if (string.IsNullOrEmpty(name))
            {
                name = this.buddy.Id.Id.ToString().Substring(0, 12);
            }

            this._nameLabel.text = (Utility.IsFacebookFriend(this.buddy.Id.Id)) ? Utility.FacebookColorS + name + "[-]" : name;
        }
        else
        {
            this._nameLabel.text = string.Empty;
            this._nameLabel.gameObject.SetActiveRecursively(false);
        }
    }

    private void Awake()
    {
        // Going through the setter hides the model at startup; the buddy field is cleared
        // directly, which skips the label logic.
        this.Index = -1;
        this.buddy = null;
    }

    public void ShowPreview(NetworkUserId userId)
    {
        this.Active = true;
        this.Buddy = Utility.ReplaceWithFacebookBuddy(userId.Profile.Buddy);
        // The user's slot index goes to ApplyEquips along with the equips.
        this._wizardPreview.ApplyEquips(userId.Profile.GetActiveEquips(), userId.Index, true);
    }

    public void ShowPreview()
    {         
        this.Active = true;
        this.Buddy = ((IPeerProfile)Services.LocalProfile).Buddy;
        this._wizardPreview.ApplyEquips(((IPeerProfile)Services.LocalProfile).GetActiveEquips(), 0, true);
    }

    public void HidePreview()
    {
        this.Active = false;
        this.Buddy = null;
        this._wizardPreview.Hide();
    }

    private void OnClick()
    {
        // Clicks do nothing on inactive slots or when nothing subscribes.
        if (this.Active && (this.Clicked != null))
        {
            this.Clicked(Index);
        }
    }
}
