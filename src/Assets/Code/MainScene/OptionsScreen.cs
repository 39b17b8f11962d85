/*
 * Options panel for music, sound, cloud sync, graphics quality, difficulty and language, reused
 * from the main menu, the world map and in game. Show records the calling state and a done
 * callback, registers the back action, and refreshes every row from Services.GameSettings. Each
 * click handler changes one setting and refreshes only its own row. A row is a Transform root
 * whose child UILabels all receive the same localized text through SetText. GUI_BackClicked plays
 * the window out and runs the callback, which lets a caller such as the pause menu refresh itself.
 */
using System;
using UnityEngine;
using MagickaServerUtil.Data;

public class OptionsScreen : MonoBehaviour
{
    public enum State { MainMenu, WorldMap, InGame }

    [Serializable]
    public class LanguageOption
    {
        [SerializeField]
        Language _language;
        [SerializeField]
        string _name;
        [SerializeField]
        UIFont _font;

        public Language Lang { get { return _language; } }
        public string Name { get { return _name; } }
        public UIFont Font { get { return _font; } }
    }

    [SerializeField]
    AnimationActivator _window;

	[SerializeField]
	Transform _soundRoot;
	[SerializeField]
	Transform _musicRoot;
	[SerializeField]
	Transform _qualityRoot;
	[SerializeField]
	Transform _difficultyRoot;
    [SerializeField]
    Transform _cloudRoot;
    [SerializeField]
    Transform _languageRoot;

    [SerializeField]
    LanguageOption[] _languageOpts;

	/// <summary>
	/// Limits the graphics reload warning to once per Show.
	/// </summary>
	bool reloadMessageShown = false;
    bool reloadLanguageMessageShown = false;

    Action doneCallback;
	
	State state;

	void Awake()
	{
		// Starts hidden until Show plays the window in.
		NGUITools.SetActive(gameObject, false);
	}
	
	void OnDestroy()
	{
		Services.PopBackAction(GUI_BackClicked);
	}
	
	public void Show(State state, Action doneCallback = null)
	{
		Services.PushBackAction(GUI_BackClicked);
		this.state = state;
        this.doneCallback = doneCallback;
		
		reloadMessageShown = false;
        reloadLanguageMessageShown = false;
		
        _window.PlayIn();
        
		// On iPhone the quality row is hidden.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			NGUITools.SetActive(_qualityRoot.gameObject, false);
		}

        UpdateMusic();
        UpdateSound();
        UpdateGraphicQuality();
        UpdateLanguage();
        UpdateCloud();

        // Difficulty is hidden inside a level scene or when this machine is a network client, and
        // is refreshed only otherwise.
        if ((Services.CurrentScene != null && Services.CurrentScene.IsLevelScene) || Services.NetworkManager.IsClient)
        {
            NGUITools.SetActive(_difficultyRoot.gameObject, false);
        }
        else
        {
            UpdateDifficulty();
        }
	}
	
	void GUI_BackClicked()
	{
        _window.PlayOut();
		Services.PopBackAction(GUI_BackClicked);
		
		if (doneCallback != null) doneCallback();
	}
	
	void GUI_MusicClicked()
	{
		Services.GameSettings.MuteMusic = !Services.GameSettings.MuteMusic;
		UpdateMusic();
	}
	
	void UpdateMusic()
	{
		if (Services.GameSettings.MuteMusic)
		{
			SetText(_musicRoot, "Options_Music_Off");
		}
		else
		{
			SetText(_musicRoot, "Options_Music_On");
		}
	}
	
	void GUI_SoundClicked()
	{
		Services.GameSettings.MuteSound = !Services.GameSettings.MuteSound;
		UpdateSound();
	}
	
	void UpdateSound()
	{
		if (Services.GameSettings.MuteSound)
		{
            SetText(_soundRoot, "Options_Sound_Off");
		}
		else
		{
            SetText(_soundRoot, "Options_Sound_On");
		}
	}
	
	void GUI_CloudClicked()
	{
        if (Services.ProfileClouder.IsActive)
        {
            Services.ProfileClouder.DisableCloud();
            UpdateCloud();
        }
        else
        {
            // Enabling is asynchronous: the row shows a pending text until the callback refreshes
            // it from IsActive, whatever the result r.
            SetText(_cloudRoot, "Options_Cloud_Maybe");
            Services.ProfileClouder.EnableCloud(delegate(bool r) { UpdateCloud(); });
        }
	}
	
	void UpdateCloud()
	{
        if (Services.ProfileClouder.IsActive)
        {
            SetText(_cloudRoot, "Options_Cloud_On");
        }
        else
        {
            SetText(_cloudRoot, "Options_Cloud_Off");
        }
	}
	
	void GUI_GraphicQualityClicked()
	{
		GraphicsQuality gQ = Services.GameSettings.GraphicsQuality;
		// Steps to the next enum value; any value at or past HiEnd wraps to iPad1.
		gQ = (GraphicsQuality)(gQ + 1);

		if (gQ >= GraphicsQuality.HiEnd)
        {
            gQ = GraphicsQuality.iPad1;
        }

        Services.GameSettings.GraphicsQuality = gQ;
		UpdateGraphicQuality();
		
		// Outside the main menu, a warning keyed by state, such as Options_Graphic_ReloadInGame,
		// is queued once on MessageHandler.
		if (state != State.MainMenu && !reloadMessageShown)
		{
			// Show warning
			string message = Services.TextFetcher.Fetch("Options_Graphic_Reload" + state);
			Services.MessageHandler.ShowMessage(message);
			reloadMessageShown = true;
		}
	}
	
	void UpdateGraphicQuality()
	{
        SetText(_qualityRoot, "Options_Graphic_" + Services.GameSettings.GraphicsQuality);
	}
	
	void GUI_DifficultyClicked()
	{
		DifficultySetting d = Services.GameSettings.Difficulty;
		d = (DifficultySetting)(d + 1);

		// Reaching Insane or beyond wraps to Hard.
		if (d >= DifficultySetting.Insane)
        {
            d = DifficultySetting.Hard;
        }

        Services.GameSettings.Difficulty = d;
		UpdateDifficulty();
	}
	
	void UpdateDifficulty()
	{
        SetText(_difficultyRoot, "Options_Difficulty_" + Services.GameSettings.Difficulty);
	}

    void UpdateLanguage()
    {
        Language l = Services.GameSettings.SavedLanguage;
        // Only the first UILabel and the first UISprite under the root are used, and the sprite
        // name is set to the language enum name.
        UILabel label = _languageRoot.GetComponentInChildren<UILabel>();
        UISprite frame = _languageRoot.GetComponentInChildren<UISprite>();
        foreach (LanguageOption opt in _languageOpts)
        {
            if (opt.Lang == l)
            {
                label.text = opt.Name;
                label.font = opt.Font;
                frame.spriteName = l.ToString();
                return;
            }
        }

        // Fallthrough
        SetText(_languageRoot, "Options_Lang_" + Services.GameSettings.SavedLanguage);
    }
	
	void SetText(Transform root, string textId)
	{
        UILabel[] labels = root.GetComponentsInChildren<UILabel>();
        // Fetched once and written into every child label.
        string text = Services.TextFetcher.Fetch(textId);
        foreach (UILabel label in labels)
		{
			label.text = text;
		}
	}
}
