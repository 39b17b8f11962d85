using UnityEngine;

/// <summary>
/// Flying familiar (for flying sheeps, parrots etc.)
/// </summary>
/// @ingroup Gameplay
public abstract class FlyingFamiliar : FamiliarBase
{
	#region Designer properties
	/// <summary>
	/// Where is the Y coordinate when resurrected?
	/// </summary>
    [SerializeField]
	private float _respawnY = 13f;
	
	/// <summary>
	/// The wanted distance to the owner
	/// </summary>
    [SerializeField]
    private Vector2 _wantedDistance = Vector2.zero;
	
	/// <summary>
	/// The wanted height above the owner (will be added to the offset)
	/// </summary>
    [SerializeField]
    private float _wantedHeight = 0.5f;
	
	/// <summary>
	/// How often should we adjust (change heading) ourselves?
	/// </summary>
	[SerializeField]
    private float _wanderTimer = 1f;
	
	/// <summary>
	/// The maximum wandering angle (in each timer cycle)
	/// </summary>
    [SerializeField]
    private float _wanderAngleMax = 45f;

    /// <summary>
    /// Determines if the wandering angle is turned to look at the direction its flying towards
    /// </summary>
    [SerializeField]
    private bool _turnToDirection;
	
	/// <summary>
	/// Should be identical to the camera's x-axis
	/// </summary>
    [SerializeField]
	private Vector3 _xAxis = Vector3.right;
	
	/// <summary>
	/// Should be identical to the camera's z-axis (when looking at an XY plane without a Z axis rotation)
	/// </summary>
    [SerializeField]
	private Vector3 _yAxis = Vector3.forward;
	
	/// <summary>
	/// Move factor
	/// </summary>
    [SerializeField]
	private float _moveFactor = 0.5f;
	
	/// <summary>
	/// Accelerating factor
	/// </summary>
    [SerializeField]
	private float _accelerateFactor = 0.5f;
	#endregion
	
	#region Implementations
	private Transform target;
	private float timer;
	private Vector3 currentOffset;
	private Vector3 velocity = Vector3.zero;
	private float wanderAngle = 0f;
	#endregion
	
	#region Properties
	protected Transform Target { get { return target; } }
	protected float WantedHeight { get { return _wantedHeight; } }
	#endregion
	
	#region Overrides
	/// <summary>
	/// Attach overriden
	/// </summary>
	public override void Attach(Transform trans)
	{
		target = trans;
		transform.position = trans.position;
		// A zero timer makes the next UpdateFlying pick an offset at once.
		timer = 0f;
		Vector3 scale = trans.lossyScale;
		// Abs keeps a mirrored owner from inverting the graphics.
		graphics.BaseScale *= Mathf.Abs(scale.x);
		Utility.SetLayer(graphics.gameObject, (UnityLayer)trans.gameObject.layer);
	}
	#endregion
	
	#region Constructors
	protected FlyingFamiliar() { }
	#endregion
	
	#region Abstract implementations
	/// <summary>
	/// Resurrected overriden
	/// </summary>
	protected override void Resurrected()
	{
		Vector3 pos = transform.position;
		pos.y = _respawnY;
		transform.position = pos;
	}
	#endregion
	
	#region Methods
	private void DoMove(Vector3 T, float speedMul)
	{
		Vector3 spn = transform.position;
		Vector3 d = (T - spn) * _moveFactor;
		// Eases velocity toward d by a fraction of _accelerateFactor * deltaTime per frame. d
		// grows with distance, so the familiar slows as it closes in. For example, 4 units away
		// with _moveFactor 0.5 gives a wanted velocity of 2.
		velocity = velocity + (d - velocity) * _accelerateFactor * Time.deltaTime;
		spn += velocity * Time.deltaTime * speedMul;
		transform.position = spn;
	}
	
	/// <summary>
	/// Updates the flying logic
	/// </summary>
	protected void UpdateFlying(float speedMul = 1f)
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			// The angle accumulates, so the heading drifts as a random walk. Only each step is
			// bounded by _wanderAngleMax, not the total angle.
			wanderAngle += Random.Range(-_wanderAngleMax, _wanderAngleMax);

			// Calculate wandering direction
			float a = Mathf.Cos(Mathf.Deg2Rad * wanderAngle);
			float b = Mathf.Sin(Mathf.Deg2Rad * wanderAngle);
			Vector3 w = _xAxis * a + _yAxis * b;
			
			// Fix distance
			w.x *= _wantedDistance.x;
			w.z *= _wantedDistance.y;
			
			// Set new wandering direction
			currentOffset = w;
			// Height is added after the distance scaling, so _wantedDistance never scales it.
			currentOffset.y += _wantedHeight;

            timer = _wanderTimer;
		}
		Vector3 T = target.position;
		// Once the level has ended, the familiar heads for the respawn height instead of the
		// owner's height.
		if (Services.LevelManager.HasEnded)
			T.y = _respawnY;
		// The offset is scaled by the owner's absolute X scale, so a mirrored owner (negative
		// scale) does not flip the hover point, matching the scaling done in Attach.
		Vector3 w2 = T + currentOffset * Mathf.Abs(target.lossyScale.x);
        DoMove(w2, speedMul);

        if (_turnToDirection)
            graphics.TurnTo(velocity.x);
	}
	
	/// <summary>
	/// Overrides the wanted behaviour and move to a certain position
	/// </summary>
	protected void UpdateFlying(Vector3 wantedTarget, float speedMul = 1f)
	{
        DoMove(wantedTarget, speedMul);
	}
	#endregion
}
