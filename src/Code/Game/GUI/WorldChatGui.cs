/*
 * Shows world chat lines in a TextListGui and sends typed messages. Awake records the input's
 * starting text as the placeholder and subscribes GotChat to the network manager's chat event;
 * OnDestroy unsubscribes it. Submitted text is sent over the network when it is in use; otherwise
 * it is formatted and appended locally. Each displayed message gets a color prefix and a display
 * name. While HasLobbyUp is true, FixedUpdate keeps resetting the list's fade; once it is false,
 * the component disables itself.
 */
using System;
using UnityEngine;

public class WorldChatGui : MonoBehaviour
{
    [SerializeField]
    private UIInput _input;
    [SerializeField]
    private TextListGui _textList;
    [SerializeField]
    private string[] _chatColors;

    private string defaultText;
    private bool hasLobbyUp = false;

    public bool HasLobbyUp
    {
        get { return hasLobbyUp; }
        set
        {
            bool old = hasLobbyUp;
            hasLobbyUp = value;
            // Only a false-to-true change activates the list; setting false lets the next
            // FixedUpdate disable the component.
            if (value && old != value)
            {
                _textList.Activate();
                enabled = true;
            }
        }
    }

    public void EnableInput(bool enable)
    {
        _input.GetComponent<BoxCollider>().enabled = enable;
        // Hides or shows every child of the input as well as turning its collider off or on.
        for (int i = _input.transform.childCount - 1; i >= 0; i--)
        {
            NGUITools.SetActive(_input.transform.GetChild(i).gameObject, enable);
        }
    }

    private void AddText(string text)
    {
        _textList.AddText(text);
    }

    private string SetupMessage(string msg, NetworkUserId user)
    {
        string name = null;
        int colorIndex = 0;
        // _chatColors must have at least one entry; colorIndex only feeds the fallback name, not
        // the color.
        string color = _chatColors[0];
        if (user != null)
        {
            if (user.Profile != null)
            {
                if (user.Profile.Buddy != null)
                {
                    name = Utility.ReplaceWithFacebookBuddy(user.Profile.Buddy).Nick;
                    if (Utility.IsFacebookFriend(user.Profile.Buddy.Id.Id))
                    {
                        color = Utility.FacebookColorS;
                    }
                }
                else
                {
                    Debug.LogWarning("WorldChatGui.SetupMessage: The user's buddy is invalid");
                }
            }
            else
            {
                Debug.Log("WorldChatGui.SetupMessage: The user's profile is invalid!");
            }

            // Taken even when the profile or buddy is missing, so the fallback name below still
            // numbers the player.
            colorIndex = user.Index;
        }
        else
        {
            Debug.Log("WorldChatGui.SetupMessage: The user is invalid!!");
            name = "Secret wizard";
        }

        if (string.IsNullOrEmpty(name))
        {
            // Example: index 2 gives "Wizard 3".
            name = "Wizard " + (colorIndex + 1);
        }

        // "[-]" ends the color opened by the prefix, so only the name is colored.
        return color + name + ":[-] " + msg;
    }

    private void GUI_InputSubmit()
    {
        string text = _input.text;
        // Blank input and the untouched placeholder text are not sent.
        if (string.IsNullOrEmpty(text.Trim()) ||
            text == defaultText)
        {
            return;
        }

        // In network mode nothing is appended here.
        if (Services.NetworkManager.NetworkInUse)
        {
            Services.NetworkManager.SendChatMessage(text);
        }
        else
        {
            AddText(Services.NetworkManager.LocalUserId != null ? SetupMessage(text, Services.NetworkManager.LocalUserId) : text);
        }

        // Clears and refocuses the field for the next message.
        _input.text = null;
        _input.Reselect();
    }

    private void GotChat(string msg, NetworkUserId user)
    {
        AddText(SetupMessage(msg, user));
    }

    private void Awake()
    {
        defaultText = _input.text;
        Services.NetworkManager.ChatMessageReceived += GotChat;
    }
    private void Start()
    {
    }
    private void OnDestroy()
    {
        Services.NetworkManager.ChatMessageReceived -= GotChat;
    }

    private void FixedUpdate()
    {
        if (hasLobbyUp)
        {
            _textList.ResetFade();
        }
        else
        {
            enabled = false;
        }
    }
}
