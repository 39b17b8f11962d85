/*
 * Shows a window with a progress bar that fills from a given start time over a wait time, measured
 * against the network clock. The first click on its click box switches the text to the waiting
 * message, hides the box and raises OnDone once. Activate resets this state and plays the window
 * in.
 */
using System;
using UnityEngine;

public class WaitForPlayersClientGui : MonoBehaviour
{
    public delegate void OnDoneFunc();
    public event OnDoneFunc OnDone;

    [SerializeField]
    private AnimationActivator _window = null;
    [SerializeField]
    private UIEventListener _clickBox = null;
    [SerializeField]
    private ConfigText _text = null;
    [SerializeField]
    private string _prepareStr = null;
    [SerializeField]
    private string _waitingStr = null;
    [SerializeField]
    private Transform _progressBar = null;

    private float startTime = 0.0f;
    /// <summary>
    /// Makes sure OnDone is raised only once for each Activate.
    /// </summary>
    private bool disable = false;
    private float endTime = 20.0f;

    private void Awake()
    {
        _clickBox.onClick += ClickedBox;
        NGUITools.SetActive(gameObject, false);
        enabled = false;
    }
    private void OnDestroy()
    {
        if (_clickBox != null)
        {
            _clickBox.onClick -= ClickedBox;
        }
    }

    private void ClickedBox(GameObject obj)
    {
        if (!disable)
        {
            disable = true;
            NGUITools.SetActive(_clickBox.gameObject, false);
            _text.String = _waitingStr;
            if (OnDone != null)
            {
                OnDone();
            }
        }
    }
    private void FixedUpdate()
    {
        // Example: startTime 100, Network.time 105 and endTime 20 give a bar scaled to 0.25 along
        // x. The value is clamped so the bar never overfills.
        float progress = Mathf.Clamp((float)(Network.time - startTime) / endTime, 0.0f, 1.0f);
        Vector3 scale = _progressBar.localScale;
        scale.x = progress;
        _progressBar.localScale = scale;
    }

    public bool Active
    {
        get { return _window.Visible; }
    }
    public void Activate(float startTime, float waitTime)
    {
        _text.String = _prepareStr;
        disable = false;
        NGUITools.SetActive(_clickBox.gameObject, true);
        this.startTime = startTime;
        endTime = waitTime;
        enabled = true;
        _window.PlayIn();
    }
    public void Deactivate()
    {
        enabled = false;
        NGUITools.SetActive(gameObject, false);
    }
}
