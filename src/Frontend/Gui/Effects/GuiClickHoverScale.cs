/*
 * Scales the object up while hovered and gives it a short pulse when clicked, both relative to the
 * local scale captured in Start. OnHover and OnClick or DoScale set a countdown timer and enable
 * the component. FixedUpdate then drains the timer, writes the scale, and disables itself once the
 * timer reaches zero, so nothing runs while idle. A click always takes over from a running hover.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Click and hover scaler")]
public class GuiClickHoverScale : MonoBehaviour
{
    [SerializeField]
    private float _hoverScale = 1.1f;
    [SerializeField]
    private float _hoverTime = 0.2f;
    [SerializeField]
    private float _clickScale = 1.2f;
    [SerializeField]
    private float _clickTime = 0.2f;

    private Vector3 baseScale;
    private float timer;
    private bool isInHover;
    private bool hoverIn;
    
    private void Start()
    {
        baseScale = transform.localScale;
        enabled = false;
    }

    /// <summary>
    /// Zero at t = 1 and about 0.507 at t = 0, peaking at 1.0 near t = 0.267; for example (0.733)^2
    /// * 0.367 * 5.071 ≈ 1.0.
    /// </summary>
    private static float ClickFunc(float t)
    {
        float tt = 1.0f - t;
        return tt * tt * (t + 0.1f) * 5.071f;
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;
        if (isInHover)
        {
            // Hovering in, f rises from 0 to 1 as the timer drains; hovering out it falls from 1
            // to 0.
            float f = Mathf.Max(0.0f, timer / _hoverTime);
            if (hoverIn) {
                f = 1.0f - f;
            }
            transform.localScale = baseScale * (1.0f + (_hoverScale - 1.0f) * f);
        }
        else
        {
            // Progress runs 0 to 1 as the timer drains, so the scale jumps to about half the click
            // boost, reaches the full _clickScale a quarter of the way in, then settles back to
            // baseScale.
            float f = ClickFunc(1.0f - Mathf.Max(0f, timer / _clickTime));
            transform.localScale = baseScale * (1f + (_clickScale - 1) * f);
        }

        if (timer <= 0f)
        {
            enabled = false;
        }
    }

    private void OnHover(bool hover)
    {
        // Hover events are ignored while a click pulse is playing.
        if (enabled && !isInHover) {
            return;
        }
        hoverIn = hover;
        isInHover = true;
        enabled = true;
        // Subtracting the time left keeps a reversed hover continuous: with _hoverTime 0.2 and
        // 0.05 left while hovering in (f = 0.75), hovering out starts at timer 0.15, which also
        // gives f = 0.75.
        timer = _hoverTime - Mathf.Max(0f, timer);
    }

    private void OnClick()
    {
        DoScale();
    }

    public void DoScale()
    {
        enabled = true;
        isInHover = false;
        timer = _clickTime;
    }
}
