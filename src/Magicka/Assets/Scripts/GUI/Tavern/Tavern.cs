using System;
using UnityEngine;

/// <summary>
/// Tavern GUI class, controlling all the backend behavior in the Tavern.
/// </summary>
public class Tavern : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    /// The header of the Tavern.
    /// </summary>
    [SerializeField]
    UILabel _header = null;

    /// <summary>
    /// The join create game screen prefab.
    /// </summary>
    [SerializeField]
    TavernJoinCreateGame _tavernJoinCreateGamePrefab = null;

    /// <summary>
    /// The lobby screen prefab.
    /// </summary>
    [SerializeField]
    TavernLobby _tavernLobbyPrefab = null;

    /// <summary>
    /// The login screen prefab.
    /// </summary>
    [SerializeField]
    TavernLogin _tavernLoginPrefab = null;

    /// <summary>
    /// The manage friends screen prefab.
    /// </summary>
    [SerializeField]
    TavernManageFriends _tavernManageFriendsPrefab = null;

    /// <summary>
    /// The multiplayer screen prefab.
    /// </summary>
    [SerializeField]
    TavernMultiplayer _tavernMultiplayerPrefab = null;

    /// <summary>
    /// The play with friends screen prefab.
    /// </summary>
    [SerializeField]
    TavernPlayWithFriends _tavernPlayWithFriendsPrefab = null;

    /// <summary>
    /// The waiting screen prefab.
    /// </summary>
    [SerializeField]
    TavernMultiplayerWaiting _tavernMultiplayerWaitingPrefab = null;

    /// <summary>
    /// The register screen prefab.
    /// </summary>
    [SerializeField]
    TavernRegister _tavernRegisterPrefab = null;

    /// <summary>
    /// The forgot password screen prefab.
    /// </summary>
    [SerializeField]
    TavernForgotPassword _tavernForgotPasswordPrefab = null;

    /// <summary>
    /// Time to do the opening/closing animation, in seconds.
    /// </summary>
    [SerializeField]
    float _introOutroTime = 0.5f;

    /// <summary>
    /// Transition time between Tavern screens, in seconds.
    /// </summary>
    [SerializeField]
    float _switchScreenTime = 0.5f;

    /// <summary>
    /// Transition time between enables and disables.
    /// </summary>
    [SerializeField]
    float _backButtonFadeTime = 0.5f;

    /// <summary>
    /// The "root" object of the back button.
    /// </summary>
    [SerializeField]
    GameObject _backButtonRoot = null;

    /// <summary>
    /// The back button label.
    /// </summary>
    [SerializeField]
    UILabel _backButtonLabel = null;

    /// <summary>
    /// The back button image.
    /// </summary>
    [SerializeField]
    UISlicedSprite _backButtonSprite = null;

    #endregion

    #region Private variables

    /// <summary>
    /// The objects to show and hide.
    /// </summary>
    Transform[] mainObjects;

    /// <summary>
    /// The join create game screen.
    /// </summary>
    TavernJoinCreateGame joinCreateGame;

    /// <summary>
    /// The lobby screen.
    /// </summary>
    TavernLobby lobby;

    /// <summary>
    /// The login screen.
    /// </summary>
    TavernLogin login;

    /// <summary>
    /// The register screen.
    /// </summary>
    TavernRegister register;

    /// <summary>
    /// The forgot password screen.
    /// </summary>
    TavernForgotPassword forgotPassword;

    /// <summary>
    /// The manage friends screen.
    /// </summary>
    TavernManageFriends manageFriends;

    /// <summary>
    /// The multiplayer screen.
    /// </summary>
    TavernMultiplayer multiplayer;

    /// <summary>
    /// The play with friends screen.
    /// </summary>
    TavernPlayWithFriends playWithFriends;

    /// <summary>
    /// The multiplayer waiting screen.
    /// </summary>
    TavernMultiplayerWaiting multiplayerWaiting;

    /// <summary>
    /// The current screen.
    /// </summary>
    TavernScreen currentScreen;

    /// <summary>
    /// The next screen to go to.
    /// </summary>
    TavernScreen nextScreen;

    /// <summary>
    /// Timer between transition between screens.
    /// </summary>
    float switchTimer;

    /// <summary>
    /// The state being changed to.
    /// </summary>
    TavernState nextState;

    /// <summary>
    /// The current animation.
    /// </summary>
    AnimationState currentAnimation;

    /// <summary>
    /// True if the GUI is in transition to another state.
    /// </summary>
    bool changingScreen;

    /// <summary>
    /// True if the GUI is intro-ing.
    /// </summary>
    bool tavernIntro;

    /// <summary>
    /// True if the GUI is outro-ing.
    /// </summary>
    bool tavernOutro;

    /// <summary>
    /// Timer for the current intro/outro.
    /// </summary>
    float introOutroTimer;

    /// <summary>
    /// True if the back button is enabled, false if not.
    /// </summary>
    bool backEnabled;

    /// <summary>
    /// True if a request to go back to the previous screen has been made.
    /// </summary>
    bool backPressed;

    /// <summary>
    /// Timer for fading the back button
    /// </summary>
    float backFadeTimer;

    /// <summary>
    /// Flag used to know when the NAT status has been set
    /// </summary>
    bool natStatusSet;

    /// <summary>
    /// Set by every ChangeTo and cleared six frames later by BackDisableLag. While it is true,
    /// Update ignores back presses.
    /// </summary>
    bool tempBackDisabled;

    #endregion

    #region Public events

    /// <summary>
    /// Event for when the tavern closes.
    /// </summary>
    public event Action OnCloseTavern;

    #endregion

    #region Public properties

    /// <summary>
    /// The current state of the tavern.
    /// </summary>
    public TavernState State
    {
        get;
        private set;
    }

    /// <summary>
    /// True if the back button is enabled, false if not.
    /// </summary>
    public bool BackButtonEnabled
    {
        get { return backEnabled; }
        set
        {
            // Only a real change restarts the fade, so setting the same value every frame does not
            // keep the button stuck mid-fade.
            if (value != backEnabled)
            {
                backEnabled = value;
                // Update counts this down to zero and derives the button alpha from it.
                backFadeTimer = _backButtonFadeTime;
            }
        }
    }

    /// <summary>
    /// The visibility of the back button disregarding all lower level logic.
    /// </summary>
    public bool BackButtonHardEnabled
    {
        get { return _backButtonRoot.active; }
        set
        {
            NGUITools.SetActive(_backButtonRoot, value);
        }
    }

    /// <summary>
    /// Set in Awake, so the most recently awoken Tavern wins. OverrideHeaderText needs it set and
    /// must not be called before any Tavern has awoken.
    /// </summary>
    static Tavern instance = null;

    #endregion

    /// <summary>
    /// Override the tavern header text.
    /// </summary>
    public static void OverrideHeaderText(string newText)
    {
        instance._header.text = newText;
    }

    void Awake()
    {
        // Children are captured before the screens below are created and parented here.
        // mainObjects therefore holds only the objects already in the scene, never the screens.
        mainObjects = new Transform[transform.GetChildCount()];

        for (int i = 0; i < mainObjects.Length; ++i)
        {
            mainObjects[i] = transform.GetChild(i);
            NGUITools.SetActive(mainObjects[i].gameObject, false);
        }

        // Each screen is parented to this Tavern and handed a reference to it through Initialize.
        joinCreateGame                  = CreateScreen<TavernJoinCreateGame>    (_tavernJoinCreateGamePrefab);
        lobby                           = CreateScreen<TavernLobby>             (_tavernLobbyPrefab);
        login                           = CreateScreen<TavernLogin>             (_tavernLoginPrefab);
        register                        = CreateScreen<TavernRegister>          (_tavernRegisterPrefab);
        forgotPassword                  = CreateScreen<TavernForgotPassword>    (_tavernForgotPasswordPrefab);
        manageFriends                   = CreateScreen<TavernManageFriends>     (_tavernManageFriendsPrefab);
        multiplayer                     = CreateScreen<TavernMultiplayer>       (_tavernMultiplayerPrefab);
        playWithFriends                 = CreateScreen<TavernPlayWithFriends>   (_tavernPlayWithFriendsPrefab);
        multiplayerWaiting              = CreateScreen<TavernMultiplayerWaiting>(_tavernMultiplayerWaitingPrefab);
        State                           = TavernState.None;
        nextState                       = TavernState.None;
        backEnabled                     = true;
        changingScreen                  = false;
        // Update stays off until Show.
        enabled                         = false;
        instance                        = this;
    }

    private T CreateScreen<T>(T prefab) where T : TavernScreen
    {
        // The factory may supply a different prefab, and its transform is what positions and
        // scales the new screen.
        prefab = Services.Factory.GetGuiPrefab<T>(prefab);

        T newScreen =(T) Instantiate(prefab);

        newScreen.transform.parent = transform;
        newScreen.transform.localPosition = prefab.transform.position;
        newScreen.transform.localScale = prefab.transform.localScale;

        newScreen.Initialize(this);
        return newScreen;
    }

    public void Show()
    {
        enabled = true;

        foreach (Transform t in mainObjects)
        {
            if (t != null)
            {
                NGUITools.SetActive(t.gameObject, true);
            }
        }

        // Hidden here. ChangeTo turns the header back on for any state except None.
        _header.gameObject.active = false;

        backPressed = false;
        // Login also lands on Multiplayer when the account is already logged in.
        ChangeTo(Services.LocalProfile.HasBuddyId ? TavernState.Multiplayer : TavernState.Login);
        switchTimer = 0.0f;

        tavernIntro = true;
        tavernOutro = false;
        // The intro runs from a full timer down to zero, which drives the animation from 0 to 1.
        introOutroTimer = _introOutroTime;

        natStatusSet = false;

        // Paired with PopBackAction in Close.
        Services.PushBackAction(GUI_Back);
    }

    public void ChangeTo(TavernState nextState)
    {
        // A request made while a change is in progress is dropped, not queued. switchTimer starts
        // at zero, so the next Update ends the change, and a second ChangeTo in the same frame has
        // no effect.
        if (changingScreen)
        {
            return;
        }
        
        // Back presses are ignored for six frames after every screen change.
        tempBackDisabled = true;
        Services.CoroutineManager.StartCoroutine(BackDisableLag());
        nextScreen              = null;

        // The field, not the parameter, is what the Login case may rewrite and what the header
        // text reads.
        this.nextState          = nextState;

        switch (nextState)
        {
            case TavernState.None:
            // Unknown states act like None: there is no next screen, so the Tavern hides itself
            // once the change ends.
            default:
            {
                nextScreen          = null;
                
                Debug.LogWarning("Tavern.ChangeTo None");
                
                break;
            }
            case TavernState.Lobby:
            {
                nextScreen          = lobby;
                break;
            }
            case TavernState.Login:
            {
                if (Services.PlayerAccount.LoggedIn)
                {
                    this.nextState  = TavernState.Multiplayer;
                    nextScreen      = multiplayer;
                }
                else
                {
                    nextScreen      = login;
                }
                
                break;
            }
            case TavernState.Register:
            {
                nextScreen = register;
                break;
            }
            case TavernState.ForgotPassword:
            {
                nextScreen = forgotPassword;
                break;
            }
            case TavernState.ManageFriends:
            {
                nextScreen = manageFriends;
                break;
            }
            case TavernState.Multiplayer:
            {
                nextScreen = multiplayer;
                
                break;
            }
            case TavernState.PlayWithFriends:
            {
                nextScreen = playWithFriends;
                break;
            }
            case TavernState.JoinCreate:
            {
                nextScreen = joinCreateGame;
                break;
            }
            case TavernState.MultiplayerWaiting:
            {
                nextScreen = multiplayerWaiting;
                break;
            }
        }

        // Both transitions must start before currentScreen is replaced below, since each screen is
        // told about the other.
        if (currentScreen != null)
        {
            currentScreen.StartOutro(nextScreen);
        }

        if (nextScreen != null)
        {
            NGUITools.SetActive(nextScreen.gameObject, true);
            nextScreen.StartIntro(currentScreen);
        }

        changingScreen = true;
        switchTimer = 0.0f;
        // Must run before State and currentScreen are updated, because the JoinCreate header
        // depends on the state and screen being left.
        Animation_ChangeHeaderText();

        if (currentScreen != null)
        {
            currentScreen.Hide();
        }

        currentScreen = nextScreen;
        State = this.nextState;
        this.nextState          = TavernState.None;
        nextScreen              = null;
    }

    /// <summary>
    /// Earlier runs are not stopped. After rapid changes, the oldest run still going clears the
    /// flag first.
    /// </summary>
    private System.Collections.IEnumerator BackDisableLag()
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        tempBackDisabled = false;
        yield break;
    }

    /// <summary>
    /// Change the current animation.
    /// </summary>
    private void ChangeAnimation(string animationName)
    {
        // Only one clip is kept enabled at a time.
        if (currentAnimation != null)
        {
            currentAnimation.enabled = false;
        }

        // animationName must name a clip on this object's Animation, or the next line throws.
        currentAnimation = animation[animationName];
        currentAnimation.enabled = true;
        // Starting at time zero and sampling at once applies the first pose this frame rather than
        // on the next animation update.
        currentAnimation.normalizedTime = 0.0f;

        currentAnimation.weight = 1.0f;
        animation.Sample();
    }

    void SetNATHealth()
    {
        // While a network test runs the NAT status shows Unknown. Afterwards the result is sent
        // once per Show, because Show resets natStatusSet.
        if (Services.NetworkManager.RunningNetworkTest)
        {
            multiplayer.NatHealth(NATHealth.Unknown);
        }
        else
        {
            if (!natStatusSet && Services.NetworkManager.ConnectionTestDone)
            {
                multiplayer.NatHealth(Services.NetworkManager.NATHealth);
                natStatusSet = true;
            }
        }
    }

    /// <summary>
    /// Close the Tavern.
    /// </summary>
    public void Close()
    {
        tavernIntro = false;
        tavernOutro = true;
        // With the timer at zero, the next Update skips the outro animation and closes at once.
        introOutroTimer = 0.0f;

        if (OnCloseTavern != null)
        {
            // Raised before the screens are hidden, which happens on the next Update.
            OnCloseTavern.Invoke();
        }

        Services.PopBackAction(GUI_Back);
    }

    void Hide()
    {
        foreach (Transform t in mainObjects)
        {
            if (t != null)
            {
                NGUITools.SetActive(t.gameObject, false);
            }
        }

        enabled = false;
    }

    void Update()
    {
        if (tavernIntro || tavernOutro)
        {
            if (introOutroTimer > 0.0f)
            {
                introOutroTimer -= Time.deltaTime;
                if (introOutroTimer < 0.0f)
                {
                    introOutroTimer = 0.0f;
                }

                // Example: with _introOutroTime 0.5 and 0.2 left, t = 1 - 0.2 / 0.5 = 0.6.
                float t = ((1.0f - (introOutroTimer / _introOutroTime)));

                // The bool cast is Unity's null-or-destroyed check.
                if ((bool)currentAnimation) currentAnimation.normalizedTime = t;
                animation.Sample();
            }
            else
            {
                if (tavernOutro)
                {
                    // ChangeTo(None) leaves changingScreen set, but the block below runs in this
                    // same frame and clears it, so the next Show can change screens again.
                    ChangeTo(TavernState.None);
                    if (currentScreen != null)
                    {
                        currentScreen.Hide();
                    }
                    Hide();
                }

                tavernIntro = false;
                tavernOutro = false;
            }
        }

        if (changingScreen)
        {
            if (switchTimer > 0.0f)
            {
                switchTimer -= Time.deltaTime;
                if (switchTimer < 0.0f)
                {
                    switchTimer = 0.0f;
                }
                float t = ((1.0f - (switchTimer / _switchScreenTime)));

                if ((bool)currentAnimation) currentAnimation.normalizedTime = t;
                animation.Sample();

                _header.MarkAsChanged();

                if (currentScreen != null)
                {
                    currentScreen.UpdateAnimation(t);
                }

                if (nextScreen != null)
                {
                    nextScreen.UpdateAnimation(t);
                }
            }
            else
            {
                // No current screen means the state went to None, so the whole Tavern is hidden.
                if(currentScreen == null)
                {
                    Hide();
                }
                changingScreen = false;
            }
        }
        else if (backPressed && backEnabled && !tempBackDisabled)
        {
            // Back reaches the screen only when no change is running, back is enabled and the
            // post-change lag is over.
            currentScreen.Back();
        }

        // Cleared every frame, so a press that was blocked is dropped rather than held.
        backPressed = false;
        if (backFadeTimer > 0.0f)
        {
            backFadeTimer -= Time.deltaTime;

            float alpha;

            if (backEnabled)
            {
                // Example: fading in over 0.5 with 0.1 left gives alpha 0.8. Fading out, it would
                // be 0.2.
                alpha = (1.0f - (backFadeTimer / _backButtonFadeTime));
            }
            else
            {
                alpha = (backFadeTimer / _backButtonFadeTime);
            }

            if (_backButtonLabel != null)
            {
                Color c = _backButtonLabel.color;
                c.a = alpha;
                _backButtonLabel.color = c;
            }

            if (_backButtonSprite != null)
            {
                Color c = _backButtonSprite.color;
                c.a = alpha;
                _backButtonSprite.color = c;
            }
        }

        SetNATHealth();
    }

    private void Animation_ChangeHeaderText()
    {
        if (nextState == TavernState.None)
        {
            _header.gameObject.active = false;
        }
        else if(nextState == TavernState.JoinCreate)
        {
            if (State == TavernState.Multiplayer)
            {
                // Coming from Multiplayer, the quick play header appears only when the screen
                // being left is a quick play Multiplayer screen. From any other state the find
                // game header is used.
                if (currentScreen != null && currentScreen is TavernMultiplayer && ((TavernMultiplayer)currentScreen).Type == TavernMultiplayer.MultiplayerType.QuickPlay)
                {
                    _header.text = Services.TextFetcher.Fetch("Tavern_JoinCreate_QuickPlay_Header");
                }
                else
                {
                    _header.text = Services.TextFetcher.Fetch("Tavern_PlayWithFriends_CreateGame");
                }
            }
            else
            {
                _header.text = Services.TextFetcher.Fetch("Tavern_JoinCreate_FindGame_Header");
            }

            _header.gameObject.active = true;
        }
        else if (nextState == TavernState.PlayWithFriends)
        {
            _header.text = Services.TextFetcher.Fetch("Tavern_FindGame_Header");
            _header.gameObject.active = true;
        }
        else if (nextState == TavernState.ManageFriends)
        {
            _header.text = Services.TextFetcher.Fetch("Tavern_Preferences_Header");
            _header.gameObject.active = true;
        }
        else
        {
            // Other states build the key from the enum name, e.g. Lobby gives
            // "Tavern_Lobby_Header", so renaming a member changes the text key.
            _header.text = Services.TextFetcher.Fetch("Tavern_" + nextState.ToString() + "_Header");
            _header.gameObject.active = true;
        }

        _header.MarkAsChanged();
    }

    void GUI_Back()
    {
        backPressed = true;
    }
}
