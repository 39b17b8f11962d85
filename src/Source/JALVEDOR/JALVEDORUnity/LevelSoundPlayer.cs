using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper object that plays a sound on demand.
/// </summary>
[AddComponentMenu("iMagicka/Level/Sound player")]
public class LevelSoundPlayer : MonoBehaviour 
{

    // List of soundclips to play.
    [SerializeField]
    private SoundClip[] _clips = null;

    // Used only when positioned sounds are required.
    [SerializeField]
    private bool _usePosition = true;

    [SerializeField]
    private Transform[] _positions = null;

    public void DoPlaySound(int index)
    {
        if (_usePosition)
        {
            Vector3 position = transform.position;
            if (index < _positions.Length && _positions[index] != null)
                position = _positions[index].position;

            Services.SoundManager.PlayPositionedSound(_clips[index], position);
        }
        else
        {
            Services.SoundManager.CreateSound(_clips[index], true);
        }
    }

}
