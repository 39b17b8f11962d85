/*
 * Holds the four damage multipliers an element uses against normal, weak, strong and immune
 * targets; Element exposes them as NormalMod, WeakMod, StrongMod and ImmuneMod.
 */
using System;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Class encapsulating data regarding weaknesses against another element.
/// </summary>
[Serializable]
public class ElementWeaknessInfo
{
    /// <summary>
    /// Serialized defaults: immune 0, normal 1, weak 2, strong 0.25.
    /// </summary>
    [SerializeField]
    private float _immune = 0f;
    [SerializeField]
    private float _normal = 1f;
    [SerializeField]
    private float _weak = 2f;
    [SerializeField]
    private float _strong = 0.25f;

    /// <summary>
    /// Arguments run normal, weak, strong, immune, which is not the field order.
    /// </summary>
    public ElementWeaknessInfo(float normal, float weak, float strong, float immune)
    {
        this._normal = normal;
        this._weak = weak;
        this._strong = strong;
        this._immune = immune;
    }

    public float Normal { get { return _normal; } }
    public float Weak { get { return _weak; } }
    public float Strong { get { return _strong; } }
    public float Immune { get { return _immune; } }
}
