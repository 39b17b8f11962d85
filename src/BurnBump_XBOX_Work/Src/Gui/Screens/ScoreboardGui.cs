/*
 * Shows a leaderboard as a ranked list, fetching entries through an ILeaderboards service or, when
 * none is given, through a coroutine that makes up random entries, and caching each successful
 * fetch per board. Activate first checks that cache: a fresh saved result is drawn at once,
 * otherwise the loading view is shown and a request starts. Either loader hands its outcome to
 * ScoreboardResult, which stores it with a timestamp and fills the grid through PopulateList, or
 * shows the error message. Deactivate stops any pending routine or job, and FixedUpdate spins the
 * load indicator while isLoading is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using UnityEngine;

public class ScoreboardGui : MonoBehaviour
{
    [SerializeField]
    private GameObject _loadRoot;
    [SerializeField]
    private GameObject _listRoot;
    [SerializeField]
    private GuiRotationIndicator _loadSnake;
    [SerializeField]
    private GameObject _errorMsg;
    [SerializeField]
    private UIGrid _listGrid;
    [SerializeField]
    private GameObject _listItemProto;
    [SerializeField]
    private int _numEntries = 5;
    //cache times in seconds
    [SerializeField]
    private float _scoreCacheTime = 120;
    [SerializeField]
    private string _scoreboardEntryStr;

    private bool isLoading;
    private INetworkJob loadingJob;
    private ICoroutineID debugRoutine;
    private Dictionary<LeaderboardId, SavedScoreboard> savedScores = new Dictionary<LeaderboardId, SavedScoreboard>();

    /// <summary>
    /// Cached result for one board; time is a Time.realtimeSinceStartup reading, so its age is not
    /// affected by time scale or pauses.
    /// </summary>
    private class SavedScoreboard
    {
        public List<LeaderboardEntry> entries;
        public float time;
    }

    private void PopulateList(List<LeaderboardEntry> entries)
    {
        Utility.GUIResetList(_listGrid.transform);
        // Ranks start at 1 and follow list order, so the order of the entries list decides each
        // shown place.
        int place = 1;
        foreach (LeaderboardEntry entry in entries) {
            GameObject go = Utility.GUIGetNextListItemObject(_listGrid.transform, _listItemProto);
            UILabel[] ls = go.GetComponentsInChildren<UILabel>();
            // Labels are matched by GameObject name; any child label not named Name or Score is
            // left as it was.
            foreach (UILabel l in ls) {
                if (l.name == "Name") {
                    l.text = Services.TextFetcher.Fetch(_scoreboardEntryStr, place.ToString(Services.PresentationCulture), entry.name);
                }
                else if (l.name == "Score") {
                    l.text = entry.value.ToString(Services.PresentationCulture);
                }
            }
            place++;
        }
        _listGrid.Reposition();
    }

    private void ScoreboardResult(LeaderboardId board, bool success, List<LeaderboardEntry> entries)
    {
        isLoading = false;
        NGUITools.SetActive(_loadSnake.gameObject, false);
        if (success) {
            SavedScoreboard saved = new SavedScoreboard();
            // The entries are copied into a new list, so later changes to the caller's list do not
            // alter the cache.
            saved.entries = new List<LeaderboardEntry>(entries);
            saved.time = Time.realtimeSinceStartup;
            savedScores[board] = saved;
            NGUITools.SetActive(_loadRoot.gameObject, false);
            NGUITools.SetActive(_listRoot.gameObject, true);
            PopulateList(entries);
        }
        else {
            NGUITools.SetActive(_errorMsg.gameObject, true);
        }
    }

    private IEnumerator DebugLoad(float time, LeaderboardId board)
    {
        while (time > 0) {
            time -= Time.deltaTime;
            yield return null;
        }
        // About half of these loads report failure, which exercises the error path.
        if (UnityEngine.Random.value < 0.5f) {
            ScoreboardResult(board, false, null);
        }
        else {
            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            // Integer Random.Range excludes its upper bound, so with _numEntries of 5 this makes 2
            // to 4 entries.
            int n = UnityEngine.Random.Range(2, _numEntries);
            while (n > 0) {
                LeaderboardEntry entry = new LeaderboardEntry();
                // Scores fall between 3 and 199, since the upper bound is excluded here too.
                entry.value = UnityEngine.Random.Range(3, 200);
                entry.name = "DEBUG NAME WHATUP";
                entries.Add(entry);
                n--;
            }
            ScoreboardResult(board, true, entries);
        }
    }

    public void Activate(ILeaderboards boards, LeaderboardId leaderboard)
    {
        NGUITools.SetActive(gameObject, true);
        // cache is true when a new fetch is needed and false when a saved result can be reused.
        bool cache = true;
        //check for cache, remove if stale
        SavedScoreboard saved;
        if (savedScores.TryGetValue(leaderboard, out saved)) {
            // With _scoreCacheTime 120, a board saved at 300 s is reused until just before 420 s;
            // from 420 s on it is removed and fetched again.
            if (Time.realtimeSinceStartup - saved.time < _scoreCacheTime) {
                cache = false;
            }
            else {
                savedScores.Remove(leaderboard);
            }
        }
        if (cache) {
            NGUITools.SetActive(_listRoot, false);
            NGUITools.SetActive(_loadRoot, true);
            NGUITools.SetActive(_errorMsg, false);
            isLoading = true;
            // A null service selects DebugLoad, which waits 5 seconds of scaled frame time before
            // answering.
            if (boards == null) {
                debugRoutine = Services.CoroutineManager.StartCoroutine(DebugLoad(5.0f, leaderboard));
            }
            else {
                // The lambda captures leaderboard, so the result is saved under the board that was
                // requested.
                loadingJob = boards.GetLeaderboardEntries(leaderboard, (s, l) => ScoreboardResult(leaderboard, s, l), _numEntries);
            }
        }
        else {
            NGUITools.SetActive(_listRoot, true);
            NGUITools.SetActive(_loadRoot, false);
            PopulateList(saved.entries);
        }
    }

    public void Deactivate()
    {
        if (debugRoutine != null) {
            Services.CoroutineManager.StopCoroutine(debugRoutine);
            debugRoutine = null;
        }
        if (loadingJob != null) {
            loadingJob.Cancel();
        }
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// The indicator turns on the fixed timestep, and only while a load is in progress.
    /// </summary>
    void FixedUpdate()
    {
        if (isLoading) {
            _loadSnake.RotateIndicator();
        }
    }
}
