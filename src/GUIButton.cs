/*
 * Makes an on-screen button that reacts to touches and to debug keys. Start binds GotClick and
 * DebugInputCallback through the input manager unless the button is a copy, and OnDestroy unbinds
 * them. A touch press goes to the nearest new touch inside the button radius, and its finger id is
 * remembered so that lifting that finger fires OnRelease. Visibility changes can fade a widget's
 * alpha, and ScaleIn, ScaleOut, DropOut and BeamOut animate scale. FixedUpdate drives both, with
 * the component enabled only while one is running.
 */
#define USE_KEYBOARD

#region Using Statements
using System.Collections.Generic;
using UnityEngine;
#endregion

public class GUIButton : MonoBehaviour
{
    #region Editor fields

	/// <summary>
	/// Hit radius used when there is no renderer; the gizmo also draws it.
	/// </summary>
	[SerializeField]
    private float _defaultRadius = 0.2f;
	[SerializeField]
    private KeyCode _debugKey;
	/// <summary>
	/// Extra keys that act exactly like _debugKey.
	/// </summary>
	[SerializeField]
    private KeyCode[] _additionalKeys;
	/// <summary>
	/// Object shown in place of the button while it is disabled and visible.
	/// </summary>
	[SerializeField]
    private GameObject _disabled;
	/// <summary>
	/// Widget whose alpha fades when Visible changes. When it is set, hiding leaves the object
	/// active until the fade finishes.
	/// </summary>
	[SerializeField]
    private UIWidget _fadeObject;
	[SerializeField]
    private UILabel _keyText;
	[SerializeField]
	private float _size = 1f;
	[SerializeField]
    private float _fadeTime = 0.25f;

	#endregion

	#region Private fields

	private bool isVisible = true;
	private bool isCopy;
	private bool isScaling;
    private bool killAfterScale;
    private Vector3 scaleStart;
    private Vector3 scaleTarget;

    private Vector3 dropStart;
    private Vector3 dropEnd;
    /// <summary>
    /// Shared by fades, which count it down, and by scaling, which counts it up. A running fade
    /// takes precedence in FixedUpdate, so scaling waits until it ends.
    /// </summary>
    private float scaleTimer;
    private float maxScaleTimer;
    private bool isDisabled;
    private bool wasClicked;
    private bool isDropping;

    private bool isFading;
    private bool fadeOut;

    /// <summary>
    /// Finger id of the touch that pressed the button; it is -1 after a release.
    /// </summary>
    private int clickDataId;
    /// <summary>
    /// Set once Start has bound input, so OnDestroy unbinds only for buttons that bound.
    /// </summary>
    private bool didBind;

    #endregion

    /// <summary>
    /// Creates a copy of this button.
    /// </summary>
    public static GUIButton Copy(GUIButton original, Vector3 P)
    {
        GUIButton btn = (GUIButton)Instantiate(original, P, Quaternion.identity);
        // Set before the copy's Start runs, so the copy never binds input callbacks of its own.
        btn.isCopy = true;
        return btn;
    }
    public delegate void OnClickFunc(GUIButton button);
    /// <summary>
    /// Touch clicks need this: GotClick ignores all input while it is null.
    /// </summary>
    public OnClickFunc OnClick { private get; set; }
    public OnClickFunc OnRelease { private get; set; }
    public float Size
    {
        get
        {
            // With a renderer, this is the horizontal half-width of its bounds, not _size.
            if (renderer != null)
                return renderer.bounds.extents.x;
            return _size;
        }
    }

    public bool Disable
    {
        get
        {
            return isDisabled;
        }

        set
        {
            isDisabled = value;
            // While hidden, only the flag is stored; Visible and HardVisible apply it when the
            // button is shown.
            if (_disabled != null && isVisible)
            {
                NGUITools.SetActive(gameObject, !value);
                NGUITools.SetActive(_disabled.gameObject, value);
            }
        }
    }

    public bool HardVisible
    {
        get { return isVisible; }
        // Applies activation at once, with no fade.
        set
        {
            isVisible = value;
            if (_disabled != null)
            {
                NGUITools.SetActive(gameObject, value && !isDisabled);
                NGUITools.SetActive(_disabled, value && isDisabled);
            }
            else
                NGUITools.SetActive(gameObject, value);
            if (_keyText != null)
                NGUITools.SetActive(_keyText.gameObject, value);
        }
    }

    public bool Visible
    {
        get { return isVisible; }
        set
        {
            bool old = isVisible;
            isVisible = value;
            if (_disabled != null)
            {
                if (value)
                {
                    NGUITools.SetActive(gameObject, !isDisabled);
                    NGUITools.SetActive(_disabled.gameObject, isDisabled);
                }
                else
                {
                    // With a fade widget, the button stays active so FixedUpdate can fade it out
                    // and then deactivate it.
                    if (_fadeObject == null)
                        NGUITools.SetActive(gameObject, false);
                    NGUITools.SetActive(_disabled.gameObject, false);
                }
            }
            else if (_fadeObject == null || value)
                NGUITools.SetActive(gameObject, value);
            if (_keyText != null)
                NGUITools.SetActive(_keyText.gameObject, value);

            if (_fadeObject != null && old != value)
            {
                fadeOut = !value;
                if (!isFading)
                {
                    isFading = true;
                    scaleTimer = _fadeTime;
                    // A fresh fade starts from full alpha when fading out and from zero when
                    // fading in.
                    float a = (fadeOut ? 1 : 0f);
                    Color col = _fadeObject.color;
                    col.a = a;
                    _fadeObject.color = col;

                    if (_keyText != null)
                    {
                        col = _keyText.color;
                        col.a = a;
                        _keyText.color = col;
                    }
                }
                else // We are actually tweening the fade and the change is instant. The colors won't change so we should preserve the tween state.
                    scaleTimer = _fadeTime - scaleTimer;
                // Wakes FixedUpdate, which drives the fade.
                enabled = true;
            }
        }
    }

    private Camera2D Camera2d
    {
        get
        {
            // Null when services are not available.
            return Services.IsAvailable ? Services.Camera : null;
        }
    }



	/// <summary>
    /// Scales the button in to a certain size and then stops
    /// </summary>
    /// <param name="targetScale">Target scale</param>
    /// <param name="scaleTime">Time it takes to scale in</param>
    public void ScaleIn(float targetScale, float scaleTime)
    {
        isScaling = true;
        scaleStart = transform.localScale;
        scaleTarget = new Vector3(targetScale, targetScale, targetScale);
        scaleTimer = 0f;
        maxScaleTimer = scaleTime;
        // Scaling requires _fadeObject and forces its alpha back to fully opaque.
        Color col = _fadeObject.color;
        col.a = 1f;
        _fadeObject.color = col;
        enabled = true;
    }

    public void ScaleOut(float scaleTime)
    {
        // Shrinks to zero and destroys the button when finished.
        ScaleIn(0f, scaleTime);
        killAfterScale = true;
    }

    public void DropOut(float scaleTime)
    {
        isDropping = true;
        dropStart = transform.localPosition;
        dropEnd = dropStart;
        // Sinks 0.75 units in local y over twice scaleTime, easing in with p squared in
        // FixedUpdate.
        dropEnd.y -= 0.75f;
        ScaleOut(scaleTime * 2f);
    }

    public void BeamOut(float scaleTime)
    {
        // Grows to 1.5 times the current x scale on y and z while x collapses to zero, e.g. from
        // scale 1 to (0, 1.5, 1.5), and is then destroyed.
        ScaleIn(transform.localScale.x * 1.5f, scaleTime);
        scaleTarget.x = 0f;
        killAfterScale = true;
    }

	private bool GotClick(IList<TouchData> data)
	{
		if (OnClick == null || isDisabled)
			return false;

		WorldPosition btnPos = transform.position;
		bool found = false;
		int dataId = 0;
		float minDistance = 1e6f;
		for (int i=0; i<data.Count; i++)
		{
            // Lifting or cancelling the pressing finger releases and returns at once, so other
            // touches in the same batch are not checked.
            if (wasClicked && (data[i].Phase == TouchPhase.Ended || data[i].Phase == TouchPhase.Canceled) && data[i].FingerId == clickDataId)
            {
                DoRelease();
                return false;
            }
			// Only newly began touches that are not over a UI object count. The nearest one by
			// squared x/y distance is kept, and the 1e6 start rejects anything farther.
			if (data[i].Phase == TouchPhase.Began && !UICamera.IsObjectAtPosition(ScreenPosition.ToPixelPosition(data[i].Position)))
			{
			    Vector3 tvec = btnPos - Camera2d.ToWorldPosition(data[i].Position);
			    float qdist = tvec.x * tvec.x + tvec.y * tvec.y;
			    if (qdist < minDistance)
			    {
			        minDistance = qdist;
			        found = true;
			        dataId = data[i].FingerId;
			    }
	        }
		}

		if (!found)
		    return false;

        // With a renderer, the radius is 1.25 times the bounds' horizontal half-width. For
        // example, a 0.4 half-width gives radius 0.5, compared against a squared distance under
        // 0.25.
        float btnRadius = _defaultRadius;
        if (renderer != null)
        {
            var extends = renderer.bounds.extents;
            extends.x *= 1.25f;
            extends.y = extends.z = 0f;
            WorldPosition offset = transform.position + extends;
            btnRadius = Mathf.Abs(offset.X - btnPos.X);
        }

		if (minDistance < btnRadius * btnRadius)
		{
		    // A new press while another finger holds the button first releases it, so each OnClick
		    // gets its OnRelease.
		    if (wasClicked)
		        DoRelease();
		    clickDataId = dataId;
		    DoClick();
			return true;
		}

		return false;
	}

	private void DoClick()
	{
		if (!isDisabled)
        {
            wasClicked = true;
			// Not null-checked here; both callers check OnClick before calling.
			OnClick(this);
        }
    }

	private void DoRelease()
	{
        wasClicked = false;
		if (OnRelease != null)
			OnRelease(this);
        clickDataId = -1;
	}



	private bool IsKey(KeyCode key)
	{
		if (key == _debugKey)
			return true;
		foreach (KeyCode k in _additionalKeys)
		{
			if (key == k)
				return true;
		}
        return false;
	}

    private bool DebugInputCallback(KeyCode key, bool pressed)
    {
        // Keys work only when both callbacks are set and the button is enabled and visible.
        // Pressing re-presses, releasing releases, and returning true consumes the key.
        if (IsKey(key) && OnClick != null && OnRelease != null && !isDisabled && Visible)
        {
            if (pressed)
            {
                if (wasClicked)
                    DoRelease();
                DoClick();
            }
            else
                DoRelease();
            return true;
        }
        return false;
    }

    void Awake()
    {
        // Runs the Disable setter once, so the active states of the button and of _disabled match
        // the current flag from the start.
        Disable = isDisabled;
    }
    // Use this for initialization
    void Start()
    {
        // Stays enabled only if a ScaleIn call before Start already started scaling.
        if (!isScaling)
            enabled = false;

    	if (isCopy) return;

    	Services.InputManager.Bind(GotClick, InputProirity.Gui, InputLayers.Player);
        Services.InputManager.BindDebugInput(DebugInputCallback, InputProirity.Gui, InputLayers.Player);

        if (_keyText != null)
            _keyText.text = _debugKey.ToString();

        didBind = true;
    }

    void OnDestroy()
    {
        if (didBind)
        {
            Services.InputManager.Unbind(GotClick);
            Services.InputManager.UnbindDebug(DebugInputCallback);
        }
    }

    void FixedUpdate()
    {
        if (isFading)
        {
            scaleTimer -= Time.deltaTime;
            // Fading out subtracts the frame time twice, so it finishes in half of _fadeTime.
            if (fadeOut)// faster
                scaleTimer -= Time.deltaTime;

            float a = Mathf.Max(0f, scaleTimer / _fadeTime);
            // Fading out, alpha runs from 1 to 0; fading in, it is inverted to run from 0 to 1.
            // With _fadeTime 0.25 and 0.1 left, alpha is 0.4 out or 0.6 in.
            if (!fadeOut)
                a = 1f - a;

            Color col = _fadeObject.color;
            col.a = a;
            _fadeObject.color = col;
            if (_keyText != null)
            {
                col = _keyText.color;
                col.a = a;
                _keyText.color = col;
            }

            if (scaleTimer <= 0f)
            {
                isFading = false;
                if (fadeOut)
                    NGUITools.SetActive(gameObject, false);
            }
        }
        else if (isScaling)
        {
            scaleTimer += Time.deltaTime;
            float p = Mathf.Clamp(scaleTimer / maxScaleTimer, 0f, 1f);
            // Linear interpolation from the start scale to the target, clamped at p = 1.
            transform.localScale = scaleStart + (scaleTarget - scaleStart) * p;
            if (isDropping)
            {
                Vector3 v = dropStart + (dropEnd - dropStart) * (p*p);
                transform.localPosition = v;
            }

            if (scaleTimer >= maxScaleTimer)
            {
                isScaling = false;
                isDropping = false;
                enabled = false;
                // Set by ScaleOut, DropOut and BeamOut.
                if (killAfterScale)
                    Destroy(gameObject);
            }
        }
        else
        {
            // Nothing is animating, so the component turns itself off until Visible or ScaleIn
            // wakes it.
            enabled = false;
        }
    }

    void OnDrawGizmos()
    {
        // Draws the default hit radius only when the camera service is available.
        if (Camera2d)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, _defaultRadius);
        }
    }
}
