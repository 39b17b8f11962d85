/*
 * Shows a hint window with a message and runs an optional callback once the window has played out.
 * Activate registers Deactivate with Services as a back action, and Deactivate pops it again
 * before playing the window out.
 */
using System;
using UnityEngine;

public class HintMessageGui : MonoBehaviour
{
    public delegate void OnDoneFunc();

    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private ConfigText _text;

    private OnDoneFunc onDone;

    private void Awake()
    {
        _window.OnAnimationDone += AnimationDone;
    }

    private void OnDestroy()
    {
        _window.OnAnimationDone -= AnimationDone;
        Services.PopBackAction(Deactivate);
    }

    private void AnimationDone(bool playedIn)
    {
        if (!playedIn && onDone != null)
        {
            // The callback is cleared before it runs, so it fires once, and a new callback set by
            // a nested Activate is not wiped.
            OnDoneFunc d = onDone;
            onDone = null;
            d();
        }
    }

    public void Activate(string message, OnDoneFunc onDone = null)
    {
        Services.PushBackAction(Deactivate);
        _text.String = message;
        _window.PlayIn();

        this.onDone = onDone;
    }

    public void Deactivate()
    {
        Services.PopBackAction(Deactivate);
        _window.PlayOut();
    }
}
