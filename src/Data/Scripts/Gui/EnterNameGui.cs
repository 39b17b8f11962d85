using UnityEngine;
using System;

/// <summary>
/// Gui to enter name for your wizard when you KO CountessSpellweaver on Tutorial.
/// </summary>
public class EnterNameGui : MonoBehaviour
{
    private static readonly string[] DefaultNames = {
            "Wizard",
            "Wizzerd",
            "Mage",
            "Magician",
            "Dorf"
    };

    public delegate void OnDeactivate();

    [SerializeField]
    private AnimationActivator _window;
    [SerializeField]
    private UIInput _input;

    private OnDeactivate onDeactivate;
    
    /// <summary>
    /// Invoked when the GameObject is destroyed. Pops "back back" gui stack.
    /// </summary>
    private void OnDestroy()
    {
        Services.PopBackAction(Deactivate);
    }

    /// <summary>
    /// Used from Enter Name Gui prefab. OnChange for input text field.
    /// </summary>
    private void GUI_InputUpdated()
    {
        var nick = _input.text.Trim();

        if (string.IsNullOrEmpty(nick))
        {
            nick = DefaultNames[UnityEngine.Random.Range(0, DefaultNames.Length)];
        }

        if (!string.IsNullOrEmpty(nick))
        {
            Services.PlayerAccount.ChangeNick(nick);
            Services.LocalProfile.ChangeBuddyNick(nick);
            Deactivate();
        }
    }

    /// <summary>
    /// Activates this instance. Sets up a callback to call once the window is deactivated.
    /// </summary>
    /// <param name="callback">The callback to call once the window is deactivated.</param>
    public void Activate(OnDeactivate callback = null)
    {
        if (onDeactivate != null && callback != null && onDeactivate != callback)
        {
            Debug.LogError("Sent two callbacks to enter name gui");
        }
        else
        {
            onDeactivate = callback;
        }
        
        _window.PlayIn();
        _input.StartInput();
        Services.PushBackAction(Deactivate);
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    public void Deactivate()
    {
        _window.PlayOut();
        Services.PopBackAction(Deactivate);

        if (onDeactivate != null)
        {
            onDeactivate();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is active.
    /// </summary>
    public bool Active
    {
        get { return _window.Visible; }
    }
}
