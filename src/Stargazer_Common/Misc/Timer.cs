/*
 * Counts down from a target duration and reports elapsed time and completed fraction.
 */
using UnityEngine;

public class Timer {
	private float timeTarget;
	private float timer;
	private float timeScale = 1.0f;

	public Timer(float time) {
		timer = timeTarget = time;
		// Epsilon guards against division by zero; a zero duration gives a huge scale, so Percent
		// reads 1.
		timeScale = 1.0f / Mathf.Max(time, float.Epsilon);
	}

	public void SetTime(float time) {
		// Sets elapsed time: with a target of 5, SetTime(2) leaves 3, so Time is 2 and Percent is
		// 0.4.
		timer = timeTarget - time;
	}

	public void Restart() {
		timer = timeTarget;
	}

	public void Update(float deltaTime) {
		timer -= deltaTime;
	}

	public void Stop() {
		timer = 0.0f;
	}

	public bool Done {
		get { return timer <= 0.0f; }
	}

	public float Time {
		get { return Mathf.Max(0.0f, timeTarget - timer); }
	}

	public float Percent {
		get { return Mathf.Clamp(1.0f - timer * timeScale, 0.0f, 1.0f); }
	}
}
