/*
 * Spawns and animates pooled gib pieces. GetGibObject reuses an inactive instance of a prefab or
 * instantiates a new one under a shared root, and SetForce resets it with a random launch
 * velocity, spin and mesh. Each fixed step moves the gib under gravity, bounces it on the
 * depth-based ground plane and keeps its depth between level-derived bounds. Once slow enough it
 * settles, and it is deactivated, and so returned to the pool, when its lifetime runs out or it
 * leaves the camera view.
 */
using System.Collections.Generic;
using UnityEngine;

public class Gib : PauseableUpdateBehaviour
{
	[SerializeField]
	private List<Mesh> _meshes = new List<Mesh>();
	[SerializeField]
	private float _baseSpeed = 10f;
	[SerializeField]
	private float _yRandMin = 1;
	[SerializeField]
	private float _yRandMax = 2;
	[SerializeField]
	private float _zSpreadFactor = 0.05f;
	[SerializeField]
	private float _gravity = 20f;
	[SerializeField]
	private float _bounceFactor = 0.25f;
	[SerializeField]
	private float _bounceFriction = 0.85f;
	[SerializeField]
	private float _stopSpeed = 0.025f;
	[SerializeField]
	private float _soundChance = 0.25f;
	[SerializeField]
	private float _splatChance = 0.25f;
	[SerializeField]
	private float _minRotationSpeed = 0f;
	[SerializeField]
	private float _maxRotationSpeed = 180f;
	[SerializeField]
	private SplatEffect _splatPrefab;
	[SerializeField]
	private MeshFilter _meshFilter;
	[SerializeField]
	private ParticleSystem _bloodTrailPrefab;
	[SerializeField]
	private float _lifetime = float.PositiveInfinity;
	[SerializeField]
	private SoundClip _landSound;

	float angle;
	float rotSpeed;
	Vector3 velocity;
	float zMin;
	float zMax;

	ParticleSystem bloodTrail;

	/// <summary>
	/// Pool keyed by prefab; an entry can be reused whenever its GameObject is inactive.
	/// </summary>
	static Dictionary<Gib, List<Gib>> pooledGibs = new Dictionary<Gib, List<Gib>>();

	float timer = 0;
	float lifeTimer = 0;
	bool inactivated = false;

	static Transform realGibRoot = null;
	static Transform GibRoot
	{
		get
		{
			// When the root is null, because it was never made or was destroyed along with its
			// gibs, every pool list is cleared so no stale entry is reused.
			if (realGibRoot == null)
			{
				GameObject gob = new GameObject("Gibs");
				foreach (KeyValuePair<Gib, List<Gib>> pair in pooledGibs)
				{
					pair.Value.Clear();
				}
				realGibRoot = gob.transform;
			}

			return realGibRoot;
		}
	}

	private static Gib MakeGib(Gib prefab, Transform parent, Vector3 pos)
	{
		Gib gib = (Gib)Instantiate(prefab, pos, Quaternion.identity);
		gib.transform.parent = parent;
		return gib;
	}

	public static Gib GetGibObject(Gib prefab, Vector3 pos)
	{
		Transform GibRoot = Gib.GibRoot;

		List<Gib> prefabInstances;

		if (pooledGibs.TryGetValue(prefab, out prefabInstances))
		{
			foreach (Gib gib in prefabInstances)
			{
				// Null entries are skipped. The first inactive gib is reactivated and moved; if
				// there is none, a new instance joins the list.
				if (gib != null && !gib.gameObject.active)
				{
					NGUITools.SetActive(gib.gameObject, true);
					gib.transform.parent = GibRoot;
					gib.transform.position = pos;
					return gib;
				}
			}
			Gib retGib = MakeGib(prefab, GibRoot, pos);
			prefabInstances.Add(retGib);
			return retGib;
		}
		else
		{
			prefabInstances = new List<Gib>();
			Gib retGib = MakeGib(prefab, GibRoot, pos);
			prefabInstances.Add(retGib);
			pooledGibs.Add(prefab, prefabInstances);
			return retGib;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (_bloodTrailPrefab)
		{
			this.bloodTrail = (ParticleSystem)Instantiate(_bloodTrailPrefab);
			this.bloodTrail.transform.parent = this.transform;
			// The trail is placed at the prefab's own transform position, used here as a local
			// offset.
			this.bloodTrail.transform.localPosition = this._bloodTrailPrefab.transform.position;
		}
	}

	public void SetForce(float force, Vector3 scale)
	{
		// With the default _zSpreadFactor of 0.05, spreadHalf is 0.02 and the z range is ±0.008.
		// So force 1 and _baseSpeed 10 give a z speed within ±0.08, a y speed between 10 and 20
		// and an x speed within ±10, before per-axis scaling.
		float spreadHalf = 0.4f * _zSpreadFactor;
		velocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(_yRandMin, _yRandMax), UnityEngine.Random.Range(-spreadHalf * 0.4f, spreadHalf * 0.4f)) * force * _baseSpeed;
		velocity.x *= scale.x;
		velocity.y *= scale.y;
		velocity.z *= scale.z;

		angle = UnityEngine.Random.Range(-180f, 180f);
		rotSpeed = UnityEngine.Random.Range(_minRotationSpeed, _maxRotationSpeed) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);

		this._meshFilter.sharedMesh = this._meshes[UnityEngine.Random.Range(0, this._meshes.Count)];

		if (bloodTrail)
		{
			this.bloodTrail.Play();
		}

		Rect rect = Services.LevelManager.LevelBounds;
		// Depth limits follow the level bounds: yMin -5 gives zMin 2, and yMax 10 gives zMax 8.
		zMin = 4f + 4f * (rect.yMin / 10f);
		zMax = 4f + 4f * (rect.yMax / 10f);

		// Pooled gibs are reused, so per-flight state is reset here.
		lifeTimer = _lifetime;
		timer = 0;
		inactivated = false;
	}

	public void Disable()
	{
		if (bloodTrail != null)
		{
			this.bloodTrail.Stop();
			this.bloodTrail.Clear();
		}
		// Inactive gibs are the ones GetGibObject hands out again.
		NGUITools.SetActive(this.gameObject, false);
	}

	protected override void OnPauseChange(bool pause)
	{
		// The trail is paused or resumed only while the gib is still in flight.
		if (this.bloodTrail != null && this.bloodTrail.IsAlive() && !inactivated)
		{
			if (pause)
			{
				this.bloodTrail.Pause();
			}
			else
			{
				this.bloodTrail.Play();
			}
		}
	}

	protected override void DoFixedUpdate()
	{
		lifeTimer -= Time.deltaTime;
		if (inactivated)
		{
			// A settled gib hides its trail once the trail has finished playing.
			if (bloodTrail != null && !bloodTrail.isPlaying && bloodTrail.gameObject.active)
			{
				bloodTrail.Stop();
				NGUITools.SetActive(bloodTrail.gameObject, false);
			}

			if (lifeTimer < 0f)
			{
				Disable();
			}
			else
			{
				// timer starts at 0, so the first visibility check is immediate. After that the
				// gib is checked every 0.5 seconds and deactivated as soon as it is off-screen.
				timer -= Time.deltaTime;
				if (timer <= 0)
				{
					if (Services.Camera.IsVisible(transform.position, 0.5f))
					{
						timer = 0.5f;
					}
					else
					{
						Disable();
					}
				}
			}
		}
		else
		{
			angle = Utility.Cycle(angle + rotSpeed * Time.deltaTime, -180, 180);
			transform.localEulerAngles = new Vector3(0f, 0f, angle);

			// Position moves with the velocity from before this step's gravity is applied.
			transform.position += velocity * Time.deltaTime;
			velocity += new Vector3(0f, -_gravity * Time.deltaTime, 0f);

			float shadowHeight = WorldPosition.GetGroundPlaneForDepth(transform.position.z);

			// Over a hole there is no ground, so the gib falls through until the y below -5 check
			// deactivates it.
			if (!LevelHole.IsInHole(transform.position))
			{
				if (transform.position.y < shadowHeight)
				{
					Vector3 position = transform.position;
					// The overshoot below the ground is mirrored and scaled: ground 0, y -0.4 and
					// _bounceFactor 0.25 give y 0.1, and a vertical speed of -8 becomes 2.
					position.y = shadowHeight + (shadowHeight - position.y) * _bounceFactor;
					transform.position = position;
					velocity.y = -velocity.y * _bounceFactor;
					velocity.x *= _bounceFriction;
					velocity.z *= _bounceFriction;
					if (velocity.magnitude < _stopSpeed)
					{
						inactivated = true;
						if (bloodTrail)
						{
							bloodTrail.Stop();
						}
					}

					// Sound and splat rolls happen on every bounce, not just the first.
					if (_landSound != null && UnityEngine.Random.value < _soundChance)
					{
						Services.SoundManager.PlayPositionedSound(_landSound, transform.position);
					}

					if (_splatPrefab != null && UnityEngine.Random.value < _splatChance)
					{
						Services.Factory.CreateQuickEffect(_splatPrefab, new Vector3(position.x, shadowHeight, position.z), 1f, transform.parent);
					}
				}
			}
			if (transform.position.y < -5f)
			{
				Disable();
				return;
			}

			// Only outward motion is reversed, so a gib already past a bound heads back instead of
			// flipping every step.
			if (transform.position.z < zMin && velocity.z < 0f
				|| transform.position.z > zMax && velocity.z > 0f)
			{
				velocity.z *= -1;
			}
		}
	}
}
