// Stand-in for the Unity engine: audio sources, clips and the listener; state only, nothing is heard.
namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		// Clips are art: one the game never got has no samples and so no length.
		public float length { get; set; }
	}

	public partial class AudioSource : Behaviour
	{
		private float _volume = 1f, _pitch = 1f;
		private bool _playOnAwake = true, _playing, _paused;
		private float _startedAt, _pausedAt;

		public AudioClip clip { get; set; }
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public float pitch { get { return _pitch; } set { _pitch = value; } }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }

		private static float Now { get { return (float)Time.s_time; } }
		private float Length { get { return clip != null ? clip.length : 0f; } }
		private float Elapsed { get { return ((_paused ? _pausedAt : Now) - _startedAt) * _pitch; } }

		public float time
		{
			get { if (!_playing) return 0f; float l = Length; return loop && l > 0f ? Elapsed % l : Mathf.Min(Elapsed, l); }
			set { _startedAt = (_paused ? _pausedAt : Now) - value / (_pitch == 0f ? 1f : _pitch); }
		}

		// Playing until the clip's length has passed (a clip without data has none); a looping clip with length plays on.
		public bool isPlaying { get { return _playing && !_paused && (loop ? Length > 0f : Elapsed <= Length); } }

		public void Play() { _playing = true; _paused = false; _startedAt = Now; }
		public void Stop() { _playing = _paused = false; }
		public void Pause() { if (_playing && !_paused) { _paused = true; _pausedAt = Now; } }
	}

	public partial class AudioListener : Behaviour
	{
	}
}
