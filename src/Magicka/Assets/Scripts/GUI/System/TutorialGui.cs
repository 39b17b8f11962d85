/*
 * Shows a tutorial panel with a title and text given as config ids, along with previous, quit and
 * quit-confirm buttons. Each visible button registers a back action with Services, so the back
 * input runs the same handler as a click. Activate pops any of this panel's back actions, shows
 * the item and hides every button. ShowBackButton and GUI_ClickedQuit push actions that
 * GUI_ClickedPrevious and GUI_HideQuit pop. Quitting ends the owner's tutorial and loads the
 * current scene's next scene. Deactivate and OnDestroy pop all three actions so none outlives the
 * panel.
 */
using System;
using UnityEngine;

public class TutorialGui : MonoBehaviour
{
    public delegate void OnBackFunc();
    public event OnBackFunc OnBack;

    [SerializeField]
    private ConfigText _title;
    [SerializeField]
    private ConfigText _text;
    [SerializeField]
    private GameObject _previousButton;
    [SerializeField]
    private GameObject _nextButton;
    [SerializeField]
    private GameObject _quitButton;
    [SerializeField]
    private GameObject _quitConfirm;

    private TutorialObject owner = null;

    private void GUI_ClickedPrevious()
    {
        // Pops its own back action before raising OnBack. OnBack may have no subscribers, hence
        // the null check.
        Services.PopBackAction(GUI_ClickedPrevious);
        if (OnBack != null)
        {
            OnBack();
        }
    }

    private void GUI_ClickedQuit()
    {
        NGUITools.SetActive(_quitConfirm, true);
        Services.PushBackAction(GUI_HideQuit);
    }

    private void GUI_HideQuit()
    {
        Services.PopBackAction(GUI_HideQuit);
        NGUITools.SetActive(_quitConfirm, false);
    }

    private void GUI_QuitTutorial()
    {
        // owner is set only by Activate, so this requires Activate to have run first.
        owner.EndTutorial();
        Services.LoadScene(Services.CurrentScene.NextScene, true);
    }

    private void ShowItem(string titleId, string textId)
    {
        _title.String = titleId;
        _text.String = textId;
    }

    public void ShowQuitButton()
    {
        NGUITools.SetActive(_quitButton, true);
    }

    public void ShowBackButton()
    {
        // Pushes the back action only when the button becomes visible, so repeated calls do not
        // stack duplicates.
        if (!_previousButton.gameObject.active)
        {
            NGUITools.SetActive(_previousButton, true);
            Services.PushBackAction(GUI_ClickedPrevious);
        }
    }

    public void Activate(TutorialObject owner, string titleId, string textId)
    {
        Services.PopBackAction(GUI_ClickedPrevious);
        Services.PopBackAction(GUI_ClickedQuit);
        Services.PopBackAction(GUI_HideQuit);
        NGUITools.SetActive(gameObject, true);

        this.owner = owner;

        ShowItem(titleId, textId);

        NGUITools.SetActive(_quitConfirm, false);
        NGUITools.SetActive(_previousButton, false);
        NGUITools.SetActive(_nextButton, false);
        NGUITools.SetActive(_quitButton, false);
    }

    public void Deactivate()
    {
        Services.PopBackAction(GUI_ClickedPrevious);
        Services.PopBackAction(GUI_ClickedQuit);
        Services.PopBackAction(GUI_HideQuit);
        NGUITools.SetActive(gameObject, false);
    }

    void OnDestroy()
    {
        Services.PopBackAction(GUI_ClickedPrevious);
        Services.PopBackAction(GUI_ClickedQuit);
        Services.PopBackAction(GUI_HideQuit);
    }
}
