/*
 * In-game pause menu, which is also the entry point for showing the spellbook from anywhere.
 * Activate registers Deactivate as the back action, plays the window in and arranges the quit
 * buttons. Offline in a level scene, it also pauses PauseableBehaviour and raises OnPause.
 * Deactivate raises OnPause(false) and plays out; when the out animation ends, AnimationDone
 * unpauses and, if quit was chosen, runs OnClickedQuit or Services.Back. The static ShowSpellbook
 * reaches this instance through a static event hooked in Awake. The spellbook and options screens
 * are created on first use and destroyed along with this object.
 */
using UnityEngine;

public class PauseGui : MonoBehaviour
{
    /// <summary>
    /// Static so that ShowSpellbook needs no instance; each live PauseGui subscribes in Awake and
    /// removes itself in OnDestroy.
    /// </summary>
    static event ShowSpellbookFunc OnShowSpellbook;

    public delegate void ShowSpellbookFunc(ItemId forItem);

    public delegate void OnPausedFunc(bool paused, PauseGui gui);
    public delegate void OnBackFunc();

    public static event OnPausedFunc OnPause;
    public event OnBackFunc OnClickedQuit;

    [SerializeField]
    AnimationActivator _window;
    [SerializeField]
    SpellbookGui _spellbookPrefab;
    [SerializeField]
    OptionsScreen _optionsPrefab;
    [SerializeField]
    GameObject _standardQuit;
    [SerializeField]
    GameObject _alternateQuit;
    [SerializeField]
    Transform _containerRoot;
    [SerializeField]
    DebugMenu _debugMenuPrefab;
    [SerializeField]
    GameObject _debugRoot;
    [SerializeField]
    GameObject _multiConfirmRoot;

    SpellbookGui spellbook;
    OptionsScreen options;

    /// <summary>
    /// Set by the quit and back buttons and read once the out animation finishes.
    /// </summary>
    bool doQuit = false;

    /// <summary>
    /// Holds the item for a pending spellbook request while the window animates in.
    /// </summary>
    ItemId wantedItem;

    public static void ShowSpellbook(ItemId forItem)
    {
        if (OnShowSpellbook != null)
        {
            OnShowSpellbook(forItem);
        }
    }

    void Awake()
    {
        OnShowSpellbook += DoShowSpellbook;
        // Release builds lose the debug buttons entirely.
        if (Services.ReleaseBuild && _debugRoot != null)
        {
            GameObject.Destroy(_debugRoot);
        }
    }

    void Start()
    {
        _window.OnAnimationDone += AnimationDone;
    }
    
    void OnDestroy()
    {
        OnShowSpellbook -= DoShowSpellbook;
        if (_window != null)
        {
            _window.OnAnimationDone -= AnimationDone;
        }

        if (spellbook != null)
        {
            GameObject.Destroy(spellbook.gameObject);
        }
        if (options != null)
        {
            GameObject.Destroy(options.gameObject);
        }

        Services.PopBackAction(Deactivate);
    }

    void AnimationDone(bool playedIn)
    {
        if (!playedIn)
        {
            // Online games were not paused, so only offline play is unpaused here.
            if (!Services.NetworkManager.NetworkInUse)
                PauseableBehaviour.Paused = false;
            if (doQuit)
            {
                // A listener, if present, replaces the default back navigation.
                if (OnClickedQuit != null) OnClickedQuit();
                else Services.Back();
            }
        }
    }
    
    void GUI_DebugClicked()
    {
        if (!Services.ReleaseBuild)
        {
            DebugMenu dbM = Services.GuiRoot.AttachPrefab(_debugMenuPrefab, GUIRoot.Anchor.Bottom);
            dbM.Show();
        }
    }

    void GUI_BackClicked()
    {
        doQuit = false;
        Deactivate();
    }

    void GUI_QuitClicked()
    {
        doQuit = true;
        Deactivate();
    }

    void GUI_SpellbookClicked()
    {
        if (spellbook == null)
        {
            spellbook = SpellbookGui.GetBook(_spellbookPrefab);
        }
        spellbook.Activate(null, false);
    }

    void GUI_MultiClicked()
    {
        if (_multiConfirmRoot != null)
        {
            NGUITools.SetActive(_multiConfirmRoot, true);
        }
    }

    void GUI_MultiYes()
    {
        if (_multiConfirmRoot != null)
        {
            MainMenuGui.Mode = MainMenuGui.ShowMode.Tavern;
            Services.LoadMainMenuScene();
        }
    }

    void GUI_MultiNo()
    {
        if (_multiConfirmRoot != null)
        {
            NGUITools.SetActive(_multiConfirmRoot, false);
        }
    }
    
    void ActivatedForSpellbook(bool playedIn)
    {
        // Unsubscribes first so that later animations of this window do not reopen the spellbook.
        _window.OnAnimationDone -= ActivatedForSpellbook;
        DoShowSpellbook(wantedItem);
    }
    
    void DoShowSpellbook(ItemId forItem)
    {
        // If the menu is hidden and play is offline, the menu opens first. This method then runs
        // again from ActivatedForSpellbook once the in animation ends, and this time takes the
        // spellbook path. Online, the spellbook opens directly.
        if (!base.gameObject.active && !Services.NetworkManager.NetworkInUse)
        {
            _window.OnAnimationDone += ActivatedForSpellbook;
            wantedItem = forItem;
            Activate();
            return;
        }
        wantedItem = null;
        if (spellbook == null)
        {
            spellbook = SpellbookGui.GetBook(_spellbookPrefab);
        }
        spellbook.Activate(forItem, false);
    }

    void GUI_OptionsClicked()
    {
        if (options == null)
        {
            options = Services.GuiRoot.AttachPrefab(_optionsPrefab, GUIRoot.Anchor.Center);
        }
        // Show is passed as the done callback so that the quit buttons and the confirm row are
        // reset when options close.
        options.Show(OptionsScreen.State.InGame, Show);
    }
    
    void Show()
    {
        NGUITools.SetActive(base.gameObject, true);
        // Network clients get the alternate quit button when one is assigned; otherwise the
        // alternate is hidden.
        if (Services.NetworkManager.IsClient)
        {
            if (_alternateQuit != null)
            {
                NGUITools.SetActive(_standardQuit, false);
                NGUITools.SetActive(_alternateQuit, true);
            }
        }
        else if (_alternateQuit != null)
        {
            NGUITools.SetActive(_alternateQuit, false);
        }
        if (_multiConfirmRoot != null)
        {
            NGUITools.SetActive(_multiConfirmRoot, false);
        }
    }

	public void Activate()
	{
        Services.PushBackAction(Deactivate);
		_window.PlayIn();

        Show();

		// Only offline play in a level scene is paused; online, the game keeps running behind the
		// menu.
		if (!Services.NetworkManager.NetworkInUse && Services.CurrentScene != null && Services.CurrentScene.IsLevelScene)
        {
            PauseableBehaviour.Paused = true;
            if (OnPause != null) OnPause(true, this);
        }
	}
	
	public void FastActivate()
	{
        Activate();
		// Jumps the in animation to its end.
		_window.FastForward();
	}

    public void Deactivate()
    {
		// Dropping a pending spellbook hook means that closing before the in animation ends
		// cancels the spellbook request.
		_window.OnAnimationDone -= ActivatedForSpellbook;
		Services.PopBackAction(Deactivate);
		// Raised on every Deactivate, even when Activate did not pause.
		if (OnPause != null) OnPause(false, this);
		_window.PlayOut();
    }

    public bool Active
    {
        get { return _window.Visible; }
    }

    public Transform Root { get { return _containerRoot; } }
}
