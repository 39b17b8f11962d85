/*
 * Accumulating stopwatch that reports elapsed time in tenths of a second as an int. startValue
 * holds the time banked from earlier runs, and startTime holds the Stopwatch timestamp of the
 * current run. CurrentValue adds the running part to the banked part. Stop banks the running part,
 * and Start begins a new run on top of it.
 */
using System.Diagnostics;

namespace Stats {
    public class StatsTimer {
        public StatsTimer() {
            // Seconds per Stopwatch tick, so a tick difference times this gives seconds.
            this.timeFreq = 1.0 / Stopwatch.Frequency;
        }

        public void Start() {
            // Calling Start while already running banks the elapsed time first, so the total is
            // not lost.
            if (this.isRunning) {
                this.startValue = CurrentValue;
            }

            this.startTime = Stopwatch.GetTimestamp();
            this.isRunning = true;
        }

        public void Stop() {
            this.startValue = CurrentValue;
            this.isRunning = false;
        }

        /// <summary>
        /// Zeroes the total but keeps the running state, so a running timer counts on from now.
        /// </summary>
        public void Reset() {
            this.startValue = 0;
            this.startTime = Stopwatch.GetTimestamp();
        }

        public int CurrentValue {
            get {
                if (this.isRunning) {
                    double ticks = (double)(Stopwatch.GetTimestamp() - this.startTime) * this.timeFreq;
                    // Example: 2.37 s elapsed gives 23.7, truncated to 23, plus whatever was
                    // banked.
                    double add = ConversionRatio * ticks;
                    return this.startValue + (int)add;
                } else {
                    return this.startValue;
                }
            }
        }

        public bool IsRunning {
            get {
                return this.isRunning;
            }
        }

        private const double ConversionRatio = 10.0;

        private int startValue;
        private long startTime;
        private bool isRunning;

        private double timeFreq = 1.0;
    }
}
