/*
 * Raises a raw level event every _time seconds while its condition owner holds, optionally
 * destroying itself after _fireCount events. The timer counts down only while the condition is
 * true, and it restarts from _time whenever the object is disabled.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event objects/Timed event")]
public class TimedLevelEvent : PauseableUpdateBehaviour
{
    [SerializeField]
    private int _eventId;
    [SerializeField]
    private int _fireCount;
    [SerializeField]
    private bool _disableOnAwake;
    [SerializeField]
    private float _time = 1f;

    private float timer;
    private int fireCounter;
    private LevelEventConditionOwner condition;

    protected override void Awake()
    {
        base.Awake();

        condition = LevelEventConditionOwner.GetOrCreate(gameObject);

        if (_disableOnAwake)
            NGUITools.SetActive(gameObject, false);
    }

    private void Start()
    {
        timer = _time;
    }

    private void OnDisable()
    {
        timer = _time;
    }

    protected override void DoFixedUpdate()
    {
        if (condition.IsTrue)
        {
            timer -= Time.deltaTime;
            // A _fireCount of 0 or less repeats forever. With _time 1 and _fireCount 3, it fires
            // after about 1, 2 and 3 seconds of true condition and is then destroyed.
            if (timer <= 0f)
            {
                timer = _time;
                fireCounter++;
                Services.LevelManager.LevelData.FireRawEvent(_eventId);
                if (_fireCount > 0 && fireCounter >= _fireCount)
                    Destroy(gameObject);
            }
        }
    }
}
