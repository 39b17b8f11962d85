/*
 * Replaces the dying owner with a spawned copy of _spawnObject at the owner's position. It also
 * adds, each only if configured, a shadow parented to that copy, a positioned sound, a blood
 * splash and an extra quick effect. DoFixedUpdate destroys the splash once it stops playing. It
 * destroys this effect's own game object once the spawned object and the splash are both gone.
 * effectParams.owner must be non-null, because StartEffect reads its transform throughout.
 */
using UnityEngine;

public class SpawnDummyDeathEffect : BaseDeathEffect 
{
    [SerializeField]
    private Transform _spawnObject;
    [SerializeField]
    private BaseEffect _shadowBlob;
    [SerializeField]
    private ParticleSystem _bloodSplashParticle;
    [SerializeField]
    private BaseQuickEffect _additionalEffects;
    [SerializeField]
    private SoundClip _soundEffect;

    private ParticleSystem activeParticle;

    private IBaseEffect shadow;

    private Transform spawnedObject;

	public override void StartEffect(BaseEffectParams effectParams, float shadowSize, float power)
	{
        spawnedObject = (Transform)Instantiate(_spawnObject);
		spawnedObject.position = effectParams.owner.transform.position;

		// The owner's mirroring is copied: a negative x scale on the owner negates the spawned
		// object's x scale.
		if( effectParams.owner.transform.localScale.x < 0f )
		{
			Vector3 localScale = spawnedObject.localScale;
			localScale.x *= -1f;
			spawnedObject.localScale = localScale;
		}

		// shadowSize is passed as the shadow's power.
		shadow = Services.Factory.CreateEffect(_shadowBlob, effectParams, shadowSize);
        if (shadow != null)
        {
            // Parenting makes the shadow move with the spawned object and be destroyed with it.
            shadow.Transform.parent = spawnedObject.transform;
        }

        if (_soundEffect != null)
        {
            Services.SoundManager.PlayPositionedSound(_soundEffect, spawnedObject.position);
        }

        // Unity's bool conversion of an Object is false for null or destroyed references.
        if (_bloodSplashParticle)
        {
            // The splash is not parented, so it stays in place when the spawned object is
            // destroyed.
            activeParticle = (ParticleSystem)Instantiate(_bloodSplashParticle, effectParams.owner.transform.position, Quaternion.identity);
        }

        if (_additionalEffects != null)
        {
			Services.Factory.CreateQuickEffect(_additionalEffects, effectParams.owner.transform.position, power, null);
        }
	}
	
	public override void StopEffect()
	{
		if( spawnedObject != null )
		{
			Destroy(spawnedObject.gameObject);
		}
        if (shadow != null)
        {
            shadow.StopEffect();
        }

        enabled = true;
	}

    protected override void OnPauseChange(bool pause)
    {
        if (activeParticle != null)
        {
            if (pause)
            {
                activeParticle.Pause();
            }
            else
            {
                activeParticle.Play();
            }
        }
    }

    protected override void DoFixedUpdate()
    {
        bool destroyed = true;
        if (spawnedObject != null)
        {
            destroyed = false;
        }

        if (activeParticle != null && !activeParticle.isPlaying)
        {
            Destroy(activeParticle.gameObject);
            activeParticle = null;
        }
        else if (activeParticle != null)
        {
            destroyed = false;
        }

        // The effect removes itself here once StopEffect or anything else has destroyed the
        // spawned object and the splash is gone.
        if (destroyed)
        {
            Destroy(gameObject);
        }
    }
}
