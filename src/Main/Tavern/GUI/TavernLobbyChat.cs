/*
 * Shows lobby chat. Each incoming network chat message becomes one colored line with the sender's
 * nick and is added to a text list. Submitted input goes out through the network manager, and the
 * field then resets to a localized prompt. Awake subscribes to the chat event and OnDestroy
 * unsubscribes.
 */
using System;
using System.Text;
using UnityEngine;

public class TavernLobbyChat : MonoBehaviour
{
    [SerializeField]
    private UIInput _inputField;

    [SerializeField]
    private UITextList _textList;

    [SerializeField]
    private string[] _chatColors;

    private string defaultText;
    private StringBuilder builder;

    private void Awake()
    {
        // Localized prompt, put back into the field on Awake, Show, Hide and after each send.
        this.defaultText = Services.TextFetcher.Fetch("Tavern_Lobby_ChatInputDefault");
        this._inputField.text = this.defaultText;

        this.builder = new StringBuilder(300);

        Services.NetworkManager.ChatMessageReceived += new NetworkManager.ChatMessageDelegate(this.ChatMessageReceived);
    }

    private void OnDestroy()
    {
        // Delegate equality compares target and method, so a new instance still detaches the
        // handler added in Awake.
        Services.NetworkManager.ChatMessageReceived -= new NetworkManager.ChatMessageDelegate(this.ChatMessageReceived);
    }

    private void ChatMessageReceived(string message, NetworkUserId sender)
    {
        bool fFriend = Utility.IsFacebookFriend(sender.Profile.Buddy.Id.Id);

        this.builder.Length = 0;
        // Facebook friends get the shared Facebook color; everyone else gets the serialized color
        // at their slot index.
        this.builder.Append(fFriend ? Utility.FacebookColorS : this._chatColors[sender.Index]);

        string nick = Utility.ReplaceWithFacebookBuddy(sender.Profile.Buddy).Nick;
        if (string.IsNullOrEmpty(nick))
        {
            // Sender index 0 gives "Wizard 1", and index 3 gives "Wizard 4".
            nick = "Wizard " + (sender.Index + 1);
        }

        this.builder.Append(nick);
        // [-] closes the color tag, so only the nick and colon are colored, e.g. "Zed:[-] hi".
        this.builder.Append(":[-] ");
        this.builder.Append(message);
        this._textList.Add(this.builder.ToString());

        this.builder.Length = 0;
    }

    public void Show()
    {
        this._textList.Clear();
        this._inputField.text = this.defaultText;
    }

    public void Hide()
    {
        this._inputField.text = this.defaultText;
    }

    private void GUI_ChatSubmit()
    {
        string chatMsg = this._inputField.text;
        // Whitespace-only input is dropped and the field is left as is; other input is sent
        // untrimmed.
        if (string.IsNullOrEmpty(chatMsg.Trim()))
        {
            return;
        }

        Services.NetworkManager.SendChatMessage(chatMsg);
        this._inputField.text = this.defaultText;
    }
}
