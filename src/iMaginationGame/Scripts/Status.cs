/*
 * Status is the base type for a status effect. It is configured by a serialized Info block whose
 * flag arrays are ORed into single masks. A Status caches its cancel, prevent, override and
 * element masks when constructed, and feeds the element masks into an owner's totals through
 * Enable. Start produces a StatusHolder timed at Time times the scale. Subclasses change behaviour
 * through the virtual hooks; by default these allow overriding, refuse stacking, never transform
 * and match any matcher.
 */
using System;
using UnityEngine;

public abstract class Status {
    [Serializable]
    public class Info {
        [SerializeField] StatusConditions _condition;

        [SerializeField] BaseEffect _effect;
        [SerializeField] StatusConditions[] _overrides = new StatusConditions[0];
        [SerializeField] StatusConditions[] _cancels = new StatusConditions[0];
        [SerializeField] StatusConditions[] _prevents = new StatusConditions[0];
        [SerializeField] Elements[] _weak = new Elements[1];
        [SerializeField] Elements[] _strong = new Elements[1];
        [SerializeField] Elements[] _immune = new Elements[1];
        [SerializeField] float _time = 10.0f;
        [SerializeField] float _speedMultiplier = 1.0f;
        [SerializeField] float _updateTime = 0.0f;
        [SerializeField] bool _canBeNullified = false;
        [SerializeField] bool _disableInCutscene = true;

        /// <summary>
        /// ORs every entry together; an empty array gives None.
        /// </summary>
        private static StatusConditions SumList(StatusConditions[] list) {
            var result = StatusConditions.None;
            foreach (var cond in list) {
                result |= cond;
            }
            return result;
        }

        private static Elements SumList(Elements[] list) {
            var result = Elements.None;
            foreach (var elem in list) {
                result |= elem;
            }

            return result;
        }

        public StatusConditions Condition {
            get { return _condition; }
        }

        public StatusConditions Overrides {
            get { return SumList(_overrides); }
        }

        public StatusConditions Cancels {
            get { return SumList(_cancels); }
        }

        public StatusConditions Prevents {
            get { return SumList(_prevents); }
        }

        public Elements Weak {
            get { return SumList(_weak); }
        }

        public Elements Strong {
            get { return SumList(_strong); }
        }

        public Elements Immune {
            get { return SumList(_immune); }
        }

        public float Time {
            get { return _time; }
        }

        public float SpeedMultiplier {
            get { return _speedMultiplier; }
        }

        public float UpdateTime {
            get { return _updateTime; }
        }

        public bool CanBeNullified {
            get { return _canBeNullified; }
        }

        public bool DisableInCutscene {
            get { return _disableInCutscene; }
        }

        public BaseEffect Effect {
            get { return _effect; }
        }
    }

    readonly Info statusInfo;

	private StatusConditions cancels;
	private StatusConditions prevents;
	private StatusConditions overrides;
	/// <summary>
	/// These are protected so subclasses can change the masks that Enable contributes.
	/// </summary>
	protected Elements totalWeak;
	protected Elements totalStrong;
	protected Elements totalImmune;

	/// <summary>
	/// The masks are copied once here, so later edits to the Info arrays do not change Cancels,
	/// Prevents, Overrides or the element masks, while Condition, Time and the other properties
	/// still read Info live.
	/// </summary>
	public Status(Info statusInfo) {
	    this.statusInfo = statusInfo;

		cancels = statusInfo.Cancels;
		prevents = statusInfo.Prevents;
		overrides = statusInfo.Overrides;

		totalWeak = statusInfo.Weak;
		totalStrong = statusInfo.Strong;
		totalImmune = statusInfo.Immune;
	}

	public StatusConditions Condition {
		get { return statusInfo.Condition; }
	}

	public StatusConditions Cancels {
		get { return cancels; }
	}

	public StatusConditions Prevents {
		get { return prevents; }
	}

	public StatusConditions Overrides {
		get { return overrides; }
	}

	public Elements Weak {
		get { return totalWeak; }
	}

	public Elements Strong {
		get { return totalStrong; }
	}

	public Elements Immune {
		get { return totalImmune; }
	}

	public float Time {
		get { return statusInfo.Time; }
	}

	public float UpdateTime {
		get { return statusInfo.UpdateTime; }
	}

	/// <summary>
	/// This is an exact float comparison, so any multiplier other than exactly 1 counts as having
	/// speed.
	/// </summary>
	public bool HasSpeed {
		get { return statusInfo.SpeedMultiplier != 1.0f; }
	}

	public bool WillStop {
		get { return statusInfo.SpeedMultiplier == 0.0f; }
	}

	public float SpeedMultiplier {
		get { return statusInfo.SpeedMultiplier; }
	}

	public bool CanBeNullified {
		get { return statusInfo.CanBeNullified; }
	}

	public bool DisableInCutscene {
		get { return statusInfo.DisableInCutscene; }
	}

	public virtual void Enabled(IEntity entity) {
		// to be overriden
	}

	public virtual void Disabled(IEntity entity) {
		// also to be overriden
	}

	public void Enable(ref Elements totalWeak, ref Elements totalStrong, ref Elements totalImmune) {
		totalWeak |= this.totalWeak;
		totalStrong |= this.totalStrong;
		totalImmune |= this.totalImmune;
	}

	/// <summary>
	/// Clears every bit this status supplies, including bits that another source also sets.
	/// </summary>
	public void Disable(ref Elements totalWeak, ref Elements totalStrong, ref Elements totalImmune) {
		totalWeak &= ~this.totalWeak;
		totalStrong &= ~this.totalStrong;
		totalImmune &= ~this.totalImmune;
	}

	public StatusHolder Start(float timescale=1.0f) {
		// For example, Time 10 and timescale 0.5 give a holder of 5.
		return new StatusHolder(statusInfo.Time * timescale, this);
	}

	public virtual bool CanOverride(Status other) {
		return true;
	}

	public virtual bool CanStack(Status other) {
		return false;
	}

	public virtual void DoStack(Status other) {}

    public virtual BaseEffect Effect {
        get {
            return statusInfo.Effect;
        }
    }

	public virtual Status Transform(QuickElement element) {
		return null;
	}

    public virtual void Update(IEntity ent) { 
        // do nothing
    }

	public virtual bool MatchesStatus(StatusMatcher matcher) {
		return true;
	}
}
