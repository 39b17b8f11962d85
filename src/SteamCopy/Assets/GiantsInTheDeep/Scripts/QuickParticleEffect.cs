/*
 * Plays the first ParticleSystem found on this object or its children and pauses and resumes it
 * with the game. It is ready for removal when no particles are left alive.
 */
using UnityEngine;

public class QuickParticleEffect : BaseQuickEffect
{
	private ParticleSystem particle;

    private GameObject root;

    private bool wasStarted;

    public override bool ReadyToBeRemoved
    {
        get
        {
            return particle == null || !particle.IsAlive();
        }
    }

    protected override void Awake()
    {
        base.Awake();

		// GetComponentInChildren also searches this object itself.
		particle = GetComponentInChildren<ParticleSystem>();
    }

    private void Start()
    {
        // StartEffect has to be called in the same frame the object is created, before Unity runs
        // Start, or this error is logged.
        if (!wasStarted)
        {
            Debug.LogError(name + " was created as a QuickParticleEffect but it was never started.");
        }
    }

    protected override void OnPauseChange(bool pause)
    {
        if (pause)
        {
            particle.Pause();
        }
        else
        {
            particle.Play();
        }
    }

    protected internal override void StartEffect(float power)
    {
        particle.Play();

        wasStarted = true;
    }
}
