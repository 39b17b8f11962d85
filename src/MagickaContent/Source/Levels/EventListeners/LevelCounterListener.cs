/*
 * Fires OnFire when a LevelCounter reports a value inside a target range, counting such hits
 * through a min/max window. It listens to the counter's OnUpdate from Start until OnDestroy; with
 * no counter assigned it never fires.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Counter")]
public class LevelCounterListener : LevelEventListenerBase
{
    [SerializeField]
    private LevelCounter _counter;
    [SerializeField]
    private int _targetMinValue;
    [SerializeField]
    private int _targetMaxValue;
    [SerializeField]
    private int _countMin;
    [SerializeField]
    private int _countMax;

    private int fireCounter;

    public override event FireFunc OnFire;

    private void Start()
    {
        if (_counter != null)
            _counter.OnUpdate += OnValueUpdate;
    }

    private void OnDestroy()
    {
        if (_counter != null)
            _counter.OnUpdate -= OnValueUpdate;
    }

    private void OnValueUpdate(int value)
    {
        if (OnFire != null && CanFire && value >= _targetMinValue)
        {
            // An upper bound below the lower one disables it: with min 5 and max 0 any value of 5
            // or more qualifies, while with min 5 and max 8 only 5 to 8 do.
            if (_targetMaxValue < _targetMinValue || value <= _targetMaxValue)
            {
                fireCounter++;
                if (fireCounter >= _countMin && (_countMax <= 0 || fireCounter <= _countMax))
                    OnFire();
                if (_countMax > 0 && fireCounter >= _countMax)
                    GameObject.Destroy(gameObject);
            }
        }
    }
}
