using UnityEngine;

/// <summary>
/// The set-up of the player's wizard.
/// </summary>
public class PlayerData : ScriptableObject
{
    [SerializeField]
    private BaseGraphics _graphics;

    /// <summary>How high above the feet spells are cast from.</summary>
    [SerializeField]
    private float _castOffset = 1.0f;

    /// <summary>The share of the health a killing hit must deal (over the health left) for the wizard to be gibbed.</summary>
    [SerializeField]
    private float _healthPercentForGib = 0.5f;

    /// <summary>The share at which gibbing is at its most violent.</summary>
    [SerializeField]
    private float _healthPercentGibMax = 1.0f;

    [SerializeField]
    private BaseEffect _hitFlashEffect;

    public BaseGraphics Graphics
    {
        get { return _graphics; }
    }

    public float CastOffset
    {
        get { return _castOffset; }
    }

    public float HealthPercentForGib
    {
        get { return _healthPercentForGib; }
    }

    public float HealthPercentGibMax
    {
        get { return _healthPercentGibMax; }
    }

    public BaseEffect HitFlashEffect
    {
        get { return _hitFlashEffect; }
    }
}
