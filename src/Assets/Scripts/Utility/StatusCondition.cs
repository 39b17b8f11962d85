/*
 * Tracks the timed statuses currently on one entity and works out its elemental strengths,
 * weaknesses and immunities from base values plus every held status. New statuses go through
 * AddStatus or AddStatusForAttack. These check prevention, cancellation, overriding and stacking
 * in order before DoAddStatus starts a holder. Every removal goes through RemoveStatusIndex, which
 * fires OnLoseStatus and rebuilds the cached totals. The comparer at the top lets dictionaries
 * keyed by StatusConditions compare keys by value and hash them by their integer value.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusConditionsComparer : IEqualityComparer<StatusConditions> {
    /// <summary>
    /// Shared instance, used as the key comparer for the condition-to-status dictionary in
    /// StatusOwner.
    /// </summary>
    public static StatusConditionsComparer Global = new StatusConditionsComparer();

    #region IEqualityComparer<StatusConditions> Members

    public bool Equals(StatusConditions x, StatusConditions y) {
        return x == y;
    }

    public int GetHashCode(StatusConditions obj) {
        // The hash is the enum's underlying integer, so equal conditions always hash alike.
        return (int) obj;
    }

    #endregion
}

public class StatusCondition {
	public enum StatusChangeResult {
		NoStatus,
		Added,
		Canceled,
		Prevented,
	}

	public delegate bool StatusGetFunc(StatusHolder status);
	public delegate bool StatusLoseFunc(Status status, bool send);
	public delegate void UpdateStatusFunc(Status status);

	/// <summary>
	/// Holders for active statuses. Loops that remove entries walk it from the end, so removing at
	/// index i leaves the unvisited indices below it valid.
	/// </summary>
	private List<StatusHolder> allStatuses = new List<StatusHolder>();

	/// <summary>
	/// The total masks are the base masks ORed with every held status's masks; UpdateTotal rebuilds
	/// them from the base masks.
	/// </summary>
	private Elements totalStrong;
	private Elements totalWeak;
	private Elements totalImmune;
	private Elements baseStrong;
	private Elements baseWeak;
	private Elements baseImmune;

	private StatusConditions immuneStatuses;
	/// <summary>
	/// OR of every held status's Condition, kept in step by DoAddStatus and UpdateTotal.
	/// </summary>
	private StatusConditions totalStatus;

	private ILogicModifier modifier = DefaultLogicModifier.Global;
	/// <summary>
	/// Set by the stop, cutscene and nullify methods so that the current or next Update pass skips
	/// the remaining statuses; Update clears it at its end.
	/// </summary>
	private bool statusesStopped = false;

	public StatusCondition() {}

	public StatusGetFunc OnGetStatus { get; set; }
	public StatusLoseFunc OnLoseStatus { get; set; }
	public UpdateStatusFunc OnUpdateStatus { get; set; }

	public StatusConditions ImmuneStatus {
		get {
			return immuneStatuses;
		}

		set {
			immuneStatuses = value;
		}
	}

	public ILogicModifier LogicModifier {
		set {
			modifier = value;
			UpdateTotal();
		}
	}

	/// <summary>
	/// The modifier's masks are ORed in on every read rather than stored, so a modifier whose
	/// answer changes takes effect without a rebuild.
	/// </summary>
	private Elements RealTotalStrong {
		get {
			return totalStrong | modifier.WeaknessModifier(WeaknessModifierMode.Strong);
		}
	}

	private Elements RealTotalWeak {
		get {
			return totalWeak | modifier.WeaknessModifier(WeaknessModifierMode.Weak);
		}
	}

	private Elements RealTotalImmune {
		get {
			return totalImmune | modifier.WeaknessModifier(WeaknessModifierMode.Immune);
		}
	}

	/// <summary>
	/// Recomputes from the base masks instead of subtracting one status's bits, so a bit that both
	/// a removed status and another source supplied survives.
	/// </summary>
	private void UpdateTotal() {
		totalStatus = StatusConditions.None;

		totalStrong = baseStrong;
		totalWeak = baseWeak;
		totalImmune = baseImmune;
		foreach (StatusHolder holder in allStatuses) {
			var status = holder.Status;
			totalStatus |= status.Condition;
			status.Enable(ref totalWeak, ref totalStrong, ref totalImmune);
		}
	}

	/// <summary>
	/// The duration is scaled by the modifier; for example, a 10 second status with a timeScale of
	/// 1 and a duration factor of 0.5 gets a 5 second holder. OnGetStatus sees the new holder first
	/// and can veto it. If the same Status instance is already held, that holder's timer is reset
	/// and the new holder is dropped.
	/// </summary>
	private bool DoAddStatus(Status status, float timeScale=1.0f) {
		timeScale *= modifier.StatusModifier(status.Condition, StatusModifierType.Duration);
		StatusHolder holder = status.Start(timeScale);

		if (OnGetStatus != null) {
			if (!OnGetStatus(holder)) {
				return false;
			}
		}

		foreach (StatusHolder existing in allStatuses) {
			if (existing.Status == status) {
				existing.Reset(timeScale);
				return true;
			}
		}

		allStatuses.Add(holder);

		totalStatus |= status.Condition;
		status.Enable(ref totalWeak, ref totalStrong, ref totalImmune);
		return true;
	}

    /// <summary>
    /// Only the first held status whose Transform returns a replacement is used. If OnGetStatus
    /// rejects the replacement, the search moves on to the next holder. On success, statuses
    /// matching the replacement's Overrides are removed without sending.
    /// </summary>
    private bool TransformStatuses(QuickElement attack) {
        foreach (StatusHolder holder in allStatuses) {
            Status newStatus = holder.Status.Transform(attack);
            if (newStatus != null) {
                if (!DoAddStatus(newStatus)) continue;

                var overrides = newStatus.Overrides;
                for (int i = allStatuses.Count - 1; i >= 0; --i) {
                    if ((allStatuses[i].Status.Condition & overrides) != StatusConditions.None) {
                        RemoveStatusIndex(i, false);
                    }
                }
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Removes every held status that overlaps the new status's Overrides mask and that CanOverride
	/// accepts. It returns whether anything was removed.
	/// </summary>
	public bool OverrideStatuses(Status status) {
		bool successful = false;
		StatusConditions overrides = status.Overrides;

		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			Status other = allStatuses[i].Status;
			if ((other.Condition & overrides) != StatusConditions.None && status.CanOverride(other)) {
				RemoveStatusIndex(i, false);
				successful = true;
			}
		}
		return successful;
	}

	/// <summary>
	/// A status is blocked by any of three things: the logic modifier, the ImmuneStatus mask, or a
	/// held status whose Prevents mask overlaps the new condition.
	/// </summary>
	public bool PreventStatus(Status status) {
		if (modifier.PreventStatus(status.Condition) || (status.Condition & immuneStatuses) != StatusConditions.None) {
			return true;
		}

		var condition = status.Condition;
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			if ((allStatuses[i].Status.Prevents & condition) != StatusConditions.None) {
				return true;
			}
		}
		return false;
	}

	public bool IsImmune(QuickElement element) {
		return (RealTotalImmune & element.ElementType) != Elements.None;
	}

	public bool IsImmune(Elements element) {
		return (RealTotalImmune & element) != Elements.None;
	}

	public bool IsImmuneExact(Elements element) {
		// Unlike IsImmune, every bit of the argument must be immune. For example, with two element
		// bits passed and only one immune, this returns false while IsImmune returns true.
		return (RealTotalImmune & element) == element;
	}

	public bool IsWeak(Elements element) {
		return (RealTotalWeak & element) != Elements.None;
	}

	/// <summary>
	/// The held statuses are removed rather than the new one being added. AddStatus then reports
	/// Canceled and does not add the incoming status.
	/// </summary>
	public bool CancelStatuses(Status status) {
		var cancels = status.Cancels;
		bool stoppedMore = false;

		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			if ((allStatuses[i].Status.Condition & cancels) != StatusConditions.None) {
				RemoveStatusIndex(i, false);
				stoppedMore = true;
			}
		}
		return stoppedMore;
	}

	/// <summary>
	/// The newest matching holder absorbs the incoming status. Totals are then rebuilt because
	/// stacking may change the holder's masks.
	/// </summary>
	public bool StackStatuses(Status status) {
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			StatusHolder holder = allStatuses[i];
			if (holder.Status.CanStack(status)) {
				holder.StackStatus(status);
				UpdateTotal();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Steps run in this order: prevent, cancel, override, stack, then add. The result is Added
	/// even when DoAddStatus is vetoed by OnGetStatus.
	/// </summary>
	public StatusChangeResult AddStatus(Status status, float timescale=1.0f) {
		if (status == null) {
			return StatusChangeResult.NoStatus;
		}

		if (PreventStatus(status)) {
			return StatusChangeResult.Prevented;
		}

		if (CancelStatuses(status)) {
			return StatusChangeResult.Canceled;
		}

		OverrideStatuses(status);

		if (StackStatuses(status)) {
			return StatusChangeResult.Added;
		}

		DoAddStatus(status, timescale);

		return StatusChangeResult.Added;
	}

	/// <summary>
	/// Cancellation is checked before prevention here, the reverse of AddStatus, so an attack's
	/// status can clear held statuses even when it would itself be prevented. If nothing is
	/// transformed, it falls through to AddStatus, which repeats the prevent and cancel checks.
	/// </summary>
	public StatusChangeResult AddStatusForAttack(QuickElement attack, float timescale=1.0f) {
        var status = attack.StatusCause;

		if (status == null) {
			return StatusChangeResult.NoStatus;
		}

		if (CancelStatuses(status)) {
			return StatusChangeResult.Canceled;
		}

		if (PreventStatus(status)) {
			return StatusChangeResult.Prevented;
		}

		// Don't add immune-based statuses if you're immune
		if (IsImmune(attack)) {
			return StatusChangeResult.Prevented;
		}

        if (TransformStatuses(attack)) {
            return StatusChangeResult.Added;
        }

		return AddStatus(status, timescale);
	}

	private bool TestStatus(StatusConditions status) {
		return (totalStatus & status) != StatusConditions.None;
	}

	public bool HasStatus(StatusConditions status) {
		// TestStatus(None) is always false, so asking for None is true only when nothing is held.
		return (status == StatusConditions.None && totalStatus == StatusConditions.None) || TestStatus(status);
	}

	/// <summary>
	/// Conditions must be equal, not merely overlapping, before the status's own MatchesStatus is
	/// asked.
	/// </summary>
	public bool MatchesStatus(StatusMatcher matcher) {
		if (matcher.Condition == StatusConditions.None && totalStatus == StatusConditions.None) {
			return true;
		}

		foreach (StatusHolder status in allStatuses) {
			if (status.Status.Condition == matcher.Condition && status.Status.MatchesStatus(matcher)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The status is removed from the list before OnLoseStatus runs, so the callback already sees
	/// the list without it.
	/// </summary>
	private void RemoveStatusIndex(int index, bool send=true) {
		Status status = allStatuses[index].Status;
	    allStatuses.RemoveAt(index);
	    if (OnLoseStatus != null) {
	        OnLoseStatus(status, send);
	    }

	    UpdateTotal();
	}

	/// <summary>
	/// Only exact condition matches are removed; a combined mask removes nothing unless a status
	/// has exactly that condition.
	/// </summary>
	public void RemoveStatus(StatusConditions condition, bool send) {
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			if (allStatuses[i].Status.Condition == condition) {
				RemoveStatusIndex(i, send);
			}
		}
	}

	/// <summary>
	/// Priority is immune, then weak, then strong, then normal. For example, an element that is
	/// both weak and immune gets ImmuneMod.
	/// </summary>
	public float GetAttackModifier(QuickElement type) {
		if ((RealTotalImmune & type.ElementType) != Elements.None) {
			return type.ImmuneMod;
		}

		if ((RealTotalWeak & type.ElementType) != Elements.None) {
			return type.WeakMod;
		}

		if ((RealTotalStrong & type.ElementType) != Elements.None) {
			return type.StrongMod;
		}

		return type.NormalMod;
	}

	/// <summary>
	/// Each removal passes send as true, unlike override, cancel and transform removals.
	/// </summary>
	public void StopAllStatuses() {
		statusesStopped = true;
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			RemoveStatusIndex(i);
		}
	}

	public void DisableStatusesForCutscene() {
		statusesStopped = true;
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			if (allStatuses[i].Status.DisableInCutscene) {
				RemoveStatusIndex(i);
			}
		}
	}

	public void NullifyStatuses() {
		statusesStopped = true;
		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			if (allStatuses[i].Status.CanBeNullified) {
				RemoveStatusIndex(i);
			}
		}
	}

	/// <summary>
	/// When network is true, holders still tick, but none are removed and OnUpdateStatus is not
	/// called.
	/// </summary>
	public void Update(float dt, bool network) {
		for (int i = allStatuses.Count - 1; i >= 0 && !statusesStopped; --i) {
			var holder = allStatuses[i];
			var update = holder.Update(dt);

			if (!network) {
				if (update == StatusHolder.ReturnMode.Stop) {
					RemoveStatusIndex(i);
				}

				if (update == StatusHolder.ReturnMode.Update && OnUpdateStatus != null) {
					OnUpdateStatus(holder.Status);
				}
			}
			
		}
		statusesStopped = false;
	}

	/// <summary>
	/// Picks the matching holder with the most time left and returns its fraction. For example,
	/// holders with 3 of 10 and 4 of 20 seconds left give 0.2. It returns 0 if none match.
	/// </summary>
	public float GetMaxTimePercentForType(StatusConditions condition) {
		float percent = 0.0f;
		float time = 0.0f;

		for (int i = allStatuses.Count - 1; i >= 0; --i) {
			var holder = allStatuses[i];
			if (holder.Status.Condition == condition && holder.TimeLeft > time) {
				time = holder.TimeLeft;
				percent = time / holder.MaxTime;
			}
		}
		return percent;
	}

	public void SetBaseStats(Elements strong, Elements weak, Elements immune) {
		baseStrong = strong;
		baseWeak = weak;
		baseImmune = immune;

		UpdateTotal();
	}

	/// <summary>
	/// Returns only the base masks, without status or modifier contributions.
	/// </summary>
	public void GetBaseStats(ref Elements strong, ref Elements weak, ref Elements immune) {
		strong = baseStrong;
		weak = baseWeak;
		immune = baseImmune;
	}
}
