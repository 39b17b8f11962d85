/*
 * Plays the set death sound at this object's position when Animation_PlayDeathSound is called, and
 * does nothing if no sound is set.
 */
using UnityEngine;

public class EnemyDeathSound : MonoBehaviour
{
	[SerializeField]
	private SoundClip _deathSound = null;

	private void Animation_PlayDeathSound()
	{
		if (this._deathSound != null)
		{
			Services.SoundManager.PlayPositionedSound(this._deathSound, transform.position);
		}
	}
}
