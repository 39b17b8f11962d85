/*
 * Displays one line of a TextListGui. AssignText sets the label text and the alternate or starting
 * color, measures the widget bounds the parent uses for layout, fits the optional collider to
 * them, and restarts the fade timer. UpdateItem counts the timer down and sets alpha from the
 * remaining time in its last second, returning true once it reaches zero.
 */
using System;
using UnityEngine;

public class TextListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _text;
    [SerializeField]
    private Color _altColor = Color.grey;
    [SerializeField]
    private bool _fadeOut = true;
    [SerializeField]
    private float _fadeOutTime = 4f;
    [SerializeField]
    private BoxCollider _collider;

    private Color startColor;
    private Bounds bounds;
    private bool isAlt = false;
    private float timer = 0f;

    void Awake()
    {
        startColor = _text.color;
        // Forces full opacity so non-alternate items start opaque even if the label was set up
        // transparent.
        startColor.a = 1f;
    }

    public string[] SplitTextLines(string text)
    {
        // Wraps with the label's own settings, then splits on the newlines the wrap inserted.
        text = _text.WrapText(text, true, true);
        return text.Split('\n');
    }

    public void AssignText(string text, bool alt = false)
    {
        isAlt = alt;
        _text.text = text;
        _text.color = alt ? _altColor : startColor;
        bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);

        if (_collider != null)
        {
            _collider.center = bounds.center;
            _collider.extents = bounds.extents;
        }

        timer = _fadeOutTime;
    }

    public bool IsAlt { get { return isAlt; } }
    public Bounds Bounds { get { return bounds; } }

    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);
        ResetFade();
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void ResetFade()
    {
        timer = _fadeOutTime;

        Color c = _text.color;
        c.a = 1f;

        _text.color = c;
    }

    public bool UpdateItem(float dt)
    {
        if (_fadeOut)
        {
            float last = timer;
            timer -= dt;

            // With _fadeOutTime 4, alpha is 0.5 after 3.5 seconds. The step that crosses zero sets
            // alpha to 0, after which alpha is no longer changed.
            if (timer < 1f && last >= 0f)
            {
                Color c = _text.color;
                c.a = Mathf.Max(0f, timer);

                _text.color = c;
            }

            return timer <= 0f;
        }
        
        return false;
    }
}
