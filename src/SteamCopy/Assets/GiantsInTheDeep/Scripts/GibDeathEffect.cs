/*
 * Scatters a random number of gibs from this effect's position, each pushed by a fixed force
 * scaled by a direction vector, and can add a blood-splash particle copy parented under the effect
 * and a splat on the ground. StartEffect turns a scalar power into a uniform vector and goes
 * through StartDirEffect. DoFixedUpdate checks the splash and the gibs on each fixed step.
 * ReadyToBeRemoved turns true only on a step where no splash reference remains and no gib is
 * active. StartDirEffect must run before the first fixed update, because that check walks the gib
 * array.
 */
using System;
using UnityEngine;

public class GibDeathEffect : BaseQuickEffect
{
	[SerializeField]
    private Gib _baseGib;
	[SerializeField]
    private int _minGibs = 1;
	[SerializeField]
    private int _maxGibs = 4;
	[SerializeField]
    private float _force = 20f;
	[SerializeField]
    private SplatEffect _splatEffectPrefab;
	[SerializeField]
    private float _maxSplatHeight = 0.5f;
	[SerializeField]
    private ParticleSystem _bloodSplashParticles;
    private ParticleSystem bloodSplash;

    private Gib[] gibs;
    private bool allDead = false;

    public override bool ReadyToBeRemoved
    {
        get
        {
            return allDead;
        }
    }

	protected internal override void StartEffect(float power)
	{
        StartDirEffect(Vector3.one*power);
	}

	protected internal override void StartDirEffect(Vector3 power)
	{
        // Unity's integer Random.Range excludes the maximum, so the defaults 1 and 4 give one to
        // three gibs.
        int numGibs = UnityEngine.Random.Range(_minGibs, _maxGibs);
        
        gibs = new Gib[numGibs];
        for (int i = 0; i < gibs.Length; i++)
        {
            Gib gib = Gib.GetGibObject(_baseGib, transform.position);
            gibs[i] = gib;
            gib.SetForce(_force, power);
        }

        if (_bloodSplashParticles != null)
        {
            bloodSplash = (ParticleSystem)Instantiate(_bloodSplashParticles);
            bloodSplash.transform.parent = transform;
			// The prefab's own position becomes the splash's offset under this effect.
			bloodSplash.transform.localPosition = _bloodSplashParticles.transform.position;
        }

        if (_splatEffectPrefab != null)
        {
            Vector3 position = transform.position;
			position.y = WorldPosition.GetGroundPlaneForDepth(position.z);
            // This is the effect's height above the ground plane at its depth. For example, an
            // effect at y 0.8 over ground at 0.5 gives 0.3, which is under the default 0.5, so a
            // splat is made on the ground.
            float splatHeight = (transform.position.y - position.y);

            if (splatHeight < _maxSplatHeight)
            {
				Services.Factory.CreateQuickEffect(_splatEffectPrefab, position, 1f, null);
            }
        }

        if (bloodSplash != null)
        {
            bloodSplash.Play();
        }
	}

    protected override void OnPauseChange(bool pause)
    {
        if (bloodSplash != null && bloodSplash.IsAlive())
        {
            if (pause)
            {
                bloodSplash.Pause();
            }
            else
            {
                bloodSplash.Play();
            }
        }
    }

    protected override void DoFixedUpdate()
    {
        allDead = true;

        if (bloodSplash != null)
        {
            allDead = false;
            if (!bloodSplash.isPlaying)
            {
                // Destroyed Unity objects compare equal to null, so on later steps the splash no
                // longer keeps allDead false.
                Destroy(bloodSplash.gameObject);
            }
        }

        foreach (Gib gib in gibs)
        {
            // Null or inactive gibs count as finished, and a single active gib keeps the effect
            // alive.
            if (gib != null && gib.gameObject.active)
            {
                allDead = false;
                break;
            }
        }

        base.DoFixedUpdate();
    }
}
