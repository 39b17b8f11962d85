using UnityEngine;
using System;

/// <summary>
/// Gui to enter a name filter.
/// </summary>
public class FilterNameGui : MonoBehaviour
{
    public delegate void NameEntered(string text);

    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private UIInput _input;

    private NameEntered onNameEntered;
    
    /// <summary>
    /// Invoked when the GameObject is destroyed. Pops "back back" gui stack.
    /// </summary>
    private void OnDestroy()
    {
        Services.PopBackAction(Deactivate);
    }

    /// <summary>
    /// OnChange for input text field.
    /// </summary>
    private void GUI_InputUpdated()
    {
        Deactivate();
    }

    /// <summary>
    /// Activates this instance. Sets up a callback to call with the entered name once the window is deactivated.
    /// </summary>
    /// <param name="callback">The callback to call with the entered name once the window is deactivated.</param>
    public void Activate(NameEntered callback)
    {
        if (onNameEntered != null)
        {
            Debug.LogError("Sent two callbacks to enter name gui");
        }
        else
        {
            onNameEntered = callback;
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

        var newName = _input.text.Trim();

        onNameEntered(newName);
        onNameEntered = null;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is active.
    /// </summary>
    public bool Active
    {
        get { return _window.Visible; }
    }
}
