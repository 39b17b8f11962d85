/*
 * Unity component that owns a StatsStore, feeds it events, and decides each frame whether to send
 * and save. Setup must run before any event arrives, because it builds the store and loads the
 * save file from persistentDataPath. Each Update starts a background send when the store reports
 * enough pending data and the uplink is ready, with at most one send thread alive at a time. It
 * then writes the file if anything changed. ForceSave runs the same check immediately.
 */
using Stats;
using System.Threading;
using UnityEngine;

public class StatsOwner : MonoBehaviour {
    private const int MaxThreads = 5;

    [SerializeField]
    private string _statsSaveFile;
    [SerializeField]
    private StatsStore.Mode _statsStoreMode;
    [SerializeField]
    private bool _disable;

    public StatsOwner() {
    }

    private static readonly string GameName = "imagicka";
    private static readonly string GameUniverse = "imagicka";

    private void Awake() {
        filepath = System.IO.Path.Combine(Application.persistentDataPath, this._statsSaveFile);
    }

    public void Setup(IStatsUplink uplink, string userid) {
        // Setup may be called before Unity has run Awake, so the path is built here to make sure
        // it exists before Load.
        if (string.IsNullOrEmpty(filepath)) {
            Awake();
        }

        this.uplink = uplink;
        this.store = new StatsStore(uplink, GameName, userid, GameUniverse, this._statsStoreMode);
        this.store.Load(filepath);
    }

    public void UpdateUserId(string userid) {
        this.store.SetUserId(userid, GameUniverse, this._statsStoreMode);
    }

    public void SendData(IStatsData data) {
        // While _disable is set, events are dropped rather than queued.
        if (!this._disable) {
            this.store.StoreData(data);
        }
    }

    public void ForceSave() {
        Update();
    }

    private void Update() {
        if (this.store.HasData && this.uplink.ReadyToSend) {
            // If the previous send thread is still alive, nothing new starts; the pending entries
            // wait for a later frame.
            if (this.workThread == null || !this.workThread.IsAlive) {
                this.workThread = new Thread(() => this.store.SendAndClear());
                this.workThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                this.workThread.Start();
            }
        }

        // Saving runs on the main thread while a send thread may be working; both paths take the
        // store's lock.
        if (this.store.HasChanged) {
            this.store.Save(this.filepath);
        }
    }

    private IStatsUplink uplink;
    private StatsStore store;

    private string filepath;

    private Thread workThread;
}
