// Stand-in for the Unity engine: legacy animation (Animation, states, clips, curves); state only, nothing is posed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationPlayMode { Stop = 0, Queue = 1, Mix = 2 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1, BasedOnClipBounds = 2, BasedOnUserBounds = 3 }

	/// A named message a clip sends to its object's scripts when its time is passed.
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> _keys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return _keys.ToArray(); }
			set { _keys = new List<Keyframe>(value ?? new Keyframe[0]); _keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}

		// Hermite between neighbouring keys (tangents equal to the slope give straight lines); held flat outside the keys.
		public float Evaluate(float t)
		{
			int n = _keys.Count;
			if (n == 0) return 0f;
			if (t <= _keys[0].time) return _keys[0].value;
			if (t >= _keys[n - 1].time) return _keys[n - 1].value;
			int i = 1;
			while (_keys[i].time < t) i++;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
		{
			float slope = t1 == t0 ? 0f : (v1 - v0) / (t1 - t0);
			return new AnimationCurve(new Keyframe(t0, v0, 0f, slope), new Keyframe(t1, v1, slope, 0f));
		}
		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1)
		{
			return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		}
	}

	public partial class AnimationClip : Object
	{
		// Clips are art: one the game never got has no keys and so no length.
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { m_events.Add(evt); m_events.Sort((a, b) => a.time.CompareTo(b.time)); }
	}

	public partial class AnimationState
	{
		public static implicit operator bool(AnimationState state) { return !ReferenceEquals(state, null); }
		private readonly Animation _owner;
		private float _time, _speed = 1f, _weight, _eventsFrom = -1f;
		private int _moves;
		private bool _enabled;
		private WrapMode _wrapMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			_owner = owner; this.clip = clip; this.name = name;
			_wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float speed { get { return _speed; } set { _speed = value; } }
		public WrapMode wrapMode { get { return _wrapMode; } set { _wrapMode = value; } }
		public float weight { get { _owner.Advance(); return _weight; } set { _owner.Advance(); _weight = value; } }
		public bool enabled { get { _owner.Advance(); return _enabled; } set { _owner.Advance(); _enabled = value; } }
		public float time { get { _owner.Advance(); return _time; } set { _owner.Advance(); SetTime(value); } }
		public float normalizedTime
		{
			get { float l = length; return l > 0f ? time / l : 0f; }
			set { time = value * length; }
		}

		internal bool Running { get { return _enabled; } }
		internal void Start() { if (!_enabled) SetTime(_time); _enabled = true; _weight = 1f; _moves++; }
		internal void Stop() { _enabled = false; _time = 0f; }
		// Events after the new time are sent again when it is passed, as when Unity's clip is wound back.
		internal void SetTime(float t) { _time = t; _eventsFrom = t > 0f ? t : -1f; _moves++; }

		internal void Step(float dt)
		{
			if (!_enabled) return;
			_time += dt * _speed;
			WrapMode mode = _wrapMode == WrapMode.Default ? _owner.wrapMode : _wrapMode;
			float l = length;
			bool pastEnd = _speed >= 0f ? _time >= l : _time <= 0f;
			bool ending = l <= 0f || (pastEnd && (mode == WrapMode.Default || mode == WrapMode.Once));
			// A clip without art ends at once, after its events.
			float from = _eventsFrom, to = ending ? float.MaxValue : _time;
			_eventsFrom = to;
			int moves = _moves;
			if (clip != null)
				foreach (AnimationEvent e in clip.m_events.ToArray())
					if (e.time > from && e.time <= to && moves == _moves)
						_owner.SendEvent(e);
			if (ending && moves == _moves)
				Stop();
		}
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		[SerializeField] private AnimationClip[] _animations = new AnimationClip[0];
		[SerializeField] private AnimationClip _clip;
		[SerializeField] private bool _playAutomatically = true;
		[SerializeField] private WrapMode _wrapMode;

		// Runtime states belong to this instance only (a copied reference from a prefab is rebuilt).
		private sealed class StateSet
		{
			public Animation owner;
			public List<AnimationState> states = new List<AnimationState>();
			public List<KeyValuePair<string, QueueMode>> queue = new List<KeyValuePair<string, QueueMode>>();
			public float lastTime;
		}
		private StateSet _set;

		public AnimationClip clip { get { return _clip; } set { _clip = value; } }
		public WrapMode wrapMode { get { return _wrapMode; } set { _wrapMode = value; } }
		public AnimationCullingType cullingType { get; set; }

		private StateSet Set
		{
			get
			{
				if (_set == null || !ReferenceEquals(_set.owner, this))
				{
					_set = new StateSet { owner = this, lastTime = (float)Time.s_time };
					foreach (AnimationClip c in _animations)
						if (c != null) _set.states.Add(new AnimationState(this, c, c.name));
					if (_clip != null && Find(_clip.name) == null) _set.states.Add(new AnimationState(this, _clip, _clip.name));
					if (_playAutomatically && _clip != null) Find(_clip.name).Start();
				}
				return _set;
			}
		}

		private AnimationState Find(string name)
		{
			foreach (AnimationState s in _set.states)
				if (s.name == name) return s;
			return null;
		}

		// Moves playing states on by the game time passed since the last look, then starts queued clips that are due.
		internal void Advance()
		{
			StateSet set = Set;
			float now = (float)Time.s_time;
			if (now < set.lastTime) set.lastTime = now;
			if (now == set.lastTime) return;
			float dt = now - set.lastTime;
			set.lastTime = now;
			if (!enabled || !gameObject.activeInHierarchy) return;
			foreach (AnimationState s in set.states.ToArray()) s.Step(dt);
			while (set.queue.Count > 0 && (set.queue[0].Value == QueueMode.PlayNow || !AnyRunning(set)))
			{
				string n = set.queue[0].Key;
				set.queue.RemoveAt(0);
				AnimationState s = GetState(n);
				s.SetTime(0f);
				s.Start();
			}
		}

		private static bool AnyRunning(StateSet set)
		{
			foreach (AnimationState s in set.states) if (s.Running) return true;
			return false;
		}

		private AnimationState GetState(string name)
		{
			StateSet set = Set;
			AnimationState s = Find(name);
			if (s == null)
			{
				// A clip name the object never got: an empty clip of that name, which ends at once.
				var c = new AnimationClip();
				c.name = name;
				s = new AnimationState(this, c, name);
				set.states.Add(s);
			}
			return s;
		}

		public AnimationState this[string name] { get { Advance(); return GetState(name); } }

		public bool isPlaying { get { Advance(); return AnyRunning(_set); } }
		public bool IsPlaying(string name) { Advance(); AnimationState s = Find(name); return s != null && s.Running; }

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return _clip != null && Play(_clip.name, mode); }
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		public bool Play(string name, PlayMode mode)
		{
			Advance();
			AnimationState s = GetState(name);
			foreach (AnimationState o in _set.states)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.Stop();
			s.Start();
			if (s.clip != null && s.clip.m_events.Count > 0 && !s_withEvents.Contains(this))
				s_withEvents.Add(this);
			return true;
		}
		public bool Play(string name, AnimationPlayMode mode)
		{
			if (mode == AnimationPlayMode.Queue) { PlayQueued(name); return true; }
			return Play(name, PlayMode.StopSameLayer);
		}

		public void CrossFade(string name, float fadeLength) { Play(name); }
		public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name, mode); }

		public AnimationState PlayQueued(string name, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			Advance();
			AnimationState s = GetState(name);
			if (queue == QueueMode.PlayNow || !AnyRunning(_set)) { Play(name, mode); return s; }
			_set.queue.Add(new KeyValuePair<string, QueueMode>(name, queue));
			return s;
		}
		public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			return PlayQueued(name, queue, mode);
		}

		public void Stop() { Advance(); _set.queue.Clear(); foreach (AnimationState s in _set.states) s.Stop(); }
		public void Rewind() { Advance(); foreach (AnimationState s in _set.states) s.SetTime(0f); }
		public void Sample() { Advance(); }

		public AnimationClip GetClip(string name) { Advance(); AnimationState s = Find(name); return s != null ? s.clip : null; }

		public void AddClip(AnimationClip clip, string newName)
		{
			var list = new List<AnimationClip>(_animations);
			list.Add(clip);
			_animations = list.ToArray();
			StateSet set = Set;
			AnimationState old = Find(newName);
			if (old != null) set.states.Remove(old);
			set.states.Add(new AnimationState(this, clip, newName));
		}

		// Animations playing clips with events move on every frame, so the events come on time.
		static readonly List<Animation> s_withEvents = new List<Animation>();
		static Animation()
		{
			Engine.OnUpdate += delegate
			{
				foreach (Animation a in s_withEvents.ToArray())
					if (a == null || !a.isPlaying)
						s_withEvents.Remove(a);
			};
		}

		// Unity calls the event's function on each script of the object, with the parameter its signature takes.
		internal void SendEvent(AnimationEvent e)
		{
			foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
				foreach (MonoBehaviour.Msg m in MonoBehaviour.FindMethods(c.GetType(), e.functionName))
				{
					object arg = m.arg == typeof(float) ? e.floatParameter : m.arg == typeof(int) ? e.intParameter : m.arg == typeof(AnimationEvent) ? (object)e : null;
					Engine.Call(m.m, c, m.arg == null ? null : new[] { arg });
					break;
				}
		}

		internal override void OnCloned(Component source, Dictionary<object, object> map) { _set = null; }

		public IEnumerator GetEnumerator() { Advance(); return _set.states.ToArray().GetEnumerator(); }
	}
}
