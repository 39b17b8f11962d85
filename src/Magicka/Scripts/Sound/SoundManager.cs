using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects, the music and the voice of cutscene dialogs on a pool of AudioSources kept under this
/// object. Sound effects are placed at a point, follow a transform or sit at the listener; the music fades
/// from one track to the next. Muting in the game settings mutes sound effects or music.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private class Sound : ISound
    {
        public SoundManager manager;
        public AudioSource source;
        public Transform follow;
        public Sound queuedAfter;
        public bool paused;

        public bool Ended
        {
            get { return source == null || (!paused && queuedAfter == null && !source.isPlaying); }
        }

        public void Play()
        {
            if (source != null)
            {
                queuedAfter = null;
                paused = false;
                source.Play();
            }
        }

        public void PlayQueued(ISound otherSound)
        {
            queuedAfter = otherSound as Sound;
            if (queuedAfter == null || queuedAfter.Ended)
            {
                Play();
            }
        }

        public void Pause()
        {
            if (source != null)
            {
                paused = true;
                source.Pause();
            }
        }

        public void Stop()
        {
            queuedAfter = null;
            paused = false;
            if (source != null)
            {
                source.Stop();
                manager.Release(this);
            }
        }

        public void SetPosition(Vector3 pos)
        {
            if (source != null)
            {
                source.transform.position = pos;
            }
        }

        public float Volume
        {
            get { return source != null ? source.volume : 0f; }
            set { if (source != null) source.volume = value; }
        }

        public float Pitch
        {
            get { return source != null ? source.pitch : 1f; }
            set { if (source != null) source.pitch = value; }
        }

        public float CurrentTime
        {
            get { return source != null ? source.time : 0f; }
        }

        public float ClipLength
        {
            get { return source != null && source.clip != null ? source.clip.length : 0f; }
        }

        public bool FreeSource(AudioSource src, bool forced)
        {
            if (src == null || src != source || (!forced && !Ended))
            {
                return false;
            }
            source.Stop();
            manager.Release(this);
            return true;
        }
    }

    /// <summary>Where cutscene voices are found among the resources, by the id of the dialog line.</summary>
    [SerializeField]
    private string _voicePath = "Voices/";

    private AudioListener listener;
    private List<Sound> sounds = new List<Sound>();
    private List<AudioSource> freeSources = new List<AudioSource>();

    private AudioSource music;
    private AudioSource fadingMusic;
    private MusicId currentMusic;
    private float musicFadeSpeed;
    private float musicTargetVolume;
    private float fadingMusicSpeed;

    private AudioSource voice;

    private bool soundMuted;
    private bool musicMuted;

    public AudioListener Listener
    {
        get { return listener; }
        set { listener = value; }
    }

    public bool CutsceneVoicePlaying
    {
        get { return voice != null && voice.isPlaying; }
    }

    private void Start()
    {
        GameSettings settings = Services.GameSettings;
        if (settings != null)
        {
            OnSoundChange(settings.MuteSound);
            OnMusicChange(settings.MuteMusic);
            settings.OnSoundChange += OnSoundChange;
            settings.OnMusicChange += OnMusicChange;
        }
    }

    private void OnDestroy()
    {
        GameSettings settings = Services.GameSettings;
        if (settings != null)
        {
            settings.OnSoundChange -= OnSoundChange;
            settings.OnMusicChange -= OnMusicChange;
        }
    }

    private void OnSoundChange(bool mute)
    {
        soundMuted = mute;
        foreach (Sound s in sounds)
        {
            s.source.mute = mute;
        }
        if (voice != null)
        {
            voice.mute = mute;
        }
    }

    private void OnMusicChange(bool mute)
    {
        musicMuted = mute;
        if (music != null)
        {
            music.mute = mute;
        }
        if (fadingMusic != null)
        {
            fadingMusic.mute = mute;
        }
    }

    /// <summary>A sound heard everywhere (at the listener), started at once unless play is false.</summary>
    public ISound CreateSound(SoundClip clip, bool play = true)
    {
        Vector3 position = listener != null ? listener.transform.position : transform.position;
        return CreateSound(clip, position, null, play);
    }

    /// <summary>A sound played at the point.</summary>
    public ISound PlayPositionedSound(SoundClip clip, Vector3 position)
    {
        return CreateSound(clip, position, null, true);
    }

    /// <summary>A sound that follows the transform while it plays.</summary>
    public ISound CreateTransformSound(SoundClip clip, Transform target, bool play)
    {
        return CreateSound(clip, target.position, target, play);
    }

    private Sound CreateSound(SoundClip clip, Vector3 position, Transform follow, bool play)
    {
        Sound sound = new Sound();
        sound.manager = this;
        sound.follow = follow;
        sound.source = GetSource();
        sound.source.clip = clip.PickClip();
        sound.source.loop = clip.Loop;
        sound.source.volume = clip.Volume;
        sound.source.pitch = 1f;
        sound.source.mute = soundMuted;
        sound.source.transform.position = position;
        sound.paused = !play;
        sounds.Add(sound);
        if (play)
        {
            sound.Play();
        }
        return sound;
    }

    private AudioSource GetSource()
    {
        if (freeSources.Count > 0)
        {
            AudioSource src = freeSources[freeSources.Count - 1];
            freeSources.RemoveAt(freeSources.Count - 1);
            return src;
        }
        AudioSource created = BaseUtility.CreateComponent<AudioSource>("Sound", transform);
        created.playOnAwake = false;
        return created;
    }

    private void Release(Sound sound)
    {
        if (sounds.Remove(sound))
        {
            freeSources.Add(sound.source);
        }
        sound.source = null;
        sound.follow = null;
    }

    public void StopAllSounds()
    {
        foreach (Sound s in sounds.ToArray())
        {
            s.Stop();
        }
        StopCutsceneVoice();
    }

    /// <summary>Fades the current music out and the track in over the time; the track already playing goes on.</summary>
    public void PlayMusic(MusicId track, float fadeTime)
    {
        if (track == null)
        {
            StopMusic(fadeTime);
            return;
        }
        if (track == currentMusic && music != null && music.isPlaying)
        {
            return;
        }

        StopMusic(fadeTime);

        if (music == null)
        {
            music = BaseUtility.CreateComponent<AudioSource>("Music", transform);
            music.playOnAwake = false;
        }
        currentMusic = track;
        musicTargetVolume = track.Volume;
        music.clip = track.Clip;
        music.loop = true;
        music.mute = musicMuted;
        music.volume = fadeTime > 0f ? 0f : musicTargetVolume;
        musicFadeSpeed = fadeTime > 0f ? musicTargetVolume / fadeTime : 0f;
        music.Play();
    }

    /// <summary>Fades the music out over the time.</summary>
    public void StopMusic(float fadeTime)
    {
        currentMusic = null;
        if (music == null || !music.isPlaying)
        {
            return;
        }
        if (fadingMusic != null)
        {
            fadingMusic.Stop();
        }
        AudioSource old = fadingMusic;
        fadingMusic = music;
        music = old;
        if (fadeTime > 0f)
        {
            fadingMusicSpeed = fadingMusic.volume / fadeTime;
        }
        else
        {
            fadingMusic.Stop();
        }
    }

    /// <summary>Plays the voice of the dialog line (if it has one), stopping the one before.</summary>
    public void PlayCutsceneVoice(string message)
    {
        if (voice == null)
        {
            voice = BaseUtility.CreateComponent<AudioSource>("Voice", transform);
            voice.playOnAwake = false;
        }
        voice.Stop();
        voice.clip = Resources.Load(_voicePath + message, typeof(AudioClip)) as AudioClip;
        voice.loop = false;
        voice.mute = soundMuted;
        voice.Play();
    }

    public void StopCutsceneVoice()
    {
        if (voice != null)
        {
            voice.Stop();
        }
    }

    private void Update()
    {
        foreach (Sound s in sounds.ToArray())
        {
            if (s.queuedAfter != null && s.queuedAfter.Ended)
            {
                s.Play();
            }
            if (s.Ended)
            {
                Release(s);
            }
            else if (s.follow != null)
            {
                s.SetPosition(s.follow.position);
            }
        }

        float dt = Time.deltaTime;
        if (music != null && musicFadeSpeed > 0f)
        {
            music.volume = Mathf.MoveTowards(music.volume, musicTargetVolume, musicFadeSpeed * dt);
            if (music.volume >= musicTargetVolume)
            {
                musicFadeSpeed = 0f;
            }
        }
        if (fadingMusic != null && fadingMusic.isPlaying)
        {
            fadingMusic.volume = Mathf.MoveTowards(fadingMusic.volume, 0f, fadingMusicSpeed * dt);
            if (fadingMusic.volume <= 0f)
            {
                fadingMusic.Stop();
            }
        }
    }
}
