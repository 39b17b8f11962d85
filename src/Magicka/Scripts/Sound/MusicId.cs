using UnityEngine;

/// <summary>
/// A music track: scenes and level scripts name the one to play.
/// </summary>
public class MusicId : ScriptableObject
{
    [SerializeField]
    private AudioClip _clip;

    [SerializeField]
    private float _volume = 1.0f;

    public AudioClip Clip
    {
        get { return _clip; }
    }

    public float Volume
    {
        get { return _volume; }
    }
}
