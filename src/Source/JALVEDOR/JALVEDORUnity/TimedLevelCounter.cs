using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level counter that, if incremented, will reverse changes after a given ammount of time.
/// </summary>
[AddComponentMenu("iMagicka/Level/Timed generic counter")]
public class TimedLevelCounter : LevelCounter
{
    // How long to wait before timer decays.
    [SerializeField]
    private float _resetTime = 1.0f;

    // Works as a stack, decays the last added value first.
    private List<StackValue> oldValues = new List<StackValue>();

    private struct StackValue
    {
        public float timer;
        public int value;

        public StackValue(float timer, int value)
        {
            this.timer = timer;
            this.value = value;
        }
    }

    private void Start()
    {
        enabled = false;
    }

    public override void UpdateCounter(int amount, UpdateMode mode = UpdateMode.Add)
    {
        base.UpdateCounter(amount, mode);

        // Keep track of added values.
        if (mode == UpdateMode.Add)
        {
            oldValues.Add(new StackValue(_resetTime, amount));
            enabled = true;
        }

    }

    private void FixedUpdate()
    {
        for (int i = oldValues.Count - 1; i >= 0; --i)
        {
            StackValue value = oldValues[i];
            value.timer -= Time.deltaTime;
            if (value.timer < 0.0f)
            {
                base.UpdateCounter(value.value, UpdateMode.Sub);
                oldValues.RemoveAt(i);
            }
            else
            {
                oldValues[i] = value;
            }
        }

        if (oldValues.Count == 0)
        {
            enabled = false;
        }
    }
}
