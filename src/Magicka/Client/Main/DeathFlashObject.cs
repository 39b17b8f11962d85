/*
 * Makes a normally hidden object blink briefly, for example on death or revival. DoFlash activates
 * the object, gives every renderer either the revive material or the material captured from the
 * first renderer in Awake, and restarts the timer. FixedUpdate then counts the timer down, toggles
 * renderer visibility from a saw wave, and deactivates the object once the timer reaches zero.
 */
using UnityEngine;

public class DeathFlashObject : MonoBehaviour
{
    #region Unity Inspector Variables

    [SerializeField]
    private float _flashTime = 0.3f;

    [SerializeField]
    private int _flashCount = 2;

    [SerializeField]
    private Material _reviveMaterial;

    #endregion

    #region Private Fields

    private Renderer[] renderers;
    private Material baseMaterial;

    private float timer;

    private bool wasVisible;

    #endregion

    public void DoFlash(bool revive = false)
    {
        NGUITools.SetActive(gameObject, true);

        if (revive && _reviveMaterial != null)
        {
            foreach (Renderer r in renderers)
            {
                r.sharedMaterial = _reviveMaterial;
            }
        }
        else
        {
            foreach (Renderer r in renderers)
            {
                r.sharedMaterial = baseMaterial;
            }
        }

        timer = _flashTime;
        enabled = true;
    }

    private void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>();
        // At least one renderer must exist under this object; the first one's material becomes the
        // normal flash material.
        baseMaterial = renderers[0].sharedMaterial;

        NGUITools.SetActive(gameObject, false);
    }

    private void SetVisible(bool visible)
    {
        // Renderers are touched only when visibility actually changes between frames.
        if (visible != wasVisible)
        {
            foreach (Renderer r in renderers)
            {
                r.enabled = visible;
            }

            wasVisible = visible;
        }
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;

        // With the defaults the wave input runs from 2 down to 0 over 0.3 seconds; the renderers
        // are shown while the wave value is below 0.5.
        float amt = Utility.SawWave(Mathf.Max(0.0f, timer / _flashTime) * _flashCount);
        SetVisible(amt < 0.5f);

        if (timer <= 0.0f)
            NGUITools.SetActive(gameObject, false);
    }
}
