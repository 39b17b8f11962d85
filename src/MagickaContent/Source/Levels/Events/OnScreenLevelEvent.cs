/*
 * Fires a level event each time this object's position comes into camera view while its condition
 * holds, checked on every pauseable fixed update; a positive fire limit destroys the object once
 * it is reached.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event objects/On screen event")]
public class OnScreenLevelEvent : PauseableUpdateBehaviour
{
    [SerializeField]
    private int _eventId;
    [SerializeField]
    private int _fireCount;

    private LevelEventConditionOwner condition;
    private int fireCounter;
    /// <summary>
    /// Set on entry so the event fires only once per visit; cleared when the object is hidden or
    /// the condition fails, which allows a later refire.
    /// </summary>
    private bool isOnScreen;

    protected override void Awake()
    {
        base.Awake();

        condition = LevelEventConditionOwner.GetOrCreate(gameObject);
    }

    protected override void DoFixedUpdate()
    {
        if (Services.CameraFollow == null)
            return;

        bool visible = Services.Camera.IsVisible(transform.position, 0f);
        if (visible && condition.IsTrue)
        {
            if (!isOnScreen)
            {
                isOnScreen = true;
                fireCounter++;
                Services.LevelManager.LevelData.FireRawEvent(_eventId);
                if (_fireCount > 0 && fireCounter >= _fireCount)
                    Destroy(gameObject);
            }
        }
        else
            isOnScreen = false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position, 0.5f);
    }
}
