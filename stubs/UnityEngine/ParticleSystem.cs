// Stand-in for the Unity engine: particle systems; state only (playing, paused, stopped, the particles handed in).
namespace UnityEngine
{
	public partial class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float lifetime, startLifetime;
			public Color32 color;
		}

		private bool _playing, _paused;
		private float _startedAt, _pausedAt;
		private Particle[] _particles = new Particle[0];
		private float _playbackSpeed = 1f;

		// A system without art emits nothing for no time: unless looping it is over as soon as time passes.
		public float duration { get; set; }
		public bool loop { get; set; }
		public float startLifetime { get; set; }
		public float startDelay { get; set; }

		public float time
		{
			get { return !_playing ? 0f : ((_paused ? _pausedAt : Now) - _startedAt) * _playbackSpeed; }
			set { _startedAt = (_paused ? _pausedAt : Now) - value / (_playbackSpeed == 0f ? 1f : _playbackSpeed); }
		}

		private static float Now { get { return (float)Time.s_time; } }
		private bool Over { get { return !loop && time > duration + startDelay + startLifetime; } }

		public bool isPlaying { get { return _playing && !_paused && !Over; } }
		public bool isPaused { get { return _playing && _paused; } }
		public int particleCount { get { return _particles.Length; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			if (_playing && _paused) { _startedAt += Now - _pausedAt; _paused = false; }
			else if (!isPlaying) { _playing = true; _paused = false; _startedAt = Now; }
			if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			if (_playing && !_paused) { _paused = true; _pausedAt = Now; }
			if (withChildren) foreach (ParticleSystem c in Children()) c.Pause(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			_playing = _paused = false;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false);
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			_particles = new Particle[0];
			if (withChildren) foreach (ParticleSystem c in Children()) c.Clear(false);
		}
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			if (isPlaying || isPaused || _particles.Length > 0) return true;
			if (withChildren) foreach (ParticleSystem c in Children()) if (c.IsAlive(false)) return true;
			return false;
		}

		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, _particles.Length);
			System.Array.Copy(_particles, particles, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			var kept = new System.Collections.Generic.List<Particle>();
			for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].lifetime > 0f) kept.Add(particles[i]);
			_particles = kept.ToArray();
		}

		private ParticleSystem[] Children()
		{
			var all = GetComponentsInChildren<ParticleSystem>();
			return System.Array.FindAll(all, p => p != this);
		}
	}
}
