/*
 * Plays a child particle system that follows SetRange positions. On stop it either ends emission
 * normally or freezes the system and fades out the particles already alive. ParticleSystemFader
 * takes a snapshot of a system's particles and base alphas, including those of child systems. Each
 * Update call drifts the particles, ages them, scales their alpha and writes them back. When
 * _stopAndFade is set, the effect pauses the system, builds a fader and drives it with
 * fadeTimer/_fadeTime until the timer drops below zero.
 */
using UnityEngine;


/// <summary>
/// Works on a snapshot taken in the constructor; only that many particles are ever written back.
/// </summary>
public class ParticleSystemFader
{
    private ParticleSystem particle;
    private ParticleSystem.Particle[] allParticles;
    private byte[] baseAlphas;

    private ParticleSystemFader[] subEmitters = null;

    public ParticleSystemFader(ParticleSystem system, bool isParent = false)
    {
        particle = system;
        
        int particles = particle.particleCount;
        allParticles = new ParticleSystem.Particle[particles];
        // GetParticles returns how many were copied, and that count sizes baseAlphas and limits
        // every later loop.
        particles = particle.GetParticles(allParticles);
        baseAlphas = new byte[particles];

        for (int i = 0; i < baseAlphas.Length; ++i)
        {
            baseAlphas[i] = allParticles[i].color.a;
        }

        // Nested faders pass isParent true, so only the top level searches;
        // GetComponentsInChildren returns every descendant system, including the system itself,
        // which is skipped.
        if (!isParent)
        {
            ParticleSystem[] subs = particle.GetComponentsInChildren<ParticleSystem>();
            int subCount = 0;
            foreach (ParticleSystem sub in subs)
            {
                if (sub != system)
                {
                    subCount++;
                }
            }

            if (subCount > 0)
            {
                subEmitters = new ParticleSystemFader[subCount];
                int subIndex = 0;
                foreach (ParticleSystem sub in subs)
                {
                    if (sub != system)
                    {
                        subEmitters[subIndex] = new ParticleSystemFader(sub, true);
                        ++subIndex;
                    }
                }
            }
        }
    }

    public void Update(float mu)
    {
        for (int i = 0; i < baseAlphas.Length; ++i)
        {
            ParticleSystem.Particle p = allParticles[i];

            // Particles keep drifting at an eighth of their velocity while the system itself is
            // paused.
            p.position += p.velocity * 0.125f * Time.deltaTime;

            // age is the fraction of lifetime left, so particles near the end of their life fade
            // more; base alpha 200, age 0.5 and mu 0.5 give 50.
            float age = p.lifetime / p.startLifetime;

            p.lifetime -= Time.deltaTime;

            Color32 color = p.color;
            color.a = (byte)(baseAlphas[i] * age * mu);

            p.color = color;

            allParticles[i] = p;
        }

        particle.SetParticles(allParticles, baseAlphas.Length);

        if (subEmitters != null)
        {
            foreach (ParticleSystemFader fader in subEmitters)
            {
                fader.Update(mu);
            }
        }
    }

    /// <summary>
    /// Drops all references so the snapshot arrays can be collected.
    /// </summary>
    public void Clear()
    {
        particle = null;
        allParticles = null;
        baseAlphas = null;
        subEmitters = null;
    }
}

public class TransformParticleEffect : BaseEffect
{
    [SerializeField]
    private bool _withRotation = true;

    [SerializeField]
    private bool _stopAndFade = false;

    [SerializeField]
    private float _fadeTime = 0.25f;

    private ParticleSystem particle = null;

    private float fadeTimer = 0f;

    private ParticleSystemFader particleFader = null;

    private bool effectStopped = false;

    protected override bool ReadyToBeRemoved
    {
        // Removable when there is no system, the system is no longer alive, or the stop-and-fade
        // has run past zero.
        get { return particle == null || !particle.IsAlive() || (_stopAndFade && effectStopped && fadeTimer < 0); }
    }

    protected override void Awake()
    {
        base.Awake();

        particle = GetComponentInChildren<ParticleSystem>();
    }

    protected override void OnDestroy()
    {
        if (particleFader != null)
        {
            particleFader.Clear();
            particleFader = null;
        }

        base.OnDestroy();
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        particle.Play();
        effectStopped = false;
    }

    protected override void StopEffect()
    {
        if (PauseableBehaviour.Paused)
        {
            particle.Play();
        }

        if (_stopAndFade)
        {
            // Paused rather than stopped so the particles stay in place for the fader to animate.
            particle.Pause();

            fadeTimer = _fadeTime;

            particleFader = new ParticleSystemFader(particle);
        }
        else
        {
            particle.Stop();
        }

        effectStopped = true;
    }

    protected override void OnPauseChange(bool pause)
    {
        // Once stopped, pause changes are ignored so a stopped or fading system is not played
        // again.
        if (!effectStopped)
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
    }

    protected override void SetRange(Vector3 from, Vector3 to)
    {
        // Placed at the start point and, if _withRotation is set, turned to face the end point.
        transform.position = from;

        if (_withRotation)
        {
            Utility.TurnObjectTo(gameObject, to);
        }
    }

    protected override void DoFixedUpdate()
    {
        if (effectStopped && _stopAndFade)
        {
            fadeTimer -= Time.deltaTime;

            // mu falls from 1 to 0 and is clamped; _fadeTime 0.25 with 0.1 left gives 0.4.
            float mu = Mathf.Max(0f, fadeTimer / _fadeTime);
            particleFader.Update(mu);
        }

        base.DoFixedUpdate();
    }
}
