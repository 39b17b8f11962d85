using UnityEngine;

/// <summary>
/// Used for flying entities
/// </summary>
[AddComponentMenu("iMagicka/Entity components/Flying")]
public class MoveableFly : MoveableBase
{
	[SerializeField]
	private MoveableInfo _info;

	[SerializeField]
	// Acceleration of the flying movement
	private float _acceleration = 1f;

	[SerializeField]
	// The flying friction
	private float _flyFriction = 0.95f;

	protected override void Awake ()
	{
		Info = _info;
		base.Awake ();
	}

	protected override void DoFixedUpdate ()
	{
		if (!isAvoiding && !isMoving) {
			// Calculate the friction based on the current frame rate and then update the velocity
			float friction = Mathf.Pow (_flyFriction, 60f * Time.fixedDeltaTime);
            moveVelocity *= friction;
		}

		// Update the movement and then finally the physics
		float mul = speedMultiplier;
		if (statusable != null)
			mul *= statusable.SpeedMultiplier;

		UpdateMovement (mul);
		UpdatePhysics (mul);
	}

	private void UpdateMovement (float multiplier)
	{
        if ((statusable != null && statusable.IsFrozen) || !isMoving) return;
		WorldPosition _position = positionable.Position;
        float sqrdist = WorldPosition.DistanceSquared(_position, targetPoint);
        // A squared distance of 0.1 is an arrival radius of about 0.32 units.
        if (sqrdist <= 0.1f)
        {
            isMoving = isAvoiding = false;
            return;
        }

        // While avoiding, the arrival check still runs but no steering is added.
        if (isAvoiding) return;

        Vector2 dir = new Vector2(targetPoint.X - _position.X, targetPoint.Y - _position.Y);
        dir.Normalize();
        dir *= _acceleration * Time.deltaTime * multiplier;
        moveVelocity = moveVelocity + dir;

        sqrdist = moveVelocity.sqrMagnitude;
        float maxSpeed = info.MoveSpeed * info.MoveSpeed;
        if (sqrdist > maxSpeed)
        {
            // Rescales to exactly MoveSpeed and keeps the direction. For example, speed 5 with
            // MoveSpeed 3 multiplies by 0.6.
            moveVelocity *= info.MoveSpeed / Mathf.Sqrt(sqrdist);
        }
	}
}
