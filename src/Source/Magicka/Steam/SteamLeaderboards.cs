/*
 * Wraps Steam leaderboards so the game can upload a score, download the top global entries with
 * player names, and open the overlay's leaderboard page. Steam reports results through events: the
 * constructor subscribes shared handlers, and one-shot delegate fields send the next find or
 * upload result to whichever request is waiting. Downloads run through LeaderboardEntryJob, which
 * subscribes its own handlers, then resolves names on the thread pool with UsernameGetter while a
 * coroutine polls for completion. Static flags block a new request while a find or download is
 * still outstanding, and Destroy removes the constructor's subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Coroutines;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using Magicka.Network;
using UnityEngine;

public class SteamLeaderboards : ILeaderboards
{
    #region Delegates
    /// <summary>
    /// Signatures match the Steam event handlers, so a pending continuation can be stored and
    /// called with the same arguments.
    /// </summary>
    private delegate void OnGotLeaderboardFunc(LeaderboardFindResult value, bool ioFailure);
    private delegate void OnStoredScoreFunc(LeaderboardScoreUploaded value, bool ioFailure);
    #endregion

    #region Fields
    /// <summary>
    /// True while a LeaderboardEntryJob's find is outstanding; SetFindFlag clears it on the next
    /// find result. It is static, so every instance shares it.
    /// </summary>
    private static bool leaderboardFindFlag = false;
    /// <summary>
    /// Set when a job starts a download and cleared by SetDownloadFlag on the next download result;
    /// while set, a job's find step fails.
    /// </summary>
    private static bool leaderboardDownloadFlag;
    private Steam steamInterface;
    private Coroutines.Manager coroutineManager;
    /// <summary>
    /// Non-null means an upload is waiting for a find result; LeaderboardFound consumes it once.
    /// </summary>
    private OnGotLeaderboardFunc currentGetLeaderboardCallback;
    private OnStoredScoreFunc currentScoreStoreCallback;
    #endregion

    #region Methods
    public SteamLeaderboards(Steam steam, Manager coroutineManager)
    {
        steamInterface = steam;
        this.coroutineManager = coroutineManager;
        // LeaderboardFound and SetFindFlag both receive every find result, including those started
        // by a LeaderboardEntryJob.
        steamInterface.Stats.LeaderboardFindResult += LeaderboardFound;
        steamInterface.Stats.LeaderboardFindResult += SetFindFlag;
        steamInterface.Stats.LeaderboardScoreUploaded += LeaderboardScoreStored;
        steamInterface.Stats.LeaderboardScoresDownloaded += SetDownloadFlag;
    }

    public void Destroy()
    {
        steamInterface.Stats.LeaderboardFindResult -= LeaderboardFound;
        steamInterface.Stats.LeaderboardFindResult -= SetFindFlag;
        steamInterface.Stats.LeaderboardScoreUploaded -= LeaderboardScoreStored;
        steamInterface.Stats.LeaderboardScoresDownloaded -= SetDownloadFlag;
    }

    /// <summary>
    /// Clears the flag whether the search succeeded or failed, so a failed find does not block
    /// later requests.
    /// </summary>
    private static void SetFindFlag(LeaderboardFindResult value, bool ioFailure)
    {
        leaderboardFindFlag = false;
    }

    private static void SetDownloadFlag(LeaderboardScoresDownloaded value, bool ioFailure)
    {
        leaderboardDownloadFlag = false;
    }

    /// <summary>
    /// The field is cleared before the call, so a result is delivered only once and the callback
    /// may register a new pending handler.
    /// </summary>
    private void LeaderboardFound(LeaderboardFindResult value, bool ioFailure)
    {
        if (currentGetLeaderboardCallback != null)
        {
            OnGotLeaderboardFunc callback = currentGetLeaderboardCallback;

            currentGetLeaderboardCallback = null;
            callback(value, ioFailure);
        }
    }

    private void LeaderboardScoreStored(LeaderboardScoreUploaded value, bool ioFailure)
    {
        if (currentScoreStoreCallback != null)
        {
            OnStoredScoreFunc callback = currentScoreStoreCallback;

            currentScoreStoreCallback = null;
            callback(value, ioFailure);
        }
    }

    /// <summary>
    /// Produces the Steam id followed by the board name in parentheses, used only in log messages.
    /// </summary>
    private static string SteamName(LeaderboardId id)
    {
        return id.SteamId + " (" + id.name + ")";
    }

    /// <summary>
    /// Only logs the outcome; a Success value of zero counts as a failure.
    /// </summary>
    private void DidUploadScore(LeaderboardScoreUploaded value, bool ioFailure, LeaderboardId board)
    {
        if (ioFailure)
        {
            Debug.LogError("Error uploading steam leaderboard " + SteamName(board) + ": IO Failure");
            return;
        }
        else if (value.Success == 0)
        {
            Debug.LogError("Error uploading steam leaderboard " + SteamName(board) + ": Unsuccessful");
            return;
        }
        Debug.Log("Successfully uploaded steam leaderboard " + SteamName(board));
    }

    /// <summary>
    /// Returns true only when there was no IO failure and LeaderboardFound is nonzero, and logs the
    /// reason otherwise.
    /// </summary>
    private static bool CheckFindResult(LeaderboardFindResult value, bool ioFailure, LeaderboardId board)
    {
        if (ioFailure)
        {
            Debug.LogError("Error finding steam leaderboard " + SteamName(board) + ": IO failure");
            return false;
        }
        else if (value.LeaderboardFound == 0)
        {
            Debug.LogError("Error finding steam leaderboard " + SteamName(board) + ": Not found");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Second step of an upload, run once the find result arrives: it registers the upload-result
    /// handler with the board captured, then sends the score with KeepBest so Steam keeps the
    /// stored score if that one is better.
    /// </summary>
    private void DoUploadLeaderboards(LeaderboardFindResult value, bool ioFailure, LeaderboardId board, int score)
    {
        if (!CheckFindResult(value, ioFailure, board))
        {
            return;
        }

        currentScoreStoreCallback = (a, b) => DidUploadScore(a, b, board);
        steamInterface.Stats.UploadLeaderboardScore(value.Leaderboard, LeaderboardUploadScoreMethod.KeepBest, score, new int[1]);
    }

    /// <summary>
    /// The upload takes two steps, find and then upload, with the score captured in the lambda. It
    /// is refused with a warning while this class or a job is still waiting for a find.
    /// </summary>
    public void UploadLeaderboards(LeaderboardId board, int value)
    {
        if (currentGetLeaderboardCallback == null && !leaderboardFindFlag)
        {
            Debug.Log("Starting steam leaderboard upload to " + SteamName(board));
            currentGetLeaderboardCallback = (result, fail) => DoUploadLeaderboards(result, fail, board, value);
            steamInterface.Stats.FindLeaderboard(board.SteamId);
        }
        else
        {
            Debug.LogWarning("Leaderboard fetching already in progress");
        }
    }

    /// <summary>
    /// State for one thread-pool lookup; all items share the strings array, but each writes only
    /// its own index.
    /// </summary>
    private class GetUsernameContext
    {
        public string[] strings;
        public int index;
        public SteamID id;
        public ManualResetEvent doneEvent;
    }

    /// <summary>
    /// The constructor starts one lookup per id at once; the caller then polls IsDone or Result.
    /// </summary>
    public class UsernameGetter
    {
        private ManualResetEvent[] events;
        private string[] outIds;

        public UsernameGetter(List<SteamID> ids)
        {
            events = new ManualResetEvent[ids.Count];
            outIds = new string[ids.Count];

            // All events exist before any work is queued, so the events array is complete when
            // IsDone reads it.
            for (int i = 0; i < ids.Count; i++)
            {
                ManualResetEvent evt = new ManualResetEvent(false);

                events[i] = evt;
            }

            for (int i = 0; i < ids.Count; i++)
            {
                ManualResetEvent evt = events[i];

                ThreadPool.QueueUserWorkItem(DoGetUserName, new GetUsernameContext() { strings = outIds, index = i, id = ids[i], doneEvent = evt });
            }
        }

        public bool IsDone()
        {
            // An empty id list is finished at once, without calling WaitAll.
            if (events.Length == 0)
            {
                return true;
            }

            try
            {
                // A timeout of zero makes this a non-blocking check that every lookup has
                // signalled. An exception thrown by WaitAll is logged and reported as not done.
                return WaitHandle.WaitAll(events, 0);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Null until every lookup has finished; after that, any single entry may still be null if
        /// its lookup failed.
        /// </summary>
        public string[] Result
        {
            get
            {
                if (IsDone())
                {
                    return outIds;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Requests the profile XML from the base URL in IMAGICKA_STEAM_COMMUNITY, or the local
    /// fallback, and takes the text of the first steamID element. Any error is logged and leaves
    /// the name null.
    /// </summary>
    private static void GetUserName(string[] strings, int index, SteamID id, ManualResetEvent doneEvent)
    {
        string url = (Environment.GetEnvironmentVariable("IMAGICKA_STEAM_COMMUNITY") ?? "http://127.0.0.1") + "/profiles/" + id.AsUInt64 + "/?xml=1";
        string str = null;
        try
        {
            System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;

            request.Method = "GET";
            System.Net.HttpWebResponse response = null;
            response = request.GetResponse() as System.Net.HttpWebResponse;

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, the document cannot fetch external resources during loading.
            doc.XmlResolver = null;

            doc.Load(response.GetResponseStream());

            System.Xml.XmlElement element = doc.DocumentElement.GetElementsByTagName("steamID").Item(0) as System.Xml.XmlElement;
            if (element != null)
            {
                str = element.InnerText;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error getting " + url + ": " + e.Message);
        }

        // The slot is written before the event is set, and both happen on every path, so the
        // waiter never hangs and sees the final value.
        strings[index] = str;
        doneEvent.Set();
    }

    private static void DoGetUserName(object context)
    {
        GetUsernameContext c = context as GetUsernameContext;

        GetUserName(c.strings, c.index, c.id, c.doneEvent);
    }

    /// <summary>
    /// While a find is pending, onDone(false, null) runs synchronously and the shared dummy job is
    /// returned.
    /// </summary>
    public INetworkJob GetLeaderboardEntries(LeaderboardId board, GetLeaderboardEntriesFunc onDone, int num)
    {
        if (currentGetLeaderboardCallback == null && !leaderboardFindFlag)
        {
            return new LeaderboardEntryJob(steamInterface, coroutineManager, board, num, onDone);
        }
        else
        {
            Debug.LogWarning("Leaderboard fetching already in progress");
            onDone(false, null);
            return DummyNetworkJob.Instance;
        }
    }

    /// <summary>
    /// The board id is used only in the log message; the overlay opens its general leaderboard
    /// page.
    /// </summary>
    public void OpenLeaderboards(LeaderboardId boardId)
    {
        Debug.Log("Opening leaderboards for " + SteamName(boardId));
        steamInterface.Friends.ActivateGameOverlay(OverlayDialog.LeaderboardPage);
    }

    /// <summary>
    /// Runs one download. The constructor starts a find, FoundLeaderboards requests the entries,
    /// GotResults collects the scores and starts WaitForNames, and that coroutine calls
    /// onDone(true, entries).
    /// </summary>
    public class LeaderboardEntryJob : INetworkJob
    {
        private IStats stats;
        private LeaderboardId board;
        private GetLeaderboardEntriesFunc onDone;
        private int numEntries;
        private Manager coroutineManager;
        private ICoroutineID getNamesRoutine;

        public LeaderboardEntryJob(Steam steam, Manager coroutines, LeaderboardId board, int num, GetLeaderboardEntriesFunc onDone)
        {
            this.stats = steam.Stats;
            this.board = board;
            this.numEntries = num;
            this.coroutineManager = coroutines;
            this.onDone = onDone;

            // Set before FindLeaderboard so no other request can start a find in the meantime.
            leaderboardFindFlag = true;
            stats.LeaderboardFindResult += this.FoundLeaderboards;
            stats.FindLeaderboard(board.SteamId);
        }

        /// <summary>
        /// Safe to call twice: stats, the routine and the manager are cleared after first use, so a
        /// later call skips those steps.
        /// </summary>
        private void Cleanup()
        {
            this.onDone = null;
            if (stats != null)
            {
                stats.LeaderboardFindResult -= this.FoundLeaderboards;
                stats.LeaderboardScoresDownloaded -= this.GotResults;
                this.stats = null;
            }
            if (getNamesRoutine != null)
            {
                coroutineManager.StopCoroutine(getNamesRoutine);
                getNamesRoutine = null;
            }
            this.coroutineManager = null;
        }

        /// <summary>
        /// onDone is saved before Cleanup clears it, so the failure callback still runs after the
        /// handlers are detached.
        /// </summary>
        private void SendFail()
        {
            GetLeaderboardEntriesFunc f = onDone;

            onDone = null;
            Cleanup();
            if (f != null)
            {
                f(false, null);
            }
        }

        private IEnumerator WaitForNames(List<LeaderboardEntry> result, List<SteamID> steamIds)
        {
            // Polled once per frame, since yield return null resumes on the next frame.
            UsernameGetter nameGetter = new UsernameGetter(steamIds);

            while (!nameGetter.IsDone())
            {
                yield return null;
            }

            string[] names = nameGetter.Result;

            // names lines up with result by index because GotResults builds steamIds and entries
            // in the same loop.
            for (int i = 0; i < result.Count; i++)
            {
                result[i].name = names[i];
            }

            nameGetter = null;
            GetLeaderboardEntriesFunc f = onDone;
            onDone = null;
            if (f != null)
            {
                f(true, result);
            }
        }

        private void GotResults(LeaderboardScoresDownloaded value, bool ioFailure)
        {
            // Unsubscribing first means a later download result from another request does not
            // reach this job.
            stats.LeaderboardScoresDownloaded -= this.GotResults;
            if (ioFailure)
            {
                Debug.LogError("Error getting leaderboard " + SteamLeaderboards.SteamName(board) + ": IO failure");
                SendFail();
                return;
            }

            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            List<SteamID> steamIds = new List<SteamID>();

            // EntryCount can be lower than numEntries when the board has fewer entries.
            for (int i = 0; i < value.EntryCount; i++)
            {
                ManagedSteam.SteamTypes.LeaderboardEntry entry;

                // The one-element array receives the entry's detail values, which are not used.
                stats.GetDownloadedLeaderboardEntry(value.Entries, i, out entry, new int[1]);

                LeaderboardEntry lEntry = new LeaderboardEntry();

                lEntry.value = entry.Score;
                steamIds.Add(entry.User);
                entries.Add(lEntry);
            }

            getNamesRoutine = coroutineManager.StartCoroutine(WaitForNames(entries, steamIds));
        }

        private void FoundLeaderboards(LeaderboardFindResult value, bool ioFailure)
        {
            stats.LeaderboardFindResult -= this.FoundLeaderboards;
            // Fails when the find failed or another download is still outstanding.
            if (CheckFindResult(value, ioFailure, board) && !leaderboardDownloadFlag)
            {
                leaderboardDownloadFlag = true;
                stats.LeaderboardScoresDownloaded += GotResults;
                // Global ranks 1 through numEntries; for example, numEntries 10 requests the top
                // ten.
                stats.DownloadLeaderboardEntries(value.Leaderboard, LeaderboardDataRequest.Global, 1, numEntries);
            }
            else
            {
                SendFail();
            }
        }

        /// <summary>
        /// True after success, failure or Cancel, because each of them clears onDone.
        /// </summary>
        public bool IsDone
        {
            get
            {
                return onDone == null;
            }
        }

        /// <summary>
        /// Detaches the handlers and stops the name coroutine without calling onDone; lookups
        /// already queued still run, but their results go unused.
        /// </summary>
        public void Cancel()
        {
            Cleanup();
        }
    }
    #endregion
}
