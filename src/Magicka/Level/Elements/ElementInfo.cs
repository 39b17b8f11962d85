using System;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Class encapsulating data regarding an element.
/// </summary>
[Serializable]
public class ElementInfo
{
    #region Private Fields

    [SerializeField]
    private float _damage = 1f;
    [SerializeField]
    private float _knockback = -0.5f;
    [SerializeField]
    private bool _useDefaultModifiers = true;
    [SerializeField]
    private ElementWeaknessInfo _weaknessInfo;
    [SerializeField]
    private ShieldedStatus.StatusInfo _shieldCastInfo;
    [SerializeField]
    private SoundClip _dangerSound;
    [SerializeField]
    private Color _shieldColor = Color.white;
    [SerializeField]
    private bool _canBeModified = true;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Default zero-parameter constructor.
    /// </summary>
    public ElementInfo()
    {

    }

    #endregion

    /// <summary>
    /// Gets the base damage of the element.
    /// </summary>
    /// <value>The base damage.</value>
    public float Damage { get { return _damage; } set { _damage = value; } }
    /// <summary>
    /// Gets the base knockback.
    /// </summary>
    /// <value>The base knockback.</value>
    public float Knockback { get { return _knockback; } }
    /// <summary>
    /// Gets a value indicating whether this instance uses default modifiers.
    /// </summary>
    /// <value><c>true</c> if instance uses default modifiers; otherwise, <c>false</c>.</value>
    public bool DefaultModifiers { get { return _useDefaultModifiers; } }
    /// <summary>
    /// Gets the weaknessInfo if the instance doesn't use default modifiers.
    /// </summary>
    public ElementWeaknessInfo WeaknessInfo { get { return _weaknessInfo; } }
    /// <summary>
    /// Gets the shield cast info of the instance.
    /// </summary>
    public ShieldedStatus.StatusInfo ShieldCastInfo { get { return _shieldCastInfo; } }
    /// <summary>
    /// Gets the color of the instance as a shield.
    /// </summary>
    public Color ShieldColor { get { return _shieldColor; } }
    /// <summary>
    /// Gets a value indicating whether this instance can be modified through <seealso cref="ILogicModifier"/>.
    /// </summary>
    /// <value><c>true</c> if instance can be modified; otherwise, <c>false</c>.</value>
    public bool CanBeModified { get { return _canBeModified; } }
    /// <summary>
    /// Gets the danger sound of the instance.
    /// </summary>
    public SoundClip DangerSound { get { return _dangerSound; } }
}

#pragma warning restore 169, 649
