/*
 * Shows a scrollable list of tutorial topics, ticks the finished ones, and fires the chosen
 * topic's level event once the window has finished playing out. Activate binds a LevelCounter
 * whose updates queue part ids. Once the window has played in, FixedUpdate waits a short delay,
 * then ticks those rows, saves progress to the local profile, reports first completions to stats
 * and plays a sound. While the list is up, GUI_ClickedQuit is registered as the back action.
 * Opening the quit confirmation adds GUI_HideQuit on top, and Hide, Deactivate and OnDestroy pop
 * both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialListGui : MonoBehaviour
{
    /// <summary>
    /// One serialized list entry: the label shown, the part id that keys both saved progress and
    /// the list row, and the raw level event fired when the entry is chosen.
    /// </summary>
    [Serializable]
    public class TutorialOption
    {
        [SerializeField]
        private string _name;
        [SerializeField]
        private int _partId;
        [SerializeField]
        private int _eventId;

        public string Name { get { return _name; } }
        public int PartId { get { return _partId; } }
        public int Event { get { return _eventId; } }
    }

    [SerializeField]
    private float _checkTime = 0.5f;
    [SerializeField]
    private TutorialOption[] _listOptions;
    [SerializeField]
    private UITable _listTable;
    [SerializeField]
    private GameObject _listItemPrototype;
    [SerializeField]
    private SoundClip _clearSnd;
    [SerializeField]
    private AnimationActivator _window;
    [SerializeField]
    private GameObject _quitConfirm;
    [SerializeField]
    private UIEventListener _spellbookButtonPrefab;
    [SerializeField]
    private GUIRoot.Anchor _spellbookButtonAnchor = GUIRoot.Anchor.TopRight;
    [SerializeField]
    private SpellbookGui _spellbookPrefab;
    [SerializeField]
    private GameObject _basicButtonRoot;

    /// <summary>
    /// Maps part id to its row, filled by SetupList. Two options with the same PartId make
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, GameObject> allListItems = new Dictionary<int, GameObject>();
    private TutorialObject owner = null;
    private LevelCounter myCounter = null;
    private bool hasSetupList = false;
    private UIDragPanelContents panelDrag = null;
    private float checkTimer = 0f;
    private TutorialOption selectedOption = null;
    private bool canClick = false;
    private UIEventListener spellbookButton = null;
    private SpellbookGui spellbookWindow = null;
    /// <summary>
    /// Part ids reported by the counter and waiting to be ticked. Being a set, a part reported
    /// twice is ticked once.
    /// </summary>
    private HashSet<int> itemsToActivate = new HashSet<int>();

    /// <summary>
    /// The component starts disabled, so FixedUpdate does not run until a check is scheduled. The
    /// spellbook button hangs off the GUI root and stays hidden until Activate.
    /// </summary>
    void Awake()
    {
        panelDrag = _listTable.gameObject.GetComponent<UIDragPanelContents>();
        _window.OnAnimationDone += OnAnimDone;
        NGUITools.SetActive(gameObject, false);
        this.enabled = false;

        spellbookButton = Services.GuiRoot.AttachPrefab<UIEventListener>(_spellbookButtonPrefab, _spellbookButtonAnchor);
        spellbookButton.onClick += SpellbookClicked;
        NGUITools.SetActive(spellbookButton.gameObject, false);
    }

    void OnDestroy()
    {
        Services.PopBackAction(GUI_HideQuit);
        Services.PopBackAction(GUI_ClickedQuit);
        
        if (_window != null)
        {
            _window.OnAnimationDone -= OnAnimDone;
        }

        if (spellbookButton != null)
        {
            spellbookButton.onClick -= SpellbookClicked;
            Destroy(spellbookButton.gameObject);
        }

        if (spellbookWindow != null)
        {
            Destroy(spellbookWindow.gameObject);
        }
    }

    /// <summary>
    /// Creates the spellbook on first click and reuses it afterwards.
    /// </summary>
    private void SpellbookClicked(GameObject obj)
    {
        if (spellbookWindow == null)
        {
            spellbookWindow = SpellbookGui.GetBook(_spellbookPrefab);
        }

        spellbookWindow.Activate(null, false);
    }

    /// <summary>
    /// A value of zero or more queues that part id. A negative value removes its magnitude, so -3
    /// unqueues part 3. If the window is not clickable yet, OnAnimDone starts the timer instead.
    /// </summary>
    private void CounterUpdated(int num)
    {
        if (num >= 0)
        {
            itemsToActivate.Add(num);

            if (canClick && !this.enabled)
            {
                checkTimer = _checkTime;
                this.enabled = true;
            }
        }
        else
        {
            num = -num;
            itemsToActivate.Remove(num);
        }
    }

    /// <summary>
    /// Clearing canClick blocks a second pick until the window plays in again. The option's event
    /// is fired later, in OnAnimDone, after the play-out ends.
    /// </summary>
    private void ActivateItem(TutorialOption item)
    {
        if (canClick)
        {
            selectedOption = item;
            canClick = false;
            Hide();
        }
    }

    /// <summary>
    /// Rebuilds every row from _listOptions. Each checkbox starts from the saved progress for its
    /// PartId.
    /// </summary>
    private void SetupList()
    {
        Utility.GUIResetList(_listTable.transform);
        allListItems.Clear();

        ProfileBoolData data = Services.LocalProfile.GetAdditionalData();

        if (_listOptions != null && _listOptions.Length > 0)
        {
            foreach (TutorialOption item in _listOptions)
            {
                GameObject obj = Utility.GUIGetNextListItemObject(_listTable.transform, _listItemPrototype);

                ConfigText text = obj.GetComponentInChildren<ConfigText>();
                text.String = item.Name;

                UICheckbox val = obj.GetComponentInChildren<UICheckbox>();
                if (val != null)
                {
                    val.isChecked = data.GetTutorialProgress(item.PartId);
                }

                UIEventListener listener = UIEventListener.Add(obj.gameObject);
                // A per-iteration copy, so each click handler holds its own option.
                TutorialOption tItem = item;
                listener.onClick = delegate(GameObject o)
                {
                    ActivateItem(tItem);
                };

                allListItems.Add(item.PartId, obj);
            }
        }

        // The table is laid out before the drag panel position is reset.
        _listTable.Reposition();

        panelDrag.ResetPosition();
    }

    private void GUI_ClickedQuit()
    {
        NGUITools.SetActive(_quitConfirm, true);
        // Puts GUI_HideQuit above GUI_ClickedQuit, so the next back action closes the
        // confirmation.
        Services.PushBackAction(GUI_HideQuit);
    }

    private void GUI_HideQuit()
    {
        Services.PopBackAction(GUI_HideQuit);
        NGUITools.SetActive(_quitConfirm, false);
    }

    private void GUI_QuitTutorial()
    {
        Services.PopBackAction(GUI_HideQuit);
        owner.EndTutorial();
        Services.LoadScene(Services.CurrentScene.NextScene, true);
    }

    private void GUI_ClickedBasic()
    {
        Debug.Log("Back to Basic!");
        owner.BackToBasic();
    }

    /// <summary>
    /// On play-in, clicks are enabled and any ids queued while the window animated get their check
    /// timer started. On play-out, the selected event is fired and cleared. A Hide or Deactivate
    /// with no selection fires nothing.
    /// </summary>
    private void OnAnimDone(bool playedIn)
    {
        if (playedIn)
        {
            canClick = true;
            if (itemsToActivate.Count > 0)
            {
                checkTimer = _checkTime;
                this.enabled = true;
            }
        }
        else
        {
            if (selectedOption != null)
            {
                Services.LevelManager.LevelData.FireRawEvent(selectedOption.Event);
            }

            selectedOption = null;
        }
    }

    public void CancelListUpdate()
    {
        itemsToActivate.Clear();
    }

    /// <summary>
    /// Moves the CounterUpdated subscription off any previous counter onto forCounter. The basic
    /// button follows the owner's AllowBasic.
    /// </summary>
    public void Activate(TutorialObject owner, LevelCounter forCounter)
    {
        Services.PopBackAction(GUI_HideQuit);
        this.owner = owner;
        if (myCounter != null)
        {
            myCounter.OnUpdate -= CounterUpdated;
        }

        if (_basicButtonRoot != null)
        {
            NGUITools.SetActive(_basicButtonRoot, owner.AllowBasic);
        }

        myCounter = forCounter;
        myCounter.OnUpdate += CounterUpdated;

        _window.PlayIn();

        if (!hasSetupList)
        {
            SetupList();
        }
        NGUITools.SetActive(spellbookButton.gameObject, true);
        NGUITools.SetActive(_quitConfirm, false);
        Services.PushBackAction(GUI_ClickedQuit);
    }

    public void Show()
    {
        _window.PlayIn();
        NGUITools.SetActive(_quitConfirm, false);
        Services.PopBackAction(GUI_ClickedQuit);
        Services.PushBackAction(GUI_ClickedQuit);
    }

    /// <summary>
    /// Unlike Deactivate, this keeps the counter subscription and the spellbook button.
    /// </summary>
    public void Hide()
    {
        Services.PopBackAction(GUI_ClickedQuit);
        Services.PopBackAction(GUI_HideQuit);
        _window.PlayOut();
    }

    public void Deactivate()
    {
        Services.PopBackAction(GUI_HideQuit);
        Services.PopBackAction(GUI_ClickedQuit);
        if (myCounter != null)
        {
            myCounter.OnUpdate -= CounterUpdated;
            myCounter = null;
        }
        NGUITools.SetActive(spellbookButton.gameObject, false);
        _window.PlayOut();
    }

    /// <summary>
    /// Runs only while enabled. The timer counts down from _checkTime, for example 0.5 seconds. All
    /// queued ids are then handled in one pass, and the component disables itself again.
    /// </summary>
    void FixedUpdate()
    {
        checkTimer -= Time.deltaTime;

        if (checkTimer <= 0f)
        {
            ProfileBoolData data = Services.LocalProfile.GetAdditionalData();
            bool newlyChecked = false;

            foreach (int key in itemsToActivate)
            {
                GameObject obj;
                if (allListItems.TryGetValue(key, out obj))
                {
                    UICheckbox val = obj.GetComponentInChildren<UICheckbox>();
                    // Becomes true if any row was unticked before, so the clear sound plays only
                    // when something is newly ticked.
                    newlyChecked |= !val.isChecked;
                    val.isChecked = true;

                    // Stats are sent only when the profile had no progress for this part, and that
                    // is read before progress is saved below.
                    if(!data.GetTutorialProgress(key))
                    {
                        Stats.KeyValueData d = new Stats.KeyValueData("advanced_tutorial", false);
                        d.AddValue("topic", key.ToString(Services.DataCulture));
                        Services.StatsOwner.SendData(d);
                    }
                    data.SetTutorialProgress(key, true);
                }
                else
                {
                    // Ids with no row are logged here, then dropped by the Clear below.
                    Debug.LogWarning("Invalid tutorial part id: " + key);
                }
            }

            if (newlyChecked && _clearSnd != null)
            {
                Services.SoundManager.CreateSound(_clearSnd, true);
            }

            itemsToActivate.Clear();
            this.enabled = false;
        }
    }
}
