/*
 * Floats an object above its owner and bobs it on a sine wave. On stop, it detaches from the owner
 * and fades its own material's alpha to zero over the fade time, after which it reports itself
 * removable.
 */
using UnityEngine;

public class FloatEffect : BaseEffect
{
	[SerializeField]
	private float _floatHeight = 2f;
	[SerializeField]
	private float _waveHeight = 0.5f;
	[SerializeField]
	private float _waveFreq = 0.25f;
	[SerializeField]
	private float _fadeOutTime = 0.5f;
	[SerializeField]
	private Texture2D _texture;

	Vector3 localBase;

	float timer;
	Timer fadeoutTimer;
	
	protected override bool ReadyToBeRemoved
	{
		// Without a positive fade time, the effect is removable at once.
		get { return (fadeoutTimer != null && fadeoutTimer.Done) || _fadeOutTime <= 0f; }
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		Vector3 position = effectParams.owner.transform.position;
		position.y += _floatHeight;

		transform.position = position;
		transform.parent = effectParams.owner.transform;
		transform.localPosition += effectParams.offset;
		// Bob center in the owner's local space. timer grows by _waveFreq per second, so the
		// default 0.25 gives one full bob about every 25 seconds.
		localBase = transform.localPosition;
	}

	Material material;
	protected override void StopEffect()
	{
		// Adds the parent's world position so the bob continues near the same spot once
		// unparented; the parent's rotation and scale are not applied.
		localBase += transform.parent.position;

		transform.parent = null;

		fadeoutTimer = new Timer(_fadeOutTime);

		enabled = true;
	}

	protected override void OnDestroy()
	{
		if (material != null)
		{
			Destroy(material);
		}

		base.OnDestroy();
	}

	// Use this for initialization
	void Start()
	{
		Renderer r = GetComponentInChildren<Renderer>();
		// Renderer.material gives this object its own material instance, which OnDestroy destroys.
		material = r.material;
		if (_texture != null)
		{
			material.mainTexture = _texture;
		}
	}
	
	protected override void DoFixedUpdate()
	{
		timer += _waveFreq * Time.deltaTime;
		Vector3 pos = localBase;
		pos.y += _waveHeight * Mathf.Sin(timer);
		transform.localPosition = pos;

		if (fadeoutTimer != null && _fadeOutTime > 0)
		{
			fadeoutTimer.Update(Time.deltaTime);

			Color c = material.color;
			c.a = 1 - fadeoutTimer.Percent;
			material.color = c;
		}

		base.DoFixedUpdate();
	}
}
