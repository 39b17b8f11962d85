/*
 * Blinks a set of widgets and renderer materials toward _targetColor until the object is first
 * clicked, then records the click in a profile flag so later loads skip the effect. Awake destroys
 * the component if the flag is set; otherwise it saves the widget colours, and for each renderer
 * keeps its shared material while taking a per-renderer material instance to tint. FixedUpdate
 * loops a timer over _blinkTime and blends every colour along _blinkCurve. OnClick sets the flag,
 * restores the colours and shared materials, and removes the component.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Flagged click indicator")]
public class GuiFlaggedIndicator : MonoBehaviour
{
    [SerializeField]
    private ProfileBoolData.GuiVisitationFlag _flag;
    [SerializeField]
    private UIWidget[] _colorObjects;
    [SerializeField]
    private Renderer[] _colorRenderers;
    [SerializeField]
    private Color _targetColor = Color.white;
    [SerializeField]
    private float _blinkTime = 0.5f;
    [SerializeField]
    private AnimationCurve _blinkCurve = AnimationCurve.Linear(0, 1, 1, 0);

    private Color[] startColors;
    private Color[] matColors;
    private Material[] colorMats;
    private Material[] saveMats;

    private ProfileBoolData profileData;

    private float timer;

    private void Awake()
    {
        profileData = Services.LocalProfile.GetAdditionalData();
        if (profileData.GetGuiVisitationFlag(_flag)) {
            GameObject.Destroy(this);
            return;
        }

        startColors = new Color[_colorObjects.Length];
	    for (int i = 0; i < _colorObjects.Length; i++) {
	        startColors[i] = _colorObjects[i].color;
	    }

        matColors = new Color[_colorRenderers.Length];
		colorMats = new Material[_colorRenderers.Length];
		saveMats = new Material[_colorRenderers.Length];
		for (int i = 0; i < _colorRenderers.Length; i++) {
			Material saveMat = _colorRenderers[i].sharedMaterial;
			// Reading the shared material first keeps the original, and reading material then
			// gives this renderer its own instance, so tinting it leaves other users of the shared
			// material untouched.
			Material newMat = _colorRenderers[i].material;
			matColors[i] = newMat.color;
			saveMats[i] = saveMat;
			colorMats[i] = newMat;
		}
        timer = _blinkTime;
    }

    private void OnClick()
    {
        profileData.SetGuiVisitationFlag(_flag, true);
        ResetColors();
        GameObject.Destroy(this);
    }

    private void ResetColors()
    {
        for (int i = 0; i < _colorObjects.Length; i++) {
            _colorObjects[i].color = startColors[i];
        }
        startColors = null;

        for (int i = 0; i < _colorRenderers.Length; i++) {
            // Putting the saved shared materials back drops the tinted instances from the
            // renderers.
            _colorRenderers[i].sharedMaterial = saveMats[i];
        }
        saveMats = null;

        matColors = null;
        colorMats = null;
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;

        if (timer <= 0) {
            // Adding _blinkTime wraps the timer, so the blink repeats every _blinkTime seconds.
            // With the default linear curve, each cycle starts at full _targetColor and fades back
            // to the start colours.
            timer += _blinkTime;
        }

        float f = _blinkCurve.Evaluate(1 - Mathf.Max(0, timer / _blinkTime));

        float oF = 1 - f;
        Color nC = _targetColor * f;

        for (int i = 0; i < _colorObjects.Length; i++)
        {
            Color interp = startColors[i] * oF + nC;
            _colorObjects[i].color = interp;
        }

        for (int i = 0; i < colorMats.Length; i++) {
            Color interp = matColors[i] * oF + nC;
            colorMats[i].color = interp;
        }
    }
}
