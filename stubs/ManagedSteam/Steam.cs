// Stand-in for ManagedSteam (the managed Steamworks wrapper): one local Steam user, achievements, stats and leaderboards kept in memory, overlay calls logged, microtransactions never authorized.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public delegate void MicroTxnAuthorizationResponseCallback(MicroTxnAuthorizationResponse value);
    public delegate void LeaderboardFindResultCallback(LeaderboardFindResult value, bool ioFailure);
    public delegate void LeaderboardScoreUploadedCallback(LeaderboardScoreUploaded value, bool ioFailure);
    public delegate void LeaderboardScoresDownloadedCallback(LeaderboardScoresDownloaded value, bool ioFailure);

    /// <summary>The Steam client as seen by one running game: a local user, callbacks queued until RunCallbacks.</summary>
    public sealed class Steam
    {
        private readonly Queue<Action> pendingCallbacks = new Queue<Action>();

        private Steam(uint appId, ulong steamId)
        {
            AppID = new AppID(appId);
            Utils = new SteamUtils();
            User = new SteamUser(this, new SteamID(steamId));
            Stats = new SteamStats(this);
            Friends = new SteamFriends();
        }

        /// <summary>Starts Steam for this process. App id, user id and user name come from IMAGICKA_STEAM_APPID, IMAGICKA_STEAM_USERID and IMAGICKA_STEAM_NAME, if set.</summary>
        public static Steam Initialize()
        {
            uint appId;
            ulong userId;
            if (!uint.TryParse(Environment.GetEnvironmentVariable("IMAGICKA_STEAM_APPID"), out appId))
                appId = 0;
            if (!ulong.TryParse(Environment.GetEnvironmentVariable("IMAGICKA_STEAM_USERID"), out userId))
                userId = SteamID.IndividualBase + 1;
            Running = new Steam(appId, userId);
            return Running;
        }

        /// <summary>The Steam started by this process, for the other stand-ins (the wallet asks it for authorization).</summary>
        internal static Steam Running { get; private set; }

        public AppID AppID { get; }
        public SteamUtils Utils { get; }
        public SteamUser User { get; }
        public IStats Stats { get; }
        public SteamFriends Friends { get; }

        /// <summary>Delivers the callbacks that became ready since the last call.</summary>
        public void RunCallbacks()
        {
            int count = pendingCallbacks.Count;
            for (int i = 0; i < count; i++)
                pendingCallbacks.Dequeue()();
        }

        public void Shutdown()
        {
            pendingCallbacks.Clear();
            if (Running == this)
                Running = null;
        }

        internal void Post(Action callback)
        {
            pendingCallbacks.Enqueue(callback);
        }

        internal static void Log(string message)
        {
            UnityEngine.Debug.Log("[Steam] " + message);
        }
    }

    public sealed class SteamUtils
    {
        public bool IsOverlayEnabled()
        {
            return true;
        }
    }

    public sealed class SteamUser
    {
        private readonly Steam steam;
        private readonly SteamID steamId;

        internal SteamUser(Steam steam, SteamID id)
        {
            this.steam = steam;
            steamId = id;
            Name = Environment.GetEnvironmentVariable("IMAGICKA_STEAM_NAME");
            if (string.IsNullOrEmpty(Name))
                Name = Environment.UserName;
        }

        /// <summary>The user's name in the Steam community (for the community stand-in's profile pages).</summary>
        internal string Name { get; private set; }

        public event MicroTxnAuthorizationResponseCallback MicroTxnAuthorizationResponse;

        public SteamID GetSteamID()
        {
            return steamId;
        }

        /// <summary>
        /// Called by the wallet (the store's server) when it starts a transaction for this user: the overlay
        /// asks the user, who never pays here, so the answer is always "not authorized".
        /// </summary>
        public void RequestAuthorization(uint appId, ulong orderId)
        {
            Steam.Log("Overlay: authorize order " + orderId + " for app " + appId + " -> not authorized");
            steam.Post(delegate
            {
                MicroTxnAuthorizationResponseCallback handler = MicroTxnAuthorizationResponse;
                if (handler != null)
                    handler(new MicroTxnAuthorizationResponse { AppID = appId, OrderID = orderId, Authorized = 0 });
            });
        }
    }

    public sealed class SteamFriends
    {
        public void ActivateGameOverlay(OverlayDialog dialog)
        {
            Steam.Log("Overlay: " + dialog);
        }
    }

    public interface IStats
    {
        event LeaderboardFindResultCallback LeaderboardFindResult;
        event LeaderboardScoreUploadedCallback LeaderboardScoreUploaded;
        event LeaderboardScoresDownloadedCallback LeaderboardScoresDownloaded;

        bool SetAchievement(string name);
        bool GetAchievement(string name, out bool achieved);
        bool StoreStats();

        void FindLeaderboard(string name);
        void UploadLeaderboardScore(SteamLeaderboard leaderboard, LeaderboardUploadScoreMethod method, int score, int[] details);
        void DownloadLeaderboardEntries(SteamLeaderboard leaderboard, LeaderboardDataRequest request, int rangeStart, int rangeEnd);
        bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries entries, int index, out LeaderboardEntry entry, int[] details);
    }

    internal sealed class SteamStats : IStats
    {
        private readonly Steam steam;
        private readonly HashSet<string> achievements = new HashSet<string>();
        private readonly HashSet<string> storedAchievements = new HashSet<string>();
        private readonly List<string> leaderboardNames = new List<string>();
        private readonly List<Dictionary<ulong, int>> leaderboardScores = new List<Dictionary<ulong, int>>();
        private readonly List<LeaderboardEntry[]> downloads = new List<LeaderboardEntry[]>();

        internal SteamStats(Steam steam)
        {
            this.steam = steam;
        }

        public event LeaderboardFindResultCallback LeaderboardFindResult;
        public event LeaderboardScoreUploadedCallback LeaderboardScoreUploaded;
        public event LeaderboardScoresDownloadedCallback LeaderboardScoresDownloaded;

        public bool SetAchievement(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            achievements.Add(name);
            return true;
        }

        public bool GetAchievement(string name, out bool achieved)
        {
            achieved = name != null && storedAchievements.Contains(name);
            return !string.IsNullOrEmpty(name);
        }

        public bool StoreStats()
        {
            foreach (string name in achievements)
            {
                if (storedAchievements.Add(name))
                    Steam.Log("Achievement unlocked: " + name);
            }
            return true;
        }

        public void FindLeaderboard(string name)
        {
            int index = string.IsNullOrEmpty(name) ? -1 : leaderboardNames.IndexOf(name);
            if (index < 0 && !string.IsNullOrEmpty(name))
            {
                leaderboardNames.Add(name);
                leaderboardScores.Add(new Dictionary<ulong, int>());
                index = leaderboardNames.Count - 1;
            }
            LeaderboardFindResult result = new LeaderboardFindResult
            {
                Leaderboard = new SteamLeaderboard((ulong)(index + 1)),
                LeaderboardFound = (byte)(index < 0 ? 0 : 1)
            };
            steam.Post(delegate
            {
                LeaderboardFindResultCallback handler = LeaderboardFindResult;
                if (handler != null)
                    handler(result, false);
            });
        }

        public void UploadLeaderboardScore(SteamLeaderboard leaderboard, LeaderboardUploadScoreMethod method, int score, int[] details)
        {
            Dictionary<ulong, int> scores = Board(leaderboard);
            ulong user = steam.User.GetSteamID().AsUInt64;
            LeaderboardScoreUploaded result = new LeaderboardScoreUploaded();
            if (scores != null)
            {
                int old;
                bool had = scores.TryGetValue(user, out old);
                if (method == LeaderboardUploadScoreMethod.ForceUpdate || !had || score > old)
                {
                    scores[user] = score;
                }
                result.Success = 1;
            }
            steam.Post(delegate
            {
                LeaderboardScoreUploadedCallback handler = LeaderboardScoreUploaded;
                if (handler != null)
                    handler(result, false);
            });
        }

        public void DownloadLeaderboardEntries(SteamLeaderboard leaderboard, LeaderboardDataRequest request, int rangeStart, int rangeEnd)
        {
            Dictionary<ulong, int> scores = Board(leaderboard);
            List<LeaderboardEntry> sorted = new List<LeaderboardEntry>();
            if (scores != null)
            {
                foreach (KeyValuePair<ulong, int> pair in scores)
                    sorted.Add(new LeaderboardEntry { User = new SteamID(pair.Key), Score = pair.Value });
                sorted.Sort((a, b) => b.Score.CompareTo(a.Score));
                for (int i = 0; i < sorted.Count; i++)
                {
                    LeaderboardEntry e = sorted[i];
                    e.GlobalRank = i + 1;
                    sorted[i] = e;
                }
                if (request == LeaderboardDataRequest.Global)
                    sorted = sorted.FindAll(e => e.GlobalRank >= rangeStart && e.GlobalRank <= rangeEnd);
            }
            downloads.Add(sorted.ToArray());
            LeaderboardScoresDownloaded result = new LeaderboardScoresDownloaded
            {
                Entries = new SteamLeaderboardEntries((ulong)downloads.Count),
                EntryCount = sorted.Count
            };
            steam.Post(delegate
            {
                LeaderboardScoresDownloadedCallback handler = LeaderboardScoresDownloaded;
                if (handler != null)
                    handler(result, scores == null);
            });
        }

        public bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries entries, int index, out LeaderboardEntry entry, int[] details)
        {
            entry = default(LeaderboardEntry);
            int set = (int)entries.AsUInt64 - 1;
            if (set < 0 || set >= downloads.Count || index < 0 || index >= downloads[set].Length)
                return false;
            entry = downloads[set][index];
            return true;
        }

        private Dictionary<ulong, int> Board(SteamLeaderboard leaderboard)
        {
            int index = (int)leaderboard.AsUInt64 - 1;
            return index >= 0 && index < leaderboardScores.Count ? leaderboardScores[index] : null;
        }
    }
}
