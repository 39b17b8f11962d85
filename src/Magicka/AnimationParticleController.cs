using UnityEngine;

[AddComponentMenu("iMagicka/Animation Particle Controller")]
public class AnimationParticleController : MonoBehaviour 
{
    private void Animation_StartParticles(string targetName)
    {
        ParticleSystem system = FindTarget(targetName);
        if (system)
        {
            system.Play();
        }
    }

    private void Animation_StopParticles(string targetName)
    {
        ParticleSystem system = FindTarget(targetName);
        if (system)
        {
            system.Stop();
        }
    }

    private void Animation_PauseParticles(string targetName)
    {
        ParticleSystem system = FindTarget(targetName);
        if (system)
        {
            system.Pause();
        }
    }

    private void Animation_ClearParticles(string targetName)
    {
        ParticleSystem system = FindTarget(targetName);
        if (system)
        {
            system.Clear();
        }
    }

    private void Animation_DestroyParticles(string targetName)
    {
        ParticleSystem system = FindTarget(targetName);
        if (system)
        {
            DestroyObject(system.gameObject);
        }
    }

    private ParticleSystem FindTarget(string targetName)
    {
        if (!gameObject.active)
        {
            return null;
        }
        if (name == targetName)
        {
            return particleSystem;
        }
        string[] split = targetName.Split('/');
        return FindTarget(transform, split, 0);
    }

    private ParticleSystem FindTarget(Transform activeTransform, string[] names, int currentIndex)
    {
        foreach (Transform child in activeTransform)
        {
            if (!child.gameObject.active)
            {
                continue;
            }
            
            if (child.name == names[currentIndex])
            {
                if (currentIndex == names.Length - 1)
                {
                    return child.particleSystem;
                }

                ParticleSystem target = FindTarget(child, names, (currentIndex + 1));
                if(target != null)
                {
                    return target;
                }
            }
        }

        foreach (Transform child in activeTransform)
        {
            if (!child.gameObject.active)
            {
                continue;
            }
            ParticleSystem target = FindTarget(child, names, 0);
            if (target != null)
            {
                return target;
            }
        }

        return null;
    }

}
