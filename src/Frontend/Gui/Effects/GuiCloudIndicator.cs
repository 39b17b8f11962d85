/*
 * Drives a status widget through four modes: hidden, a looping alpha pulse while clouding, and
 * fading success or failure colours. Setting CurrentIndicatorMode acts only when the mode changes:
 * it shows or hides the widget, recolours it and resets the timer. Update advances the timer and
 * hands off to the routine for the current mode. The success and failure routines switch back to
 * None once their fade ends. HideThisFrame deactivates the widget and skips one update without
 * changing the mode, and the widget stays inactive until a mode is started again. An inspector
 * debug field is copied into the mode whenever it changes.
 */
using UnityEngine;

public class GuiCloudIndicator : MonoBehaviour
{
    public enum IndicatorMode
    {
        None,
        Clouding,
        Success,
        Failure
    }

    public bool HideThisFrame { get; set; }

    public IndicatorMode CurrentIndicatorMode {
        get { return indicatorMode; }
        set {
            // Assigning the current mode again does not restart its timer or colour.
            if (value != indicatorMode) {
                StartIndicatorMode(value);
            }
        }
    }
    
    [SerializeField]
    private UIWidget _indicator;
    [SerializeField]
    private Color _successColor = Color.green;
    [SerializeField]
    private Color _failColor = Color.red;
    [SerializeField]
    private float _blinkTime = 2.0f;
    [SerializeField]
    private float _fadeTime = 2.0f;
    [SerializeField]
    private AnimationCurve _fadeCurve;

    [SerializeField]
    private IndicatorMode _debugMode;
    private IndicatorMode oldDebugMode;

    private IndicatorMode indicatorMode;
    private float indicatorTimer;

    private void StartIndicatorMode(IndicatorMode mode)
    {        
        indicatorMode = mode;
        if (mode == IndicatorMode.None) {
            NGUITools.SetActive(_indicator.gameObject, false);
            return;
        } else {
            NGUITools.SetActive(_indicator.gameObject, true);
        }

        indicatorTimer = 0f;
        if (mode == IndicatorMode.Clouding)
        {
            // Clouding keeps the widget white; only its alpha is animated afterwards.
            _indicator.color = Color.white;
        }
        else if (mode == IndicatorMode.Failure)
        {
            _indicator.color = _failColor;
        }
        else if (mode == IndicatorMode.Success)
        {
            _indicator.color = _successColor;
        }
    }

    private void UpdateClouding()
    {
        // Wrapping the timer into [0, _fadeTime) makes the pulse repeat with period _fadeTime, and
        // the alpha swings between 0.5 and 1.0 around 0.75.
        indicatorTimer = Mathf.Repeat(indicatorTimer, _fadeTime);
        float f = indicatorTimer / _fadeTime;

        Color c = _indicator.color;
        c.a = 0.75f + 0.25f * Mathf.Sin(f * Mathf.PI * 2);
        _indicator.color = c;
    }

    private void UpdateSuccess()
    {
        // Alpha follows _fadeCurve over _fadeTime, after which the mode ends.
        float t = Mathf.Clamp(indicatorTimer / _fadeTime, 0f, 1f);
        float f = _fadeCurve.Evaluate(t);

        Color c = _indicator.color;
        c.a = f;
        _indicator.color = c;
        
        if (indicatorTimer >= _fadeTime) {
            CurrentIndicatorMode = IndicatorMode.None;
        }
    }

    private void UpdateFail()
    {
        // For the first _blinkTime seconds the alpha is one minus Utility.SawWave of six times the
        // blink progress. After that it follows _fadeCurve over _fadeTime and ends once both spans
        // have passed.
        if (indicatorTimer < _blinkTime)
        {
            float t = Mathf.Clamp(indicatorTimer / _blinkTime, 0f, 1f);
            float f = 1.0f - Utility.SawWave(t * 6);

            Color c = _indicator.color;
            c.a = f;
            _indicator.color = c;
        }
        else
        {
            float t = Mathf.Clamp((indicatorTimer - _blinkTime) / _fadeTime, 0f, 1f);
            float f = _fadeCurve.Evaluate(t);

            Color c = _indicator.color;
            c.a = f;
            _indicator.color = c;

            if (indicatorTimer > (_blinkTime + _fadeTime)) {
                CurrentIndicatorMode = IndicatorMode.None;
            }
        }
    }

    private void Update()
    {
        if (HideThisFrame) {
            NGUITools.SetActive(_indicator.gameObject, false);
            HideThisFrame = false;
        }
        else if (indicatorMode != IndicatorMode.None)
        {
            indicatorTimer += Time.deltaTime;
            if (indicatorMode == IndicatorMode.Clouding) {
                UpdateClouding();
            }
            else if (indicatorMode == IndicatorMode.Failure) {
                UpdateFail();
            }
            else if (indicatorMode == IndicatorMode.Success) {
                UpdateSuccess();
            }
        }

        // oldDebugMode and _debugMode both start at None, so this only acts after the inspector
        // field is changed.
        if (_debugMode != oldDebugMode) {
            CurrentIndicatorMode = _debugMode;
            oldDebugMode = _debugMode;
        }
    }

    private void Awake()
    {
        CurrentIndicatorMode = IndicatorMode.None;
    }
}
