/*
 * Moves a character toward one target position at constant speed, recomputing velocity each
 * physics step and handing the target to the sibling MoveableBase. MoveToPosition or SnapToNewPath
 * start a move, and FixedUpdate works only while currentPath is non-null, clearing it on arrival.
 * Stop clears it early. Horizontal direction changes and arrival are reported through optional
 * callbacks. Awake must have fetched the sibling components before any other method runs.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class PathFollower : MonoBehaviour
{
    public delegate void OnReachTargetFunc();
    public delegate void OnChangeDirectionFunc(bool positive);

    Positionable positionable;
    MoveableBase moveable;

    IWalkPath currentPath;
    float moveSpeed, previousMoveDirection;

    WorldPosition targetPosition;
    Vector2 velocity;

    int targetIndex;

    public Vector2 Velocity
    {
        get { return velocity; }
    }

    public bool ReachedTargetPosition { get; private set; }
    public OnReachTargetFunc OnReachTarget { get; set; }
    public OnChangeDirectionFunc OnChangeDirection { get; set; }

    public void SnapToNewPath(IWalkPath path)
    {
        // The position is set equal to the target, so the next FixedUpdate sees zero distance,
        // increments targetIndex to 1 and ends the move at once.
        positionable.Position = targetPosition = path.Start;
        
        currentPath = path;
        targetIndex = 0;
        ReachedTargetPosition = false;

        moveable.Target = targetPosition;
    }

    public void MoveToPosition(WorldPosition targetPosition, float moveSpeed)
    {
        currentPath = Services.LevelManager.GetMovementPath(positionable.Position, targetPosition);

        this.moveSpeed = moveSpeed;
        moveable.CurrentSpeed = moveSpeed;
        
        ReachedTargetPosition = false;
        
        targetIndex = 0;
        this.targetPosition = targetPosition;

        // Velocity stays zero until the next FixedUpdate computes it.
        velocity = new Vector2(0, 0);

        moveable.Target = this.targetPosition;

        // Direction is measured from the current X, so a target directly above or below (dir 0) is
        // reported as not positive.
        if (OnChangeDirection != null)
        {
            float dir = targetPosition.X - positionable.Position.X;
            OnChangeDirection(dir > 0);

            this.previousMoveDirection = dir;
        }
    }

    public void Stop()
    {
        // The arrival callback fires here only if a move was running, but ReachedTargetPosition is
        // left unchanged.
        if (currentPath != null)
        {
            currentPath = null;
            if (OnReachTarget != null)
            {
                OnReachTarget();
            }
        }

        velocity = new Vector2(0, 0);
        moveable.IsMoving = false;
    }

    void Awake()
    {
        moveable = GetComponent<MoveableBase>();
        positionable = GetComponent<Positionable>();
    }

    void FixedUpdate()
    {
        if (currentPath != null)
        {
            // A squared distance under 0.1 means the character is within about 0.32 units of the
            // target.
            if (WorldPosition.DistanceSquared(positionable.Position, targetPosition) < 0.1f)
            {
                targetIndex = ++targetIndex;
            }

            if (targetIndex < 1)
            {
                Vector3 d = targetPosition - positionable.Position;
                velocity = new Vector2(d.x, d.y);

                // Scales the direction to length moveSpeed; for example d = (3, 4) and speed 2
                // give (1.2, 1.6).
                velocity = velocity * (moveSpeed / velocity.magnitude);

                // Mathf.Sign returns 1 for zero, so a previous direction of 0 counts as positive.
                if (OnChangeDirection != null && Mathf.Sign(velocity.x) != Mathf.Sign(previousMoveDirection))
                {
                    OnChangeDirection(velocity.x > 0);
                    previousMoveDirection = velocity.x;
                }
            }
            else
            {
                ReachedTargetPosition = true;

                currentPath = null;
                if (OnReachTarget != null)
                {
                    OnReachTarget();
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the camera raycast at the target hits a collider on a walkable layer.
    /// A non-walkable hit, or no hit, gives false.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public bool CanMoveTo(WorldPosition targetPosition)
    {
        RaycastHit hit;
        if (Services.Camera.Raycast(targetPosition, out hit, UnityLayerMasks.Walkable | UnityLayerMasks.NonWalkable))
        {
            UnityLayerMasks match = Utility.ToLayerMask((UnityLayer)hit.collider.gameObject.layer);
            if ((match & UnityLayerMasks.Walkable) != 0)
            {
                return true;
            }
        }

        return false;
    }
}
