/*
 * Positions an effect on the background layer at its owner's position and, once stopped, fades its
 * material's alpha from opaque to clear over _fadeoutTime. Awake turns updates off and takes the
 * renderer's material. StopEffect turns updates back on and starts the fade timer, DoFixedUpdate
 * advances it, and the base class destroys the object once the timer reports done.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

//export class=BackgroundEffect
[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public class BackgroundEffect : BaseEffect
{
    [SerializeField]
    private float _fadeoutTime = 0.5f;

    [SerializeField]
    private Texture2D _texture;

    private Timer fadeoutTimer;

    private Material material;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            // With no timer, no fade was started, so the effect counts as removable at once.
            if (fadeoutTimer != null)
            {
                return fadeoutTimer.Done;
            }
            return true;
        }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power = 1.0f)
    {
        transform.position = ((WorldPosition)effectParams.owner.transform.position).ToBackground();
    }

    protected override void StopEffect()
    {
        if (_fadeoutTime > 0.0f)
        {
            enabled = true;
            fadeoutTimer = new Timer(_fadeoutTime);
        }
    }

    protected override void OnDestroy()
    {
        if (material != null)
        {
            Destroy(material);
        }
        base.OnDestroy();
    }

    protected override void Awake()
    {
        base.Awake();
        enabled = false;

        Renderer testEffectMeshRenderer = GetComponentInChildren<Renderer>();
        // Renderer.material hands back a per-instance copy, which is why OnDestroy destroys it.
        material = testEffectMeshRenderer.material;
        if (_texture != null)
        {
            material.mainTexture = _texture;
        }
    }

    protected override void DoFixedUpdate()
    {
        if (fadeoutTimer != null)
        {
            fadeoutTimer.Update(Time.deltaTime);
            Color color = material.color;
            // A Percent of 0.25 gives alpha 0.75.
            color.a = 1.0f - fadeoutTimer.Percent;
            material.color = color;
        }
        base.DoFixedUpdate();
    }
}
