/*
 * Staff equipment that rides on a body-part transform of the wearer's graphics and can be thrown.
 * Once thrown it flies, spins, bounces, sticks in the ground or topples, then flies back when
 * reattached. EnableGraphics parents it and records the parent, angles and scale that the return
 * flight restores. Throw unparents it with a random velocity and spin and turns the component on.
 * FixedUpdate then runs either the flight or the return simulation in the XY plane, and turns the
 * component off once the staff rests or is home. Level events fire after enough spins or on
 * sticking, but only for the local wizard's staff.
 */
using System;
using UnityEngine;

/// <summary>
/// Special equipment item which makes weapon like swinging
/// effects on the character.
/// </summary>
[AddComponentMenu("iMagicka/Items/Types/Basic staff")]
public class ItemStaff : EquipableItem
{
    /// <summary>
    /// Downward acceleration, in units per second squared, for the thrown staff; one fifth of it
    /// drives the toppling spin.
    /// </summary>
    private const float Gravity = 30f;

    //How long the staff should extend outwards to calculate
    //the tip
    [SerializeField]
    private float _length = 1.0f;

    /// <summary>
    /// When false, a fast ground hit always bounces and never sticks.
    /// </summary>
    [SerializeField]
    private bool _shouldStickToGround = true;

    //The angle which a thrown staff should stick to the ground
    [SerializeField]
    private float _stickToGroundAngle = 5.5f;

	/// <summary>
	/// Body part the staff is parented to; when the graphics lack that part, the graphics root is
	/// used instead.
	/// </summary>
	[SerializeField]
	BaseGraphics.TransformType _attachTo = BaseGraphics.TransformType.Staff;

    //The angle which a thrown staff should have when toppled
    [SerializeField]
    private float _restAngle = 90f;

    //How far it should spin in rotations before an event is triggered
    [SerializeField]
    private int _rotationsForEvent = 3;

    //How long it should vibrate once stuck
    [SerializeField]
    private float _vibrateTime = 0.5f;

    //How far to the left and right of the origin it can vibrate
    [SerializeField]
    private float _vibrateMaxAmp = 0.125f;

    //How fast the staff vibraties in hertz
    [SerializeField]
    private float _vibrateFreq = 25f;

	/// <summary>
	/// Optional sound played at the staff's position when it sticks.
	/// </summary>
	[SerializeField]
	SoundClip _stickToGrounSound = null;

    /// <summary>
    /// Raw level event id, fired once per throw after _rotationsForEvent full turns.
    /// </summary>
    [SerializeField]
    private int _rotationEventId = -5501;

    /// <summary>
    /// Raw level event id, fired when the staff sticks in the ground.
    /// </summary>
    [SerializeField]
    private int _stuckEventId = -5502;

    public override int Priority
    {
        get { return 2; }
    }

    public override void EnableGraphics(BaseGraphics graphics)
    {
		// The current local position becomes the offset restored on the bone; the rotation is
		// forced to a fixed (90, -90, 0) and the scale is kept.
		localPosition = transform.localPosition;
        Vector3 localScale = transform.localScale;
		Vector3 localRotation = new Vector3(90, -90, 0);
		Transform myTransform = graphics.GetTransform(_attachTo);
		if (myTransform != null)
		{
			transform.parent = myTransform;
		}
		else
		{
			transform.parent = graphics.transform;
		}
		transform.localPosition = localPosition;
        transform.localScale = localScale;
		transform.localEulerAngles = localRotation;
		// These values are recorded so the return flight knows its target and what to restore on
		// arrival.
		saveTransform = transform.parent;
		saveAngles = transform.localEulerAngles;
        saveScale = transform.localScale;

        Utility.SetLayer(gameObject, (UnityLayer)graphics.gameObject.layer);
        // Simulation stays idle while the staff is held; Throw and Reattach turn it back on.
        enabled = false;
    }

    public override void DoDisableGraphics()
    {
        Destroy(gameObject);
    }

    protected override void DoEnable(IEntity entity)
    {
        // Stored so Throw can tell whether this staff belongs to the local wizard.
        myEntity = entity;
        BaseGraphics gfx = entity.Graphics;
        EnableGraphics(gfx);
    }

    protected override void DoDisable()
    {
        DisableGraphics();
    }

    public override ItemType Type
    {
        get { return ItemType.Staff; }
    }

    public override void DoShowGraphics(bool show)
    {
        NGUITools.SetActive(gameObject, show);
    }

    /// <summary>
    /// Local offset captured in EnableGraphics; the return flight also adds it to the parent's
    /// world position to form its target.
    /// </summary>
    private Vector3 localPosition;
    private Transform saveTransform;

    private Vector3 saveAngles = Vector3.zero;
    private Vector3 saveScale = Vector3.one;

    private Vector3 velocity = Vector3.zero;
    private Vector3 stuckPos = Vector3.zero;
    /// <summary>
    /// Cleared for other players' staffs so that only the owner fires level events.
    /// </summary>
    private bool shouldSendStuckEvent = true;

    /// <summary>
    /// Selects the return-flight branch of FixedUpdate instead of the thrown simulation.
    /// </summary>
    private bool flyToSaveTransform = false;

    private bool sentRotationEvent = false;

    private bool stuckVibrate = false;

    /// <summary>
    /// Spin in degrees per second about Z; the sign gives the direction.
    /// </summary>
    private float spinSpeed;

    /// <summary>
    /// Signed count of full turns, changed each time the wrapped angle jumps across ±180.
    /// </summary>
    private int rotations;

    //Counts down as long as the staff is vibrating.
    private float vibrateTimer = 0f;

    private IEntity myEntity;

    public override void Throw(Vector3 dirScale)
    {
        flyToSaveTransform = false;
        stuckVibrate = false;
        enabled = true;

        // Throw strength is the input length clamped to 0.5–2 and multiplied by 4, giving 2 to 8;
        // for example, magnitude 3 gives 8.
        float throwVar = Mathf.Clamp(dirScale.magnitude, 0.5f, 2.0f) * 4.0f;

        dirScale.Normalize();

        // Horizontal speed is a random value within ±throwVar times direction x, and vertical
        // speed is 3 to 9 times throwVar times direction y. Z stays 0, so the flight keeps one
        // depth.
        velocity = new Vector3(UnityEngine.Random.Range(-1f, 1f) * dirScale.x * throwVar,
                               UnityEngine.Random.Range(1f, 3f) * dirScale.y * throwVar * 3f,
                               0);

        // Spin is 90–720 degrees per second, with its sign chosen by a coin flip.
        spinSpeed = UnityEngine.Random.Range(90f, 720f);
        if (UnityEngine.Random.value < 0.5f)
        {
            spinSpeed = -spinSpeed;
        }

        // Unparenting moves the staff in world space, and the saved scale is reapplied without the
        // parent's.
        transform.parent = null;
        transform.localScale = saveScale;
        sentRotationEvent = false;
        shouldSendStuckEvent = true;
        // Other entities' staffs mark both events as already handled, so they never fire.
        if (myEntity != Services.GetLocalWizard().ActualEntity)
        {
            sentRotationEvent = true;
            shouldSendStuckEvent = false;
        }

        rotations = 0;
    }

    /// <summary>
    /// Only starts the return flight; FixedUpdate reparents the staff when it is close enough.
    /// </summary>
    public override void Reattach()
    {
        flyToSaveTransform = true;
        enabled = true;
    }

    private void FixedUpdate()
    {
        if (flyToSaveTransform)
        {
            Vector3 pos = transform.position;
            Vector3 rot = transform.localEulerAngles;
            // The target is the saved parent's world position plus the stored local offset,
            // applied as a world offset.
            Vector3 reqPos = saveTransform.position + localPosition;
            Vector3 reqRot = saveTransform.eulerAngles;

            Vector3 deltaPos = reqPos - pos;
            float deltaRot = reqRot.z - rot.z;

            // Each step covers a fixed share of the remaining gap per second (4× for position, 10×
            // for angle), so the approach slows as it nears the target.
            pos += deltaPos * 4f * Time.deltaTime;
            rot.z += deltaRot * 10f * Time.deltaTime;

            transform.position = pos;
            transform.localEulerAngles = rot;

            // Snaps home within about 0.71 units (squared distance 0.5), restores the saved
            // transform and stops updating.
            if (deltaPos.sqrMagnitude < 0.5f)
            {
                transform.parent = saveTransform;
                transform.localEulerAngles = saveAngles;
                transform.localPosition = localPosition;
                transform.localScale = saveScale;
                enabled = false;
            }
        }
        else
        {
            Vector3 pos = transform.position;
            Vector3 rot = transform.localEulerAngles;

            if (!stuckVibrate)
            {
                pos += velocity * Time.deltaTime;
                float rotBefore = rot.z;
                // Wrapping the angle into -180..180 makes a full turn show up as a jump backwards
                // for positive spin or forwards for negative spin.
                rot.z = Utility.Cycle(rot.z + spinSpeed * Time.deltaTime, -180, 180);
                transform.localEulerAngles = rot;

                if (!sentRotationEvent)
                {
                    // Unity reports local Euler angles in 0..360, so the previous angle is wrapped
                    // the same way before the comparison.
                    rotBefore = Utility.Cycle(rotBefore, -180, 180);
                    if (spinSpeed < 0 && rot.z > rotBefore)
                    {
                        rotations--;
                    }
                    else if (spinSpeed > 0 && rot.z < rotBefore)
                    {
                        rotations++;
                    }

                    // For example, with 3 the event fires on the third wrap in either direction,
                    // and only once per throw.
                    if (Mathf.Abs(rotations) >= _rotationsForEvent)
                    {
                        Services.LevelManager.LevelData.FireRawEvent(_rotationEventId);
                        sentRotationEvent = true;
                    }
                }
                

                Vector2 angleVector = new Vector2(Mathf.Cos(rot.z * Mathf.Deg2Rad), Mathf.Sin(rot.z * Mathf.Deg2Rad));

                // Height of the staff's centre above the floor: _length × |cos angle|. Near 0°
                // (the sticking range) the centre sits a full _length up; at 90° (the rest angle)
                // it sits on the floor.
                float yMul = Mathf.Abs(_length * angleVector.x);

                bool isTouchingGround = false;

                // The floor height comes from the staff's current depth.
                float floorY = WorldPosition.GetGroundPlaneForDepth(transform.position.z);
               

                // Contact counts only while moving down or still, so a staff just bounced upward
                // is not caught again while still below the floor.
                if (pos.y < floorY+yMul && velocity.y <= 0)
                {
                    // Each ground contact halves the horizontal speed.
                    velocity.x *= 0.5f;
                    pos.y = floorY + yMul;
                    // Above speed 1 the hit is an impact that sticks or bounces; at or below it,
                    // the staff topples toward rest.
                    if (velocity.magnitude > 1.0f)
                    {
                        // Sticks only near 0°; at the default of 5.5, for example, 3° sticks and
                        // 10° bounces.
                        if (_shouldStickToGround && Mathf.Abs(rot.z) < _stickToGroundAngle)
                        {
                            if (shouldSendStuckEvent)
                            {
                                Services.LevelManager.LevelData.FireRawEvent(_stuckEventId);
                            }

                            stuckVibrate = true;
                            // Vibration is centred on the transform position from before this
                            // frame's step.
                            stuckPos = transform.position;
                            vibrateTimer = _vibrateTime;

	                    	if (_stickToGrounSound != null)
	                    	{
	                    		Services.SoundManager.PlayPositionedSound(_stickToGrounSound, transform.position);
	                    	}
                        }
                        else
                        {
                            // A bounce sends half the vertical speed back upward. The new spin is
                            // the cross product of the staff vector (flipped to point upward) and
                            // the new velocity, converted to degrees.
                            velocity.y = -velocity.y * 0.5f;

                            Vector3 dir = new Vector3(angleVector.x * _length, angleVector.y * _length, 0.0f);

                            if (angleVector.y < 0)
                                dir = -dir;

                            spinSpeed = Vector3.Cross(dir, velocity).z * Mathf.Rad2Deg;
                        }
                    }
                    else
                    {
                        Vector3 dir = new Vector3(angleVector.x * _length, angleVector.y * _length, 0.0f);
                        
                        if (angleVector.y < 0)
                            dir = -dir;

                        // On slow contact, a downward pull at one fifth of Gravity spins the staff
                        // over. It stops once |angle| is within 4° of _restAngle; for example, 87°
                        // stops at the default of 90.
                        Vector3 gravityDir = Vector3.down * (Gravity * 0.2f);

                        spinSpeed = -Vector3.Cross(dir, gravityDir).z * Mathf.Rad2Deg;

                        if (Mathf.Abs(Mathf.Abs(rot.z) - _restAngle) < 4.0f)
                        {
                            enabled = false;
                        }
                        // Marks the staff as supported, so gravity is skipped for this frame.
                        isTouchingGround = true;
                    }
                }

                if (!isTouchingGround)
                {
                    velocity.y = velocity.y - Gravity * Time.deltaTime;
                }

                transform.position = pos;
            }
            else
            {
                // Vibrates on x around stuckPos at _vibrateFreq Hz. The amplitude fades linearly
                // from _vibrateMaxAmp to zero as the timer runs out, so halfway through it is
                // half.
                vibrateTimer -= Time.deltaTime;

                float phase = vibrateTimer * (2 * Mathf.PI) * _vibrateFreq;
                
                float deltaX = _vibrateMaxAmp * Mathf.Sin(phase) * Mathf.Max(0,vibrateTimer/_vibrateTime);
                pos = stuckPos;
                pos.x += deltaX;

                transform.position = pos;

                rot.z = Utility.Cycle(rot.z, -180, 180);

                // Stop spinning
                rot.z -= rot.z * Time.deltaTime;

                // Each step removes a deltaTime share of the angle, so it decays steadily toward
                // 0°.
                transform.localEulerAngles = rot;
            }
        }
    }
}
