/// <summary>
/// Tracks one active Status with a countdown and, when the status has a positive UpdateTime, a
/// repeating tick. Each Update call reports whether to continue, apply a tick or stop. StackStatus
/// merges another status and restarts the countdown at the current base time.
/// </summary>
public class StatusHolder {
    public enum ReturnMode {
		Continue = 0,
		Update,
		Stop
	}

	private float timer;
    private float updateTimer;
	private float baseTime;
	private Status status;
	private bool update;

	public StatusHolder(float time, Status status) {
		baseTime = timer = time;
		this.status = status;
		updateTimer = status.UpdateTime;
		update = updateTimer > 0.0f;
	}

    public void Reset(float timescale=1.0f) {
		baseTime = timer = status.Time * timescale;
	}

	public void StackStatus(Status status) {
		this.status.DoStack(status);
		timer = baseTime;
	}

	public ReturnMode Update(float dt) {
		timer -= dt;

		if (update) {
			updateTimer -= dt;
			// No tick is reported once the countdown has run out, so that call returns Stop
			// instead.
			if (updateTimer <= 0.0f && timer > 0.0f) {
				updateTimer = status.UpdateTime;
				return ReturnMode.Update;
			}
		}

		if (timer <= 0.0f) {
			return ReturnMode.Stop;
		}

		return ReturnMode.Continue;
	}

	public Status Status {
		get { return status; }
	}

	public float TimeLeft {
		get { return timer; }
	}

	public float MaxTime {
		get { return baseTime; }
	}

	public float PercentDone {
		get { return 1.0f - timer / baseTime; }
	}
}
