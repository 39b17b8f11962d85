/*
 * Uplink that logs the JSON payload to Unity's console and reports success at once; it is always
 * ready. Because success is reported inside Send, StatsStore drops the batch from its backlog
 * before Send returns.
 */
using System.Threading;
using UnityEngine;

namespace Stats {
    public class TestUplink : IStatsUplink {
        public TestUplink() {
        }

        /// <summary>
        /// Sleeps 99 times for 100 ms, about 9.9 s, then reports Success when rand.Next(100) is
        /// below 35 and Failure otherwise. The fixed seed makes that sequence repeat from run to
        /// run.
        /// </summary>
        private void ThreadFunc(StatsUplinkEvent callback) {
            uint count = 100;
            while ((count = count - 1) > 0) {
                Thread.Sleep(100);
            }

            lock (this) {
                runningThreads--;
            }

            if (callback != null) {
                if( rand.Next(100) < 35 ) {
                    callback.Invoke(StatsUplinkResult.Success);
                } else {
                    callback.Invoke(StatsUplinkResult.Failure);
                }
            }
        }

        public void Send(string data, StatsUplinkEvent callback) {
            Debug.Log("Stats.Uplink sending data:\n" + data);
            callback.Invoke(StatsUplinkResult.Success);
        }

        public bool ReadyToSend {
            get { return true; }
        }

        private int runningThreads;
        private System.Random rand = new System.Random(3540);
    }
}
