/*
 * Maps a named level counter onto a value through a chosen curve, then clamps that value between
 * the configured minimum and maximum.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelCounterCoupler
{
    public enum FuncMode
    {
        Linear,
        Quad,
        Exp,
        Log,
    }

    [SerializeField]
    private string _counterName;
    [SerializeField]
    private int _startCounter;
    [SerializeField]
    private int _endCounter = 1;
    [SerializeField]
    private float _startValue = 1f;
    [SerializeField]
    private float _middleValue = 1f;
    [SerializeField]
    private float _endValue = 1f;
    [SerializeField]
    private float _minValue = 1f;
    [SerializeField]
    private float _maxValue = 1f;
    [SerializeField]
    private LevelCounterCoupler.FuncMode _mode;
    private LevelCounter counter;

    /// <summary>
    /// Reads the counter found by the last GetMultiplier call, so GetMultiplier must run first.
    /// </summary>
    public int GetCounterValue()
    {
        return counter.CurrentValue;
    }

    public float GetMultiplier()
    {
        counter = LevelCounter.FindCounter(_counterName);
        // Normalises the counter to t, which is not clamped. For example, counter 5 with start 0
        // and end 10 gives t = 0.5.
        float t = (float)(counter.CurrentValue - _startCounter) / (float)(_endCounter - _startCounter);
        float v = t;
        if (_mode == FuncMode.Quad)
        {
            // These coefficients make the parabola pass through the start value at t = 0, the
            // middle value at t = 0.5 and the end value at t = 1. This is the only mode that uses
            // the middle value.
            float a = 2f * (_endValue - 2f * _middleValue + _startValue);
            float b = -_endValue + 4f * _middleValue - 3f * _startValue;
            float c = _startValue;
            v = a * (t * t) + b * t + c;
        }
        else if (_mode == FuncMode.Exp)
        {
            float e = Mathf.Exp(1);
            // At t = 0, a + b equals the start value, and at t = 1, a·e + b equals the end value.
            float a = -(_startValue - _endValue) / (e - 1f);
            float b = (e * _startValue - _endValue * 1f) / (e - 1f);
            v = a * Mathf.Exp(t) + b;
        }
        else if (_mode == FuncMode.Log)
        {
            // Because ln(1) = 0 and ln(2)·a = end − start, the curve runs from the start value at
            // t = 0 to the end value at t = 1.
            float a = -(_startValue - _endValue) / Mathf.Log(2f);
            float b = _startValue;
            v = a * Mathf.Log(1f + t) + b;
        }
        else
        {
            v = _startValue + (_endValue - _startValue) * t;
        }
        // The default minimum and maximum are both 1, so the result stays 1 until those bounds are
        // widened.
        return Mathf.Clamp(v, _minValue, _maxValue);
    }
}
