/*
 * Destroys its GameObject once the attached particle system stops being alive.
 */
using UnityEngine;

class ParticleAutoDestroyer : MonoBehaviour
{
    void Update()
    {
        if (!particleSystem.IsAlive())
        {
            GameObject.Destroy(gameObject);
        }
    }
}
