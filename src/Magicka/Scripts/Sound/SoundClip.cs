using UnityEngine;

/// <summary>
/// A sound effect as set up in the editor: one of its clips is played, at its volume, looping or once.
/// </summary>
public class SoundClip : ScriptableObject
{
    [SerializeField]
    private AudioClip[] _clips = new AudioClip[0];

    [SerializeField]
    private float _volume = 1.0f;

    [SerializeField]
    private bool _loop;

    public bool Loop
    {
        get { return _loop; }
    }

    public float Volume
    {
        get { return _volume; }
    }

    /// <summary>One of the clips, picked at random; null if there are none.</summary>
    public AudioClip PickClip()
    {
        if (_clips == null || _clips.Length == 0)
        {
            return null;
        }
        return _clips[Random.Range(0, _clips.Length)];
    }
}
