/*
 * Confirmation dialog for leaving to the multiplayer tavern: Yes sets the main menu to tavern mode
 * and loads it, and No closes the dialog. Activate plays the dialog in and registers Deactivate as
 * the back action.
 */
using UnityEngine;

public class QuitToMultiGui : MonoBehaviour
{
    [SerializeField]
    AnimationActivator _window;

    void OnDestroy()
    {
        Services.PopBackAction(Deactivate);
    }

    void GUI_MultiYes()
    {
        // Mode is set before loading so that the main menu opens on the tavern.
        MainMenuGui.Mode = MainMenuGui.ShowMode.Tavern;
        _window.PlayOut();
        Services.LoadMainMenuScene();
    }

    void GUI_MultiNo()
    {
        _window.PlayOut();
    }

    public void Activate()
    {
        _window.PlayIn();
        Services.PushBackAction(Deactivate);
    }

    public void Deactivate()
    {
        Services.PopBackAction(Deactivate);
        _window.PlayOut();
    }

    public bool Active
    {
        get { return _window.Visible; }
    }
}
