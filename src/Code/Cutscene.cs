using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A scripted scene inside a level. It plays its CutsceneEvents on a time line while the
/// wizards stand still at the WizardRoot, waits while a dialog is shown, and ends when every
/// player has reached its end (sync point). An EncounterArea uses one as intro or outro and
/// hands it to the CameraFollow as the target to move camera and wizards to.
/// </summary>
public class Cutscene : PauseableUpdateBehaviour, ICameraMovementTarget
{
    public static string SyncPointId = "cutscene";

    public delegate void CutsceneFunc();
    public static event CutsceneFunc OnCutsceneStart;
    public static event CutsceneFunc OnCutsceneEnd;

    private static int playingCount;

    public static bool IsPlaying
    {
        get { return playingCount > 0; }
    }

    /// <summary>
    /// One step of the time line: the event is played at _time seconds after the start.
    /// </summary>
    [Serializable]
    public class TimedEvent
    {
        public float _time;
        public CutsceneEvent _event;
    }

    /// <summary>
    /// A wizard taking part in the cutscene, as the events need it.
    /// </summary>
    public class CutsceneWizard
    {
        public CutsceneWizard(IWizard wizard)
        {
            Logic = wizard;
            Graphic = wizard.Graphics;
            Animation = Graphic != null ? Graphic.animation : null;
        }

        public IWizard Logic { get; private set; }
        public BaseGraphics Graphic { get; private set; }
        public Animation Animation { get; private set; }
    }

    [SerializeField]
    private Transform _wizardRoot;

    [SerializeField]
    private Transform _cameraTarget;

    [SerializeField]
    private CutsceneDialog _dialogPrefab;

    [SerializeField]
    private GUIRoot.Anchor _dialogAnchor = GUIRoot.Anchor.Bottom;

    [SerializeField]
    private float _length;

    [SerializeField]
    private TimedEvent[] _events = new TimedEvent[0];

    private EncounterArea encounterArea;
    private List<CutsceneWizard> wizards = new List<CutsceneWizard>();
    private CutsceneDialog dialog;
    private TimedEvent[] timeLine = new TimedEvent[0];
    private float time;
    private int nextEvent;
    private bool playing;
    private bool reachedEnd;
    private bool done;

    public Transform WizardRoot
    {
        get { return _wizardRoot != null ? _wizardRoot : this.transform; }
    }

    public EncounterArea EncounterArea
    {
        get { return encounterArea; }
    }

    public List<CutsceneWizard> Wizards
    {
        get { return wizards; }
    }

    public bool Done
    {
        get { return done; }
    }

    Vector2 ICameraMovementTarget.WizardTarget
    {
        get { return WizardRoot.position; }
    }

    float ICameraMovementTarget.CameraTarget
    {
        get { return (_cameraTarget != null ? _cameraTarget : WizardRoot).position.x; }
    }

    bool ICameraMovementTarget.DirectCameraControl
    {
        get { return true; }
    }

    bool ICameraMovementTarget.IsDone
    {
        get { return done; }
    }

    void ICameraMovementTarget.EncounterMovementDone()
    {
        if (encounterArea != null)
        {
            ((ICameraMovementTarget)encounterArea).EncounterMovementDone();
        }
    }

    protected virtual string SyncId
    {
        get { return Cutscene.SyncPointId; }
    }

    public void Prepare(EncounterArea area)
    {
        encounterArea = area;
        time = 0f;
        nextEvent = 0;
        reachedEnd = false;
        done = false;
    }

    public void Play()
    {
        if (playing)
        {
            return;
        }

        wizards.Clear();
        for (int i = 0; i < 4; i++)
        {
            IWizard wizard = Services.GetWizard(i);
            if (wizard != null)
            {
                wizards.Add(new CutsceneWizard(wizard));
            }
        }

        // Steps at the same time keep the order they were set up in.
        timeLine = _events.Where(e => e != null).OrderBy(e => e._time).ToArray();
        time = 0f;
        nextEvent = 0;
        reachedEnd = false;
        done = false;
        playing = true;
        playingCount++;
        if (Cutscene.OnCutsceneStart != null)
        {
            Cutscene.OnCutsceneStart();
        }
    }

    public void ShowDialog(string dialogChain)
    {
        CloseDialog();
        if (_dialogPrefab == null)
        {
            Debug.LogError("Cutscene " + name + " has no dialog prefab for " + dialogChain);
            return;
        }

        dialog = Services.GuiRoot.AttachPrefab<CutsceneDialog>(_dialogPrefab, _dialogAnchor);
        dialog.StartDialogChain(DialogDone, dialogChain);
    }

    private void DialogDone()
    {
        CloseDialog();
    }

    private void CloseDialog()
    {
        if (dialog != null)
        {
            dialog.End();
            Destroy(dialog.gameObject);
        }
        dialog = null;
    }

    protected override void DoFixedUpdate()
    {
        if (!playing || reachedEnd)
        {
            return;
        }

        // Only the server (or a single player) can page through a dialog, so the others
        // run on and wait for it at the sync point.
        if (dialog != null && Services.NetworkManager.IsServerOrSingle)
        {
            return;
        }

        time += Time.deltaTime;
        while (nextEvent < timeLine.Length && timeLine[nextEvent]._time <= time)
        {
            TimedEvent step = timeLine[nextEvent++];
            if (step._event != null)
            {
                step._event.Play(this);
            }
            if (dialog != null && Services.NetworkManager.IsServerOrSingle)
            {
                return;
            }
        }

        if (nextEvent >= timeLine.Length && time >= _length)
        {
            reachedEnd = true;
            Services.NetworkManager.SyncPointOwner.RequestSyncPoint(SyncId, AllReachedEnd);
        }
    }

    private void AllReachedEnd()
    {
        if (this == null || !playing)
        {
            return;
        }

        Finish();
        done = true;
        OnFinished();
    }

    protected virtual void OnFinished()
    {
    }

    private void Finish()
    {
        CloseDialog();
        playing = false;
        playingCount--;

        if (encounterArea != null && Services.WizardInput != null && Services.WizardInput.InScriptedMovement)
        {
            Services.WizardInput.StopScriptedMovement();
        }

        if (Cutscene.OnCutsceneEnd != null)
        {
            Cutscene.OnCutsceneEnd();
        }
    }

    protected override void OnDestroy()
    {
        if (playing)
        {
            Finish();
        }
        base.OnDestroy();
    }

    public void OnDrawGizmosSelected()
    {
        Vector3 pos = WizardRoot.position;
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(new Vector3(pos.x - 0.5f, pos.y, pos.z), new Vector3(pos.x + 0.5f, pos.y, pos.z));
        Gizmos.DrawLine(new Vector3(pos.x, pos.y - 0.5f, pos.z), new Vector3(pos.x, pos.y + 0.5f, pos.z));
    }
}
