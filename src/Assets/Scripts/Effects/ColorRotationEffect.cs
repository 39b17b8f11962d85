/*
 * Drives a visual effect that cycles a material's color through a palette, fades its alpha in on
 * start and out on stop, spins an optional child object around its z axis, and can scale it along
 * a curve. Color and rotation advance in DoFixedUpdate until the fade-out finishes, and that
 * finish is what ReadyToBeRemoved reports. LateUpdate keeps the effect on its owner's position
 * plus an optional offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorRotationEffect : BaseEffect
{
	[SerializeField]
	private float _colorSpeed = 1;
	[SerializeField]
	private float _fadeSpeed = 1;
	[SerializeField]
	private float _rotationSpeed = 20;
	[SerializeField]
	private bool _useRotation = true;
	[SerializeField]
	private Color[] _colors;
	[SerializeField]
	private Transform _rotationObject;
	[SerializeField]
#pragma warning disable 414
	private bool _useEffectOffset = false;
#pragma warning restore 414
	[SerializeField]
	private bool _useScale;
	[SerializeField]
	private Vector3 _endScale = Vector3.one;
	[SerializeField]
	private AnimationCurve _scaleCurve;

	private Material colorMat;
	private float timer = 0;
	private float fadeTimer = 0;
	private Vector3 offset = Vector3.zero;

	private float rotationTimer = 0;
	private Transform trackingTarget;
	private Transform rotationParent;

	private Vector3 startScale = Vector3.one;
	private Vector3 realEndScale = Vector3.zero;

	private bool fadingIn = false;
	private bool fadingOut = false;
	private bool isDone = false;

	protected override void Awake()
	{
		base.Awake();

		MeshRenderer renderer = GetComponentInChildren<MeshRenderer>();

		// Reading renderer.material gives this renderer its own material copy, so OnDestroy
		// destroys it to avoid leaking it.
		colorMat = renderer.material;

		if (_rotationObject)
		{
			rotationParent = _rotationObject.transform.parent;
			if (_useScale)
			{
				startScale = _rotationObject.transform.localScale;
				// The end scale is relative to the start scale, e.g. start (2,2,2) and _endScale
				// (1.5,1,1) give (3,2,2).
				realEndScale.x = _endScale.x * startScale.x;
				realEndScale.y = _endScale.y * startScale.y;
				realEndScale.z = _endScale.z * startScale.z;
			}
		}
	}

	public void SetColors(List<Color> colors)
	{
		_colors = colors.ToArray();
	}

	protected override void OnDestroy()
	{
		if (colorMat != null)
		{
			Destroy(colorMat);
		}

		base.OnDestroy();
	}


	protected override bool ReadyToBeRemoved
	{
		get { return isDone; }
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		trackingTarget = effectParams.owner.transform;

		fadingIn = true;
		fadingOut = false;
		// fadeTimer restarts at zero on every start, but stopping keeps its current value, so a
		// fade-out begun mid fade-in starts from the partial alpha.
		fadeTimer = 0;
		isDone = false;
		if (_useEffectOffset)
		{
			offset = effectParams.offset;
		}
	}

	protected override void StopEffect()
	{
		fadingOut = true;
		fadingIn = false;
	}

	private void UpdateColor()
	{
		timer += Time.deltaTime * _colorSpeed;

		// With three colors, timer 2.4 blends _colors[2] toward _colors[0], while timer 1.4 blends
		// _colors[1] toward _colors[2].
		if (timer >= _colors.Length)
		{
			timer = 0;
		}

		Color square = _colors[Mathf.FloorToInt(timer)];
		Color newcolor = square;
		if (timer + 1 >= _colors.Length)
		{
			newcolor = _colors[0];
		}
		else
		{
			newcolor = _colors[Mathf.CeilToInt(timer)];
		}

		Color finalColor = square + (newcolor - square) * Utility.SawWave(timer);

		if (fadingIn || fadingOut)
		{
			fadeTimer += (fadingIn ? _fadeSpeed : -_fadeSpeed) * Time.deltaTime;
			if (fadingOut && fadeTimer <= 0)
			{
				fadeTimer = 0;
				isDone = true;
			}
			if (fadingIn && fadeTimer >= 1)
			{
				fadeTimer = 1;
				fadingIn = false;
			}
			// Alpha is overridden only while fading; once fade-in reaches 1, the palette color's
			// own alpha is used.
			finalColor.a = fadeTimer;
		}

		colorMat.color = finalColor;
	}

	private void UpdateRotation()
	{
		if (_useRotation && _rotationObject != null)
		{
			rotationTimer += Time.deltaTime;
			Vector3 rotation = _rotationObject.localEulerAngles;
			// The angle is absolute rather than incremental, e.g. 20 degrees per second after 3
			// seconds gives 60.
			rotation.z = rotationTimer * _rotationSpeed;

			Vector3 oldScale = rotationParent.transform.localScale;
			rotationParent.transform.localScale = Vector3.one;
			_rotationObject.localEulerAngles = rotation;
			rotationParent.transform.localScale = oldScale;
		}
	}

	protected override void SetPercent(float percent)
	{
		if (_useScale && _rotationObject)
		{
			// A curve value of 0 gives the start scale and 1 gives the end scale.
			Vector3 scale = startScale + (realEndScale - startScale) * _scaleCurve.Evaluate(percent);
			_rotationObject.transform.localScale = scale;
		}
	}

	protected override void DoFixedUpdate()
	{
		// Once fade-out finishes, color and rotation freeze.
		if (!isDone)
		{
			UpdateColor();
			UpdateRotation();
		}

		base.DoFixedUpdate();
	}

	// late update so followers work better
	private void LateUpdate()
	{
		if (trackingTarget != null)
		{
			transform.position = trackingTarget.transform.position + offset;
		}
	}
}
