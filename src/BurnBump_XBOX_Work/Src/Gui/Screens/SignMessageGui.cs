/*
 * Shows and hides a sign message window, and refuses to show while a cutscene runs. Static
 * cutscene events set and clear the disable flag. They are subscribed in Awake, which also starts
 * the object inactive, and unsubscribed in OnDestroy.
 */
using System;
using UnityEngine;

public class SignMessageGui : MonoBehaviour
{
    [SerializeField]
    private ConfigText _text;
    [SerializeField]
    private AnimationActivator _window;

    private bool disable;

    private void Awake()
    {
        Cutscene.OnCutsceneStart += CutsceneStarted;
        Cutscene.OnCutsceneEnd += CutsceneEnded;
        NGUITools.SetActive(gameObject, false);
    }

    private void OnDestroy()
    {
        Cutscene.OnCutsceneStart -= CutsceneStarted;
        Cutscene.OnCutsceneEnd -= CutsceneEnded;
    }

    private void CutsceneStarted()
    {
        disable = true;
        // The hide animation plays only if the object is active when the cutscene starts.
        if (gameObject.active) {
            HideMessage();
        }
    }

    private void CutsceneEnded()
    {
        disable = false;
    }

    /// <summary>
    /// Returns whether the message was shown, which is false during a cutscene.
    /// </summary>
    public bool ShowMessage(string msg, Vector3 trackPosition)
    {
        if (!disable) {
            _text.String = msg;
            _window.PlayIn();
            return true;
        }
        return false;
    }

    public void HideMessage()
    {
        _window.PlayOut();
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
