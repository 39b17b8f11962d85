// Stand-in for ManagedSteam (the managed Steamworks wrapper): value types and enums.
namespace ManagedSteam.SteamTypes
{
    public struct AppID
    {
        private readonly uint value;
        public AppID(uint value) { this.value = value; }
        public uint AsUInt32 { get { return value; } }
    }

    public struct SteamID
    {
        /// <summary>The 64-bit id of the first individual account in the public universe.</summary>
        public const ulong IndividualBase = 76561197960265728UL;

        private readonly ulong value;
        public SteamID(ulong value) { this.value = value; }
        public ulong AsUInt64 { get { return value; } }
        public override string ToString() { return value.ToString(); }
    }

    public struct SteamLeaderboard
    {
        private readonly ulong value;
        public SteamLeaderboard(ulong value) { this.value = value; }
        public ulong AsUInt64 { get { return value; } }
    }

    public struct SteamLeaderboardEntries
    {
        private readonly ulong value;
        public SteamLeaderboardEntries(ulong value) { this.value = value; }
        public ulong AsUInt64 { get { return value; } }
    }

    public struct LeaderboardEntry
    {
        public SteamID User;
        public int GlobalRank;
        public int Score;
    }

    public enum LeaderboardUploadScoreMethod
    {
        KeepBest,
        ForceUpdate
    }

    public enum LeaderboardDataRequest
    {
        Global
    }

    public enum OverlayDialog
    {
        LeaderboardPage
    }
}

namespace ManagedSteam.CallbackStructures
{
    using ManagedSteam.SteamTypes;

    public struct MicroTxnAuthorizationResponse
    {
        public uint AppID;
        public ulong OrderID;
        public byte Authorized;
    }

    public struct LeaderboardFindResult
    {
        public SteamLeaderboard Leaderboard;
        public byte LeaderboardFound;
    }

    public struct LeaderboardScoreUploaded
    {
        public byte Success;
    }

    public struct LeaderboardScoresDownloaded
    {
        public SteamLeaderboardEntries Entries;
        public int EntryCount;
    }
}
