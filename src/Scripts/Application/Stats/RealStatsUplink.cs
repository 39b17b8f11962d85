/*
 * Hands a stats JSON payload to the peer's SendStatistics. It reports Success to the callback as
 * soon as that call returns, without waiting for any reply. It counts as ready whenever a peer is
 * set.
 */
using MagickaServer.Client.Interfaces;

namespace Stats {
    public class RealStatsUplink : IStatsUplink {
        public RealStatsUplink(IMagickaPeer peer) {
            this.peer = peer;
        }

        void IStatsUplink.Send(string data, StatsUplinkEvent callback) {
            this.peer.SendStatistics(data);
            if (callback != null) {
                callback.Invoke(StatsUplinkResult.Success);
            }
        }

        /// <summary>
        /// Passing null to SetPeer makes this false, and StatsOwner then holds back its sends.
        /// </summary>
        bool IStatsUplink.ReadyToSend {
            get { return this.peer != null; }
        }

        public void SetPeer(IMagickaPeer peer) {
            this.peer = peer;
        }

        private IMagickaPeer peer;
    }
}
