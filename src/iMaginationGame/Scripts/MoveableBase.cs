/*
 * Moves a rigidbody-driven object toward a target point on each fixed step, with optional obstacle
 * avoidance. DoFixedUpdate runs the cycle. It clears the planned velocity unless the object is
 * avoiding, and UpdateMovement aims that velocity at Target or snaps onto the target.
 * UpdateSteering then periodically casts three traces and bends the velocity away from any hits.
 * Finally, UpdatePhysics adds the decaying external Velocity, writes the sum to the rigidbody and
 * copies the transform back into the Positionable.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class MoveableBase : PauseableUpdateBehaviour {
	[System.Serializable]
	public class MoveableInfo {
		[SerializeField] private float _speed = 1.0f;
		[SerializeField] private float _runSpeed = 2.0f;
		[SerializeField] private float _moveFriction = 0.4f;
		[SerializeField] private bool _steering = true;
		[SerializeField] private float _traceLength = 1.0f;
		[SerializeField] private Vector2 _whiskerOffset = new Vector2(0.6f, 0.6f);
		[SerializeField] private float _steerTime = 0.5f;

		public float MoveSpeed {
			get { return _speed; }
		}

		public float RunSpeed {
			get { return _runSpeed; }
		}

		public float MoveFriction {
			get { return _moveFriction; }
		}

		public bool Steering {
			get { return _steering; }
		}

		public float TraceLength {
			get { return _traceLength; }
		}

		public Vector2 WhiskerOffset {
			get { return _whiskerOffset; }
		}

		public float SteerTime {
			get { return _steerTime; }
		}
	}

	protected MoveableInfo info;
	protected float speedMultiplier = 1.0f;
	protected float speedModifier = 1.0f;
	protected Positionable positionable;
	protected StatusableBase statusable;
	protected ILogicModifier modifier;
	protected bool isMoving;
	protected bool isAvoiding;
	protected WorldPosition targetPoint;
	protected Vector2 moveVelocity;
	/// <summary>
	/// Counts down to the next steering trace; when steering is off or the object is stopped, it
	/// instead times out any remaining avoidance.
	/// </summary>
	private float steerTimer;
	/// <summary>
	/// Holds only the colliders that pausing turned off, so resuming re-enables those and leaves
	/// already-disabled ones off.
	/// </summary>
	private List<Collider> saveDisabledColliders = new List<Collider>();

	protected MoveableInfo Info {
		set { info = value; }
	}

	public Vector2 Velocity { get; protected set; }

	public WorldPosition Target {
		get { return targetPoint; }
		// Assigning a target restarts movement and drops avoidance; the equipment speed modifier
		// is read only here, so it stays fixed until the next target.
		set {
			targetPoint = value;
			isMoving = true;
			isAvoiding = false;

			speedModifier = 1.0f;
			if (modifier != null) {
				speedModifier = modifier.MoveSpeedModifier();
			}
		}
	}

	public float CurrentSpeed {
		get;
		set;
	}

	public void AddVelocity(Vector2 vel) {
		Velocity += vel;
	}

	public bool IsMoving {
		get { return isMoving; }
		set {
			// Only false has an effect: it halts the body and pins the target to the current
			// position; assigning true is ignored.
			if (!value) {
				rigidbody.velocity = Vector3.zero;
				isMoving = false;
				targetPoint = positionable.Position;
				isAvoiding = false;
			}
		}
	}

	public bool IsAvoiding {
		get { return isAvoiding; }
	}

	public float MoveSpeed {
		get { return info.MoveSpeed; }
	}

	public float RunSpeed {
		get { return info.RunSpeed; }
	}


	public float SpeedMultiplier {
		set { speedMultiplier = value; }
	}

	public void ResetSpeedMultiplier() {
		speedMultiplier = 1.0f;
	}

	protected override void Awake() {
		base.Awake();

		positionable = GetComponent<Positionable>();
		statusable = GetComponent<StatusableBase>();
		modifier = GetComponent<EquipableBase>();

		// info must already be set here; a random first delay spreads the steering traces of
		// different objects across frames.
		steerTimer = Random.Range(0.0f, info.SteerTime);
		CurrentSpeed = info.MoveSpeed;
	}

	private void UpdateMovement() {
		if ((statusable == null || !statusable.IsFrozen) && isMoving) {
			WorldPosition pos = positionable.Position;
			float distanceSquared = WorldPosition.DistanceSquared(pos, targetPoint);

			// Example: multipliers of 1, CurrentSpeed 2 and a 0.02 s step give 0.04, so the object
			// snaps onto the target once within 0.04.
			float stepLength = speedMultiplier * speedModifier * CurrentSpeed * Time.deltaTime;

			if (distanceSquared > stepLength * stepLength) {
				// not at target, move straight
				if (!isAvoiding) {
					var moveDirection = targetPoint - pos;
					moveVelocity = new Vector2(moveDirection.x, moveDirection.y);

					// Only move with full speed if the target is far away
					var distance = moveVelocity.magnitude;
					if (distance > stepLength) {
						moveVelocity *= CurrentSpeed / distance;
					}
				}
			} else {
				// at target, set to exact position
				positionable.Position = targetPoint;
				isMoving = false;
				moveVelocity = Vector2.zero;
				isAvoiding = false;
			}
		}
	}

	private bool TraceObstacleLine(Vector3 from, Vector2 dir, out float len, out Vector2 normal) {
		var to = from + new Vector3(dir.x, dir.y);
		normal = Vector2.zero;

		// An out-of-bounds end point whose normal has an almost zero x counts as a hit, with len
		// taken from the unnormalized normal's magnitude.
		if (positionable.GetOutOfBounds(to, ref normal) && Mathf.Abs(normal.x) < 0.001f) {
			// need to bounce
			len = normal.magnitude;
			normal.Normalize();
			return true;
		}

		var diff = to - from;
		float d = diff.magnitude;
		if (d > 0.001f) {
			diff /= d;

			var ray = new Ray(from, diff);
			RaycastHit hit;
			// On a hit, len becomes the part of the trace beyond the obstacle, so nearer obstacles
			// give larger values.
			if (Physics.SphereCast(ray, 0.1f, out hit, d, 512)) {
				len = d - hit.distance;
				normal = hit.normal;
				return true;
			}
		}

		len = Vector3.Distance(to, from);
		normal = Vector2.zero;
		return false;
	}

	public bool CanMoveTowards(Vector3 target) {
		var from = (Vector3) positionable.Position.ToHeight(0.2f);
		var up = ((Vector2) (target - from).normalized);
		var dir = up * info.TraceLength;

		float len;
		Vector2 normal;
		return !TraceObstacleLine(from, dir, out len, out normal);
	}

	private void UpdateSteering() {
	    if (!info.Steering || !isMoving) {
	        if (isAvoiding) {
	            steerTimer -= Time.deltaTime;
	            if (steerTimer <= 0.0f) {
	                isAvoiding = false;
	            }
	        }
	        return;
	    }

	    steerTimer -= Time.deltaTime;
	    if (steerTimer > 0.0f) {
	        return;
	    }

	    steerTimer = info.SteerTime;

	    var from = (Vector3) positionable.Position.ToHeight(0.2f);
	    var up = ((Vector2) moveVelocity).normalized;
	    // side is up turned a quarter turn, so the two diagonal whiskers lean WhiskerOffset.y to
	    // either side of travel.
	    var side = new Vector2(up.y, -up.x);

	    var forward = up * info.TraceLength;
	    var left = up * info.WhiskerOffset.x + side * info.WhiskerOffset.y;
	    var right = up * info.WhiskerOffset.x - side * info.WhiskerOffset.y;

	    var desiredAdjust = Vector2.zero;

	    float len;
	    Vector2 normal;
	    bool hit = false;

	    // forward
	    if (TraceObstacleLine(from, forward, out len, out normal)) {
	        // Each hit adds its normal weighted by the fraction of the whisker past the obstacle:
	        // a 1-unit trace hitting at 0.25 adds the normal times 0.75.
	        desiredAdjust += normal * (len / forward.magnitude);
	        hit = true;
	    }

	    if (TraceObstacleLine(from, left, out len, out normal)) {
	        desiredAdjust += normal * (len / left.magnitude);
	        hit = true;
	    }

	    if (TraceObstacleLine(from, right, out len, out normal)) {
	        desiredAdjust += normal * (len / right.magnitude);
	        hit = true;
	    }

	    if (hit) {
	        // The push is blended into the current velocity and renormalized, so only the
	        // direction changes and the speed stays CurrentSpeed.
	        moveVelocity = desiredAdjust * CurrentSpeed + moveVelocity;
            moveVelocity.Normalize();
            moveVelocity *= CurrentSpeed;
	    }

	    // A hit keeps the deflected velocity for the following steps, because neither
	    // DoFixedUpdate nor UpdateMovement overwrites moveVelocity while avoiding.
	    isAvoiding = hit;
	}

    protected void UpdatePhysics(float moveScale) {
		Vector2 velocity = Velocity + moveVelocity * moveScale;
		// Raising friction to the power 60 times the step keeps decay per second independent of
		// the step: 0.4 per step at 1/60 s, 0.16 at 1/30 s.
		float friction = Mathf.Pow(info.MoveFriction, 60 * Time.fixedDeltaTime);
		Velocity *= friction;

		rigidbody.velocity = velocity;

		// save position
		positionable.Position = transform.position;
	}

	protected override void OnPauseChange(bool pause) {
		if (pause) {
			rigidbody.velocity = Vector3.zero;
			Collider[] colliders = GetComponentsInChildren<Collider>();
			foreach (Collider collider in colliders) {
				if (collider.enabled) {
					collider.enabled = false;
					saveDisabledColliders.Add(collider);
				}
			}
		} else {
			foreach (Collider collider in saveDisabledColliders) {
				collider.enabled = true;
			}
			saveDisabledColliders.Clear();
		}
	}

	protected override void DoFixedUpdate() {
	    if (!isAvoiding) {
	        moveVelocity = Vector2.zero;
	    }

		UpdateMovement();
		UpdateSteering();

		var totalSpeedMultiplier = speedMultiplier * speedModifier;

		// Status effects scale only the planned movement, not the external Velocity.
		if (statusable != null) {
			totalSpeedMultiplier *= statusable.SpeedMultiplier;
		}

		UpdatePhysics(totalSpeedMultiplier);
	}
}
