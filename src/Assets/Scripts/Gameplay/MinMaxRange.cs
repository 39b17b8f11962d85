using System;
using UnityEngine;

/// <summary>
/// A range set in the inspector; Value is a random number in it.
/// </summary>
[Serializable]
public class MinMaxRange
{
    [SerializeField]
    private float _min;

    [SerializeField]
    private float _max;

    public float Value
    {
        get { return UnityEngine.Random.Range(_min, _max); }
    }
}
