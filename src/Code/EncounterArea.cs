using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class EncounterArea : PauseableUpdateBehaviour, ICameraMovementTarget
{
    /// <summary>
    /// Runs on the peer that spawned the enemy. Other peers receive RPC_DoApplyEquips, which finds
    /// the entity by view ID and the spawner by the same sequential id from SetupWaves, so every
    /// peer needs the same wave and spawner layout.
    /// </summary>
    public void SendApplyEquips(NetworkView view, int spawnerId)
    {
        applyEquipsRpc.Call(RPCMode.Others, view.viewID, spawnerId);
    }

    public void SendSetEnemyId(NetworkView view, int spawnerId)
    {
        setEnemyIdRpc.Call(RPCMode.Others, view.viewID, spawnerId);
    }

    /// <summary>
    /// The start name is requested when the camera reaches this area. The end name is requested
    /// once the end cutscene finishes, with EndEncounter as its callback.
    /// </summary>
    public static string SyncPointId = "encounterStart";
    public static string EndSyncPointId = "encounterEnd";

    public delegate void EncounterEventFunc();
    /// <summary>
    /// These static events reach every live area. Each area subscribes in Awake and unsubscribes in
    /// OnDestroy, which is how starting one encounter disables all the others.
    /// </summary>
    public static event EncounterEventFunc OnEncounterEnd;
    public static event EncounterEventFunc OnEncounterStart;
    public static event EncounterEventFunc OnMoveWizards;

    [SerializeField]
    private Vector3 _startPos = Vector3.right;

    /// <summary>
    /// Both offsets are added to the area's x position to form the level bounds pushed in
    /// PrepareEncounter. For example, x = 50 with offsets -10 and 10 gives bounds of 40 to 60.
    /// </summary>
    [SerializeField]
    private float _blockOffsetMin;
    [SerializeField]
    private float _blockOffsetMax;

    [SerializeField]
    private Cutscene _startCutscene;
    /// <summary>
    /// This cutscene takes the place of _startCutscene only when this area is the one the game
    /// starts at (see Awake). Every other area destroys it.
    /// </summary>
    [SerializeField]
    private Cutscene _replaceStartCutscene;
    [SerializeField]
    private Cutscene _endCutscene;

    [SerializeField]
    private AnimationActivator _clearText;

    [SerializeField]
    private bool _disableCameraFollow;

    /// <summary>
    /// Seconds between the last enemy leaving the count and the end cutscene being prepared. It is
    /// used only when _endCutscene is set.
    /// </summary>
    [SerializeField]
    private float _endWaitTime = 1.0f;

    /// <summary>
    /// CanSummonEntity compares this cap against the number of living registered entities.
    /// </summary>
    [SerializeField]
    private int _entityCap = 10;

    [SerializeField]
    private EnemyWave[] _waves = new EnemyWave[0];

    [SerializeField]
    private IMagicInfo[] _startMagics;
    [SerializeField]
    private IMagicInfo[] _endMagics;

    /// <summary>
    /// When set, the waves start over from the first once all of them have spawned and no enemy is
    /// alive. The encounter then never reaches its outro.
    /// </summary>
    [SerializeField]
    private bool _repeatWaves;

    [SerializeField]
    private bool _eventOnRepeat;

    [SerializeField]
    private int _repeatEventId;

    /// <summary>
    /// The server advances these states from DoFixedUpdate. Clients are moved through them by RPCs
    /// and by watching their own cutscenes finish.
    /// </summary>
    private enum State
    {
        IntroWaitForPlayers,
        IntroCutscene,
        SpawnEnemies,
        OutroWaitForPlayers,
        OutroCutscene
    }

    private State state;

    /// <summary>
    /// Filled by spawners through RegEntity. Destroyed entries are removed lazily by NumEntities.
    /// </summary>
    private List<BaseEntity> allEntities = new List<BaseEntity>();
    /// <summary>
    /// Set in Awake to this area's index in allEncounters. GetAreaForId and the start-at-encounter
    /// check rely on it.
    /// </summary>
    private int encounterId;
    private int currentWave;
    private float endWaitTimer;

    /// <summary>
    /// Non-null only from EncounterMovementDone until WaitForPlayers sees it unlock and clears it.
    /// </summary>
    private NetworkSync.SyncPoint playerSyncPoint;
    private bool cameraMovementDone;

    private bool disabled;

    /// <summary>
    /// Set when the prepare RPC arrives before CameraFollow exists. DoFixedUpdate then prepares the
    /// encounter later, using savedActivatedBy.
    /// </summary>
    private bool prepareOnSceneLoad;
    private int savedActivatedBy;

    /// <summary>
    /// These wrappers stay null when networking is off. On clients only prepareEncounterRpc is
    /// created, so every other call on the server side is guarded.
    /// </summary>
    private RpcWrapper<int> prepareEncounterRpc;
    private RpcWrapper<bool> startCutsceneRpc;
    private RpcWrapper prepareEndCutsceneRpc;
    private RpcWrapper endEncounterRpc;
    private RpcWrapper<NetworkViewID, int> applyEquipsRpc;
    private RpcWrapper<NetworkViewID, int> setEnemyIdRpc;

    /// <summary>
    /// Converting StartPos to Vector2 drops its z component.
    /// </summary>
    Vector2 ICameraMovementTarget.WizardTarget
    {
        get { return StartPos; }
    }
    float ICameraMovementTarget.CameraTarget
    {
        get { return this.StartPos.x; }
    }
    bool ICameraMovementTarget.DirectCameraControl
    {
        get { return false; }
    }
    bool ICameraMovementTarget.IsDone
    {
        get { return cameraMovementDone; }
    }
    /// <summary>
    /// Called when the camera reaches this target. It requests the start sync point with no
    /// callback, and the server's WaitForPlayers polls that point until it unlocks.
    /// </summary>
    void ICameraMovementTarget.EncounterMovementDone()
    {
        cameraMovementDone = true;
        playerSyncPoint = Services.NetworkManager.SyncPointOwner.RequestSyncPoint(
            EncounterArea.SyncPointId, null);
        // Wizards are put into scripted movement only when a cutscene follows this wait, whether
        // at the intro or the outro.
        if ((state == State.IntroWaitForPlayers && _startCutscene != null) ||
            (state == State.OutroWaitForPlayers && _endCutscene != null))
        {
            Services.WizardInput.StartScriptedMovement(true, true);
        }
    }


    public int NumEntities
    {
        get
        {
            int alive = 0;
            // The loop runs backwards so that RemoveAt does not shift entries that are still
            // unvisited. Destroyed Unity objects compare equal to null, so despawned enemies are
            // dropped, while dead but existing ones stay in the list uncounted.
            for (int i = allEntities.Count - 1; i >= 0; i--)
            {
                if (allEntities[i] == null)
                {
                    allEntities.RemoveAt(i);
                }
                else if (!allEntities[i].Entity.IsDead)
                {
                    alive++;
                }
            }

            return alive;
        }
    }

    public bool CanSummonEntity
    {
        get
        {
            return this.NumEntities < _entityCap;
        }
    }

    public Vector3 StartPos
    {
        get
        {
            // A start cutscene's wizard root takes priority over the serialized offset.
            if (_startCutscene != null)
            {
                return _startCutscene.WizardRoot.position;
            }
            else
            {
                return this.transform.position + _startPos;
            }
        }
    }

    public bool Started { get; private set; }

    /// <summary>
    /// Ids come from each area's position in this list at Awake time. Clearing it restarts the
    /// numbering at 0.
    /// </summary>
    private static List<EncounterArea> allEncounters = new List<EncounterArea>();
    private static EncounterArea currentEncounter = null;

    public static EncounterArea GetAreaForId(int id)
    {
        // This is a linear scan that returns null when no area has the id, for example after
        // RemoveEncounterReferences.
        foreach (EncounterArea area in EncounterArea.allEncounters)
        {
            if (area.encounterId == id)
            {
                return area;
            }
        }

        return null;
    }

    public static EncounterArea GetCurrentEncounter()
    {
        return currentEncounter;
    }

    /// <summary>
    /// Every area lying further left than the area with the given id is flagged disabled before
    /// Destroy is called. Destroy takes effect only at the end of the frame, so the flag makes
    /// OnTriggerStay ignore those areas until then.
    /// </summary>
    public static void DisableEncounterBeforeId(int id)
    {
        EncounterArea curArea = EncounterArea.GetAreaForId(id);
        if (curArea != null)
        {
            Vector3 areaPos = curArea.transform.position ;
            foreach (EncounterArea area in EncounterArea.allEncounters)
            {
                if (area != curArea && area.transform.position.x < areaPos.x)
                {
                    area.disabled = true;
                    GameObject.Destroy(area.gameObject);
                }
            }
        }
    }

    public static void RemoveEncounterReferences()
    {
        EncounterArea.allEncounters.Clear();
    }

    public void RegEntity(BaseEntity ent)
    {
        this.allEntities.Add(ent);
    }

    private void SetupWaves()
    {
        // Spawner ids run on across waves. For example, waves with 3 and 2 spawners get ids 0-2
        // and 3-4, because each Reset returns the next free id.
        Vector3 pos = this.transform.position;
        int spawnerId = 0;
        foreach (EnemyWave wave in _waves)
        {
            spawnerId = wave.Reset(this, pos, spawnerId);
        }
    }

    /// <summary>
    /// Returns the first spawner in any wave whose id matches, or null when none does.
    /// </summary>
    private EnemyWave.EnemySpawner GetSpawner(int spawnerId)
    {
        foreach (EnemyWave wave in _waves)
        {
            EnemyWave.EnemySpawner spawner = wave.GetSpawner(spawnerId);
            if (spawner != null)
            {
                return spawner;
            }
        }
        return null;
    }

    [RPC]
    private void RPC_DoApplyEquips(NetworkViewID viewId, int spawnerId)
    {
        // NetworkView.Find returns null when this peer has no view with that ID.
        NetworkView view = NetworkView.Find(viewId);
        if (view != null)
        {
            EnemyWave.EnemySpawner spawner = GetSpawner(spawnerId);
            spawner.ApplyEquips(view.gameObject, true);
        }
        else
        {
            Debug.LogWarning("Tried to apply equips to an entity that does not exist");
        }
    }

    [RPC]
    private void RPC_DoSetEnemyId(NetworkViewID viewId, int spawnerId)
    {
        NetworkView view = NetworkView.Find(viewId);
        if (view != null)
        {
            EnemyWave.EnemySpawner spawner = GetSpawner(spawnerId);
            spawner.SetEnemyId(view.gameObject, true);
        }
        else
        {
            Debug.LogWarning("Tried to set id of an entity that does not exist");
        }

    }

    /// <summary>
    /// A single invocation, built with the physical element, no caster and the fixed point (-100,
    /// -100, 0), is shared by every listed magic. Null entries are skipped.
    /// </summary>
    private void CastMagics(IMagicInfo[] magics)
    {
        if (magics != null)
        {
            List<Element> elements = new List<Element>();
            elements.Add(Services.LogicData.Elements.GetElementForType(Elements.Physical));
            Vector3 castPos = new Vector3(-100, -100, 0);
            IMagic.QuickInvokationData data = IMagic.MakeQuickInvokation(null, castPos, elements);
            foreach (IMagicInfo magicInfo in magics)
            {
                if (magicInfo != null)
                {
                    IMagic magic = Services.LogicData.Magics.GetMagicForInfo(magicInfo);
                    magic.QuickInvoke(data);
                }
            }
        }
    }

    private void PrepareEncounter(int activatedBy)
    {
        // currentEncounter is assigned before the event fires, so OtherEncounterStarted disables
        // every other area but leaves this one active.
        EncounterArea.currentEncounter = this;
        if (EncounterArea.OnEncounterStart != null)
        {
            EncounterArea.OnEncounterStart();
        }
        if (EncounterArea.OnMoveWizards != null)
        {
            EncounterArea.OnMoveWizards();
        }
        // Started stops OnTriggerStay and the prepare RPC from running this setup a second time.
        this.Started = true;
        this.state = State.IntroWaitForPlayers;
        // The end timer is reset here so each activation waits the full _endWaitTime.
        this.endWaitTimer = _endWaitTime;
        this.enabled = true;

        // Only the server or a single-player game forwards the activation to other peers. Clients
        // reach this method through the RPC and do not send it again.
        if (Services.NetworkManager.IsServerOrSingle)
        {
            if (prepareEncounterRpc)
            {
                this.prepareEncounterRpc.Call(RPCMode.Others, activatedBy);
            }
            CastMagics(_startMagics);
        }

        Vector3 pos = this.transform.position;
        Services.LevelManager.PushBounds(pos.x + _blockOffsetMin, pos.x + _blockOffsetMax);
        // With a start cutscene, the camera moves to the cutscene. Otherwise it moves to this
        // area, whose EncounterMovementDone later requests the start sync point.
        if (_startCutscene != null)
        {
            _startCutscene.Prepare(this);
            Services.CameraFollow.MoveToEncounter(_startCutscene, true);
        }
        else
        {
            this.cameraMovementDone = false;
            Services.CameraFollow.MoveToEncounter(this, false);
        }
        Services.SetStartAtEncounter(this.encounterId);
        Services.RagdollColliders.UpdateColliders();
        // The trigger collider is removed so that OnTriggerStay cannot start the encounter again.
        if (this.collider != null)
        {
            GameObject.Destroy(this.collider);
        }
    }

    /// <summary>
    /// This runs on every peer, reached through the buffered end RPC, the end sync point callback,
    /// or a direct call in single-player.
    /// </summary>
    private void EndEncounter()
    {
        if (_clearText != null)
        {
            AnimationActivator a = Services.GuiRoot.AttachPrefab<AnimationActivator>(_clearText, GUIRoot.Anchor.Center);
            a.PlayIn();
        }

        if (Services.NetworkManager.IsServerOrSingle)
        {
            CastMagics(_endMagics);
        }
        // The bounds pushed in PrepareEncounter are popped only when camera follow was not
        // disabled for the end cutscene.
        if (!_disableCameraFollow)
        {
            Services.LevelManager.PopBounds();
        }
        // Destroy is deferred until the end of the frame, so the lines below still run. OnDestroy
        // then removes both cutscenes.
        GameObject.Destroy(this.gameObject);

        Services.RagdollColliders.UpdateColliders();
        // currentEncounter still refers to this area while the event runs. OtherEncounterEnded
        // therefore re-enables every other area but not this one, and only afterwards is
        // currentEncounter cleared.
        if (EncounterArea.OnEncounterEnd != null)
        {
            EncounterArea.OnEncounterEnd();
        }
        EncounterArea.currentEncounter = null;
    }

    /// <summary>
    /// Called on every physics step while something overlaps the trigger. It starts the encounter
    /// for the first player entity to touch it once setup has finished everywhere.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (disabled)
        {
            return;
        }

        if (!Services.HaveAllFinishedSetup)
        {
            return;
        }

        BaseEntity ent = other.gameObject.GetComponent<BaseEntity>();
        if (ent != null && ent.Entity.Type == EntityType.Player && !this.Started)
        {
            // A client asks the server to start the encounter, passing its own wizard index. The
            // server's RPC handler then prepares it and rebroadcasts the start to the others.
            if (Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsClient)
            {
                this.prepareEncounterRpc.Call(RPCMode.Server, Services.LocalWizardIndex);
            }
            else
            {
                this.PrepareEncounter(Services.LocalWizardIndex);
            }
            Destroy(this.collider);
        }
    }

    /// <summary>
    /// The disabled flag only blocks OnTriggerStay, so areas never start while another encounter
    /// runs.
    /// </summary>
    private void OtherEncounterStarted()
    {
        if (EncounterArea.currentEncounter != this)
        {
            disabled = true;
        }
    }

    private void OtherEncounterEnded()
    {
        if (EncounterArea.currentEncounter != this)
        {
            disabled = false;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        EncounterArea.OnEncounterStart += OtherEncounterStarted;
        EncounterArea.OnEncounterEnd += OtherEncounterEnded;

        // The id is the list count taken before adding this area, so the first area to wake gets
        // 0.
        this.encounterId = EncounterArea.allEncounters.Count;
        EncounterArea.allEncounters.Add(this);

        if (Services.NetworkManager.NetworkInUse)
        {
            this.networkView.group = 3;
            if (Services.NetworkManager.IsServer)
            {
                startCutsceneRpc = new RpcWrapper<bool>(this.networkView, RPC_EncounterArea_StartCutscene);
                prepareEndCutsceneRpc = new RpcWrapper(this.networkView, RPC_EncounterArea_PrepareEndCutscene);
                applyEquipsRpc = new RpcWrapper<NetworkViewID, int>(this.networkView, RPC_DoApplyEquips);
                setEnemyIdRpc = new RpcWrapper<NetworkViewID, int>(this.networkView, RPC_DoSetEnemyId);
                endEncounterRpc= new RpcWrapper(this.networkView, RPC_EncounterArea_EndEncounter);
            }

            // This wrapper is created on every peer because clients use it to call the server, and
            // the server uses it to call the clients.
            prepareEncounterRpc = new RpcWrapper<int>(this.networkView, RPC_EncounterArea_PrepareEncounter);
        }

        // Only the area the game starts at swaps in its replacement intro. Every other area
        // discards its replacement cutscene.
        if (encounterId == Services.StartAtEncounter)
        {
            if (_replaceStartCutscene != null)
            {
                if (_startCutscene != null)
                {
                    Destroy(_startCutscene.gameObject);
                }
                _startCutscene = _replaceStartCutscene;
            }
        }
        else
        {
            if (_replaceStartCutscene != null)
            {
                GameObject.Destroy(_replaceStartCutscene.gameObject);
            }
        }
    }

    private void Start()
    {
        // Casting through WorldPosition and back snaps the area's position.
        this.transform.position = (WorldPosition)this.transform.position;
        this.currentWave = 0;
        // Spawner ids are assigned here, before any equip or id RPC can arrive.
        this.SetupWaves();

        // The area stays disabled until PrepareEncounter enables it. It is left enabled only if
        // the prepare RPC has already arrived and is waiting for CameraFollow.
        if (!this.prepareOnSceneLoad)
        {
            this.enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        EncounterArea.OnEncounterEnd -= OtherEncounterEnded;
        EncounterArea.OnEncounterStart -= OtherEncounterStarted;
        if (_startCutscene != null)
        {
            Destroy(_startCutscene.gameObject);
        }
        if (_endCutscene != null)
        {
            Destroy(_endCutscene.gameObject);
        }
        base.OnDestroy();
    }

    protected override void DoFixedUpdate()
    {
        // Preparation waits until CameraFollow exists, because PrepareEncounter moves the camera.
        if (prepareOnSceneLoad)
        {
            if (Services.CameraFollow != null)
            {
                this.prepareOnSceneLoad = false;
                this.PrepareEncounter(savedActivatedBy);
            }
            return;
        }

        // The server or single player drives the state machine. Clients only react to their own
        // cutscenes finishing.
        if (Services.NetworkManager.IsServerOrSingle)
        {
            switch (state)
            {
                case State.IntroWaitForPlayers:
                case State.OutroWaitForPlayers:
                    this.WaitForPlayers();
                    break;
                case State.IntroCutscene:
                    // IntroCutscene is entered only when a start cutscene exists, so it is not
                    // checked for null here.
                    if (_startCutscene.Done)
                    {
                        Destroy(_startCutscene.gameObject);
                        state = State.SpawnEnemies;
                    }
                    break;
                case State.SpawnEnemies:
                    this.SpawnEnemies();
                    break;
                case State.OutroCutscene:
                    // After Destroy, _endCutscene compares equal to null, so the end sync point is
                    // requested only once.
                    if (_endCutscene != null && _endCutscene.Done)
                    {
                        Destroy(_endCutscene.gameObject);
                        Services.NetworkManager.SyncPointOwner.RequestSyncPoint(
                            EncounterArea.EndSyncPointId, this.EndEncounter);
                    }
                    break;
            }
        }
        else
        {
            // Each client destroys a finished cutscene itself. For the end cutscene it also
            // requests the end sync point, with EndEncounter as the callback.
            if (_startCutscene != null && _startCutscene.Done)
            {
                Destroy(_startCutscene.gameObject);
                state = State.SpawnEnemies;
            }
            if (_endCutscene != null && _endCutscene.Done)
            {
                Destroy(_endCutscene.gameObject);
                Services.NetworkManager.SyncPointOwner.RequestSyncPoint(
                   EncounterArea.EndSyncPointId, this.EndEncounter);
            }
        }
    }

    private void WaitForPlayers()
    {
        // Continuing requires the sync point to be both requested, which happens after the camera
        // arrives, and unlocked.
        Boolean canContinue = this.playerSyncPoint != null && !playerSyncPoint.IsLocked;

        if (canContinue)
        {
            // The point is cleared so it is used once. The outro requests a new one when the
            // camera reaches the end cutscene.
            playerSyncPoint = null;
            if (state == State.IntroWaitForPlayers)
            {
                if (_startCutscene)
                {
                    _startCutscene.Play();
                    if (startCutsceneRpc)
                    {
                        startCutsceneRpc.Call(RPCMode.Others, true);
                    }
                    state = State.IntroCutscene;
                }
                else
                {
                    state = State.SpawnEnemies;
                }
            }
            else
            {
                // OutroWaitForPlayers is set only when _endCutscene exists, so this call always
                // has a cutscene to play.
                _endCutscene.Play();
                if (startCutsceneRpc)
                {
                    startCutsceneRpc.Call(RPCMode.Others, false);
                }
                state = State.OutroCutscene;
            }
        }
    }

    private void SpawnEnemies()
    {
        // Once every wave has finished spawning, the encounter ends or repeats only after no
        // registered entity is alive.
        if (currentWave >= _waves.Length)
        {
            if (NumEntities <= 0)
            {
                if (_repeatWaves)
                {
                    // SetupWaves reassigns the same spawner ids, so the equip and id RPCs keep
                    // matching on every peer.
                    this.SetupWaves();
                    currentWave = 0;
                    if (this._eventOnRepeat)
                    {
                        Services.LevelManager.LevelData.FireRawEvent(_repeatEventId);
                    }
                    return;
                }
                
                Boolean isDone = true;
                if (_endCutscene != null)
                {
                    // With the default of 1.0 and a fixed step of 0.02 s, the wait lasts 50 ticks.
                    // Time.deltaTime returns the fixed step inside FixedUpdate.
                    this.endWaitTimer -= Time.deltaTime;
                    isDone = this.endWaitTimer <= 0.0f;
                }

                if (isDone)
                {
                    if (_endCutscene != null)
                    {
                        if (EncounterArea.OnMoveWizards != null)
                        {
                            EncounterArea.OnMoveWizards();
                        }
                        if (prepareEndCutsceneRpc)
                        {
                            this.prepareEndCutsceneRpc.Call(RPCMode.Others);
                        }

                        _endCutscene.Prepare(this);
                        Services.CameraFollow.MoveToEncounter(_endCutscene, true);
                        state = State.OutroWaitForPlayers;
                        if (this._disableCameraFollow)
                        {
                            Services.LevelManager.DisableBounds(true);
                            Services.CameraFollow.DisableWizardFollowing = true;
                        }
                    }
                    else
                    {
                        // OutroCutscene does nothing in the switch when there is no end cutscene,
                        // so the encounter ends only once.
                        state = State.OutroCutscene;
                        if (endEncounterRpc != null)
                        {
                            // AllBuffered also runs the handler on the server itself and on peers
                            // that join later.
                            endEncounterRpc.Call(RPCMode.AllBuffered);
                        }
                        else
                        {
                            this.EndEncounter();
                        }

                    }
                }
            }
        }
        else
        {

            // At most one wave advances per tick, and only after its update reports that all of
            // its spawners have spawned.
            if (_waves[currentWave].Update(Time.deltaTime))
            {
                ++currentWave;
            }
        }
    }

    [RPC]
    private void RPC_EncounterArea_PrepareEncounter(int activatedBy)
    {
        // Started guards against a repeated request, and against a client's request reaching a
        // server that has already started.
        if (!Started)
        {
            // CameraFollow is null while the scene is still loading, so preparation is deferred to
            // DoFixedUpdate.
            if (Services.CameraFollow == null)
            {
                this.savedActivatedBy = activatedBy;
                this.prepareOnSceneLoad = true;
            }
            else
            {
                this.PrepareEncounter(activatedBy);
            }
        }
    }

    [RPC]
    private void RPC_EncounterArea_StartCutscene(Boolean intro)
    {
        if (intro)
        {
            _startCutscene.Play();
            state = State.IntroCutscene;
        }
        else
        {
            _endCutscene.Play();
            state = State.OutroCutscene;
        }
    }

    /// <summary>
    /// Mirrors the server's end-cutscene preparation in SpawnEnemies on the clients.
    /// </summary>
    [RPC]
    private void RPC_EncounterArea_PrepareEndCutscene()
    {
        if (EncounterArea.OnMoveWizards != null)
        {
            EncounterArea.OnMoveWizards();
        }
        _endCutscene.Prepare(this);
        Services.CameraFollow.MoveToEncounter(_endCutscene, true);
        this.state = State.OutroWaitForPlayers;
        if (this._disableCameraFollow)
        {
            Services.LevelManager.DisableBounds(true);
            Services.CameraFollow.DisableWizardFollowing = true;
        }
    }

    [RPC]
    private void RPC_EncounterArea_EndEncounter()
    {
        this.EndEncounter();
    }

    private void OnDrawGizmosSelected()
    {
        if (_startCutscene != null)
        {
            _startCutscene.OnDrawGizmosSelected();
        }
        if (_endCutscene != null)
        {
            _endCutscene.OnDrawGizmosSelected();
        }

        Vector3 pos = this.transform.position;
        float min = pos.x + _blockOffsetMin;
        float max = pos.x + _blockOffsetMax;
        // The gizmo draws a translucent yellow box over the bounds. For example, min 40 and max 60
        // give a centre of 50 and a width of 20, drawn 6 units tall at y = 3.5.
        float center = min + ((max - min) / 2.0f);
        Gizmos.color = new Color(1.0f, 1.0f, 0.0f, 0.5f);
        Gizmos.DrawCube(new Vector3(center, 3.5f, 0.0f), new Vector3(max - min, 6.0f, 0.0f));

        // The black cross marks the serialized offset, even when a start cutscene overrides
        // StartPos.
        pos = this.transform.position + _startPos;
        Gizmos.color = Color.black;
        Gizmos.DrawLine(new Vector3(pos.x - 0.5f, pos.y, pos.z), new Vector3(pos.x + 0.5f, pos.y, pos.z));
        Gizmos.DrawLine(new Vector3(pos.x, pos.y - 0.5f, pos.z), new Vector3(pos.x, pos.y + 0.5f, pos.z));
    }
}
[System.Serializable]
public class EnemyWave
{
    [System.Serializable]
    public class EnemySpawner
    {
        [SerializeField]
        private float _time;
        [SerializeField]
        private BaseEntity _enemy;
        [SerializeField]
        private String _enemyId;
        [SerializeField]
        private EquipableItem[] _equipsForEnemy;
        
        [SerializeField]
        Vector2 _offset = Vector2.zero;

        /// <summary>
        /// hasSpawned makes each spawner create at most one enemy between calls to Reset.
        /// </summary>
        private Boolean hasSpawned = false;
        private float timer;
        Vector3 basePoint = Vector3.zero;
        private BaseEntity trackObject;
        private EncounterArea area;

        private int id;

        /// <summary>
        /// network is true only when the call comes from the RPC handler. Only the original call
        /// broadcasts, so receivers do not echo the message back.
        /// </summary>
        public void ApplyEquips(GameObject entity, bool network = false)
        {
            if (entity != null && _equipsForEnemy != null && _equipsForEnemy.Length > 0)
            {
                EquipableBase equips = entity.GetComponent<EquipableBase>();
                if (equips)
                {
                    if (Services.NetworkManager.NetworkInUse && !network)
                    {
                        this.area.SendApplyEquips(entity.networkView, this.id);
                    }

                    foreach (EquipableItem item in _equipsForEnemy)
                    {
                        equips.AddItem(item);
                    }
                }
                else
                {
                    Debug.LogWarning("Add an Equipable component to " + entity.name + " to enable equips.");
                }
            }
        }

        public void SetEnemyId(GameObject entity, bool network = false)
        {
            if (entity != null && !string.IsNullOrEmpty(this._enemyId))
            {
                if (Services.NetworkManager.NetworkInUse && !network)
                {
                    this.area.SendSetEnemyId(entity.networkView, this.id);
                }
                entity.name = this._enemyId;
            }
        }

        /// <summary>
        /// The timer restarts at _time, the tracked entity is cleared, and the id used to match
        /// spawners across peers is stored.
        /// </summary>
        public void Reset(EncounterArea area, Vector3 basePoint, int id)
        {
            this.id = id;
            this.basePoint = basePoint;
            this.timer = _time;
            this.hasSpawned = false;
            this.trackObject = null;
            this.area = area;
        }

        /// <summary>
        /// The spawn timer counts down only while the spawner's wave calls Update, which begins
        /// after the wave has started.
        /// </summary>
        public void Update(float dt)
        {
            if (!this.hasSpawned)
            {
                this.timer -= dt;
                if (this.timer <= 0)
                {
                    // The enemy spawns at the area position plus _offset. For example, an area at
                    // (50, 0) with an offset of (3, 1) spawns at (53, 1).
                    WorldPosition pos = (WorldPosition)this.basePoint;
                    pos.X += this._offset.x;
                    pos.Y += this._offset.y;

                    if (Services.NetworkManager.NetworkInUse)
                    {
                        trackObject = (BaseEntity)Network.Instantiate(this._enemy, pos, Quaternion.identity, 4);
                    }
                    else
                    {
                        trackObject = (BaseEntity)GameObject.Instantiate(_enemy, pos, Quaternion.identity);
                    }
                    
                    // Equips and the id are applied, and broadcast, before the enemy is registered
                    // with the area's count.
                    this.ApplyEquips(trackObject.gameObject);
                    this.SetEnemyId(trackObject.gameObject);
                    this.area.RegEntity(this.trackObject);
                    this.hasSpawned = true;
                }
            }
        }

        public Boolean IsDone
        {
            get
            {
                return this.hasSpawned;
            }
        }

        public int SpawnerId
        {
            get
            {
                return this.id;
            }
        }
    }

    [SerializeField]
    private float _delayTime;

    [SerializeField]
    private EnemySpawner[] _enemies;

    [SerializeField]
    private int _waitEnemyCount;
    [SerializeField]
    private bool _sendEvent;
    [SerializeField]
    private int _eventId;

    private float timer;
    private EncounterArea area;
    private Boolean started;

    public EnemySpawner GetSpawner(int id)
    {
        foreach (EnemySpawner spawner in _enemies)
        {
            if (spawner.SpawnerId == id)
            {
                return spawner;
            }
        }
        return null;
    }

    /// <summary>
    /// Hands out consecutive ids from startId and returns the next free one. For example, with
    /// startId 3 and two spawners, it assigns 3 and 4 and returns 5.
    /// </summary>
    public int Reset(EncounterArea area, Vector3 basePoint, int startId)
    {
        this.timer = this._delayTime;
        foreach (EnemySpawner e in this._enemies)
        {
            e.Reset(area, basePoint, startId++);
        }
        this.area = area;
        this.started = false;
        return startId;
    }

    /// <summary>
    /// Returns true once the delay has elapsed, the wave has started and every spawner has spawned.
    /// </summary>
    public Boolean Update(float dt)
    {
        this.timer -= dt;
        if (this.timer <= 0)
        {
            if (!this.started)
            {
                // The wave waits for the area to thin out. With _waitEnemyCount = 2 and 3 enemies
                // alive, it returns false and checks again next tick while the timer keeps going
                // negative.
                if (area.NumEntities > this._waitEnemyCount)
                {
                    return false;
                }
                this.started = true;

                if (_sendEvent)
                {
                    Services.LevelManager.LevelData.FireRawEvent(_eventId);
                }
            }

            // Every spawner is updated on each tick, even after the wave has been found
            // unfinished, so all of them keep counting down together.
            Boolean done = true;
            foreach (EnemySpawner enemy in this._enemies)
            {
                enemy.Update(dt);
                if (!enemy.IsDone)
                {
                    done = false;
                }
            }
            return done;
        }

        // Still inside the delay, so nothing has spawned yet.
        return false;
    }
}
