/*
 * Flashes a set of NGUI widgets and renderers to a target color when clicked, then fades them back
 * to their starting colors over _fadeTime. OnClick captures starting colors and per-renderer
 * material copies in Setup, then enables the component so FixedUpdate drives the fade. When the
 * timer runs out, Clear puts the original shared materials back and destroys the copies. A click
 * during a running fade clears it first, so the new starting colors are read from the restored
 * state rather than from a mid-fade color.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Click color")]
public class GuiClickColor : MonoBehaviour
{
    [SerializeField]
    private Color _targetcolor = Color.white;
    [SerializeField]
    private float _fadeTime = 0.25f;
    [SerializeField]
    private UIWidget[] _widgetTargets;
    [SerializeField]
    private Renderer[] _renderTargets;

    /// <summary>
    /// Widget colors come first, then one per renderer material, in the same order FixedUpdate
    /// walks them with its shared index.
    /// </summary>
    private Color[] startColors;
    private Material[] changeMaterials;
    private Material[] startMaterials;

    private float timer;

    private void Clear()
    {
        for (int i = 0; i < _widgetTargets.Length; i++) {
            _widgetTargets[i].color = startColors[i];
        }
        for (int j = 0; j < _renderTargets.Length; j++) {
            _renderTargets[j].sharedMaterial = startMaterials[j];
        }
        foreach (Material m in changeMaterials) {
            GameObject.Destroy(m);
        }
    }

    private void Setup()
    {        
        changeMaterials = new Material[_renderTargets.Length];
        startMaterials = new Material[_renderTargets.Length];
        for (int i = 0; i < _renderTargets.Length; i++)
        {
            startMaterials[i] = _renderTargets[i].sharedMaterial;
            // Reading material gives the renderer its own copy, so tinting it leaves the shared
            // material untouched; Clear destroys these copies.
            changeMaterials[i] = _renderTargets[i].material;
        }
        startColors = new Color[_widgetTargets.Length + _renderTargets.Length];
        int c = 0;
        for (int i = 0; i < _widgetTargets.Length; i++) {
            startColors[c] = _widgetTargets[i].color;
            c++;
        }
        for (int i = 0; i < changeMaterials.Length; i++)
        {
            startColors[c] = changeMaterials[i].color;
            c++;
        }
    }

    private void Awake()
    {
        // Kept disabled so FixedUpdate only runs while a fade is in progress.
        enabled = false;
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;
        // f goes from 1 down to 0, so colors start at _targetcolor and end at their start color;
        // with _fadeTime 0.25 and timer 0.15, f is 0.6, so each color is 60% of the way from its
        // start color to the target.
        float f = Mathf.Max(0.0f, timer / _fadeTime);
        int c = 0;
        for (int i = 0; i < _widgetTargets.Length; i++)
        {
            Color c1 = startColors[c];
            Color interpColor = c1 + (_targetcolor - c1) * f;
            _widgetTargets[i].color = interpColor;
            c++;
        }

        for (int i = 0; i < changeMaterials.Length; i++)
        {
            Color c1 = startColors[c];
            Color interpColor = c1 + (_targetcolor - c1) * f;
            changeMaterials[i].color = interpColor;
            c++;
        }

        if (timer <= 0)
        {
            enabled = false;
            Clear();
        }
    }

    private void OnClick()
    {
        if (enabled) {
            Clear();
        }
        enabled = true;
        timer = _fadeTime;
        Setup();
    }
}
