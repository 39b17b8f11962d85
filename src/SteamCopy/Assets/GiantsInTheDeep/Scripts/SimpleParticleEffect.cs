/*
 * Plays a child particle system in one of three placements chosen at start. With _useRange,
 * SetRange positions it. With _followCamera, it keeps a fixed z distance from the camera.
 * Otherwise it is parented to the effect's owner. effectStopped marks an effect that was stopped
 * or had no owner, so unpausing does not leave it running. The effect is ready for removal when
 * its particles are no longer alive.
 */
using UnityEngine;

public class SimpleParticleEffect : BaseEffect
{
	[SerializeField]
	private bool _useRange = false;
	[SerializeField]
	private bool _useEffectOffset = true;
	[SerializeField]
	private bool _followCamera = false;

	private ParticleSystem particle;
	private bool effectStopped = false;
	private Vector3 offset;
	private Transform followTransform;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            return particle == null || !particle.IsAlive();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        particle = GetComponentInChildren<ParticleSystem>();
    }

    protected override void OnPauseChange(bool pause)
    {
        if (particle != null)
        {
            if (pause)
            {
                particle.Pause();
            }
            else
            {
                particle.Play();
                // Play resumes the paused system first. A stopped effect is then stopped and
                // cleared, so unpausing does not bring it back.
                if (effectStopped)
                {
                    particle.Stop();
                    particle.Clear();
                }
            }
        }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
		effectStopped = false;
        particle.Play();

		if( _useRange )
		{
			if( _useEffectOffset )
			{
				offset = effectParams.offset;
			}
		}
		else if( _followCamera )
		{
			followTransform = Services.Camera.transform;
			Vector3 position = transform.position;
			Vector3 cameraPosition = followTransform.position;
			// Only depth is kept, and LateUpdate puts the effect at the camera's x and y. For
			// example, effect z 10 and camera z -10 give an offset z of 20.
			offset.x = offset.y = 0f;
			offset.z = position.z - cameraPosition.z;
		}
		else
		{
			if( effectParams.owner == null )
			{
				Debug.LogWarning("SimpleParticleEffect ("+name+") was applied to a null object.");
				// Play has already run above, so this flag only takes effect on the next unpause.
				effectStopped = true;
			}
			else
			{
				transform.parent = effectParams.owner.transform;
				if( _useEffectOffset )
				{
					transform.localPosition = effectParams.offset;
				}
			}
		}
    }

    protected override void StopEffect()
    {
        if (PauseableBehaviour.Paused)
        {
            particle.Play();
        }
        particle.Stop();
        enabled = true;
		effectStopped = true;
    }

	protected override void SetRange (Vector3 from, Vector3 to)
	{
		if( _useRange )
		{
			// offset comes from StartEffect, so StartEffect must run first for the offset to
			// apply.
			transform.position = from + offset;
		}
	}

	private void LateUpdate()
	{
		if (followTransform != null)
		{
			Vector3 position = followTransform.position + offset;
			transform.position = position;
		}
	}
}
