/*
 * Raises a raw level event when a matched entity enters a rectangle centred on this object while
 * its condition owner holds. The entity is looked up in Start or, if it is absent, caught later
 * through BaseEntity.OnEntityCreated. Each fixed update tests the position, and isAtPosition makes
 * the event fire once per entry rather than on every step.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event objects/Entity position")]
public class EntityPositionEvent : PauseableUpdateBehaviour
{
    [SerializeField]
    private int _eventId;
    [SerializeField]
    private int _fireCount;
    [SerializeField]
    private EntityMatcher _entity;
    [SerializeField]
    private bool _waitForUnpause;
    [SerializeField]
    private Vector2 _areaSize = Vector2.one;

    private LevelEventConditionOwner condition;
    private IEntity entity;
    private GameObject refObj;
    private int fireCounter;
    private bool isAtPosition;
    private bool isChecking;

    protected override void Awake()
    {
        base.Awake();
        condition = LevelEventConditionOwner.GetOrCreate(gameObject);
    }

    private void Start()
    {
        entity = BaseEntity.GetEntity(_entity);
        if (entity != null)
            refObj = entity.GameObject;
        else
        {
            BaseEntity.OnEntityCreated += EntityCreated;
            // isChecking records the subscription so that OnDestroy removes it only while it is
            // still active.
            isChecking = true;
        }
    }

    protected override void OnDestroy()
    {
        if (isChecking)
            BaseEntity.OnEntityCreated -= EntityCreated;
        base.OnDestroy();
    }

    private void EntityCreated(IEntity entity)
    {
        if (_entity.Match(entity))
        {
            this.entity = entity;
            refObj = entity.GameObject;
            // Only the first matching entity is kept, and the subscription ends here.
            BaseEntity.OnEntityCreated -= EntityCreated;
            isChecking = false;
        }
    }

    protected override void DoFixedUpdate()
    {
        // While scripted movement runs, the check is skipped and isAtPosition keeps its value.
        if (_waitForUnpause && Services.WizardInput.InScriptedMovement)
            return;

        bool isInside = false;
        // refObj is a Unity object, so this is false once the entity's GameObject has been
        // destroyed as well as before the entity is found.
        if (refObj != null)
        {
            WorldPosition wp = entity.Position;
            Vector2 areaMin = _areaSize;
            // The area is inclusive on all sides: centred at (10, 4) with size (2, 1), it spans x
            // 9 to 11 and y 3.5 to 4.5.
            areaMin.x = transform.position.x - areaMin.x * 0.5f;
            areaMin.y = transform.position.y - areaMin.y * 0.5f;
            if (wp.X >= areaMin.x && wp.X <= areaMin.x + _areaSize.x &&
                wp.Y >= areaMin.y && wp.Y <= areaMin.y + _areaSize.y)
            {
                isInside = true;
            }
        }

        // Leaving the area, or the condition turning false, resets isAtPosition so the next entry
        // can fire.
        if (isInside && condition.IsTrue)
        {
            if (!isAtPosition)
            {
                isAtPosition = true;
                fireCounter++;
                Services.LevelManager.LevelData.FireRawEvent(_eventId);
                // With _fireCount 0 or 1, the first entry already satisfies this, so the object is
                // destroyed after one event.
                if (fireCounter > 0 && fireCounter >= _fireCount)
                    Destroy(gameObject);
            }
        }
        else
            isAtPosition = false;
    }

    private void OnDrawGizmos()
    {
        Color c = Color.green;
        c.a = 0.25f;
        Gizmos.color = c;
        Gizmos.DrawCube(transform.position, (Vector3)_areaSize);
    }
}
