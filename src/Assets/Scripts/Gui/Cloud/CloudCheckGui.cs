/*
 * Runs a modal window in one of two modes: a login form, or a choice between cloud and local
 * storage. Both modes end in Deactivate, which passes didLogin to the callback given at activation
 * and pops the back action that activation pushed. In login mode, GUI_Login starts an asynchronous
 * login, and LoginDone stores the credentials and closes on success. Update spins an indicator
 * while that job runs and shows the email hint. ActivateLogin also returns a job that completes
 * when the window closes, so callers can wait on it.
 */
using UnityEngine;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using Magicka.Network;

public class CloudCheckGui : MonoBehaviour
{
    [SerializeField]
    private AnimationActivator _window;
    [SerializeField]
    private GameObject _loginRoot;
    [SerializeField]
    private UIInput _username;
    [SerializeField]
    private UIInput _password;
    [SerializeField]
    private UILabel _enterEmailLabel;
    [SerializeField]
    private GuiRotationIndicator _rotator;
    [SerializeField]
    private GameObject _confirmRoot;

    // callback for when the gui closes
    // result is true if the login succeeded
    public delegate void OnDoneFunc(bool result);
    /// <summary>
    /// Cleared in Deactivate before it is called, so each activation reports its result at most
    /// once.
    /// </summary>
    private OnDoneFunc onDone;

    private INetworkJob loginJob;
    private SimpleNetworkJob currentJobSignal;
    /// <summary>
    /// The result handed to onDone: set by the confirm buttons and by LoginDone, and cleared when
    /// back cancels a running login.
    /// </summary>
    private bool didLogin;
    /// <summary>
    /// True in confirm mode so back does nothing and the player must pick cloud or local.
    /// </summary>
    private bool cancelBack;

    private void Awake()
    {
        _username.text = Services.LocalProfile.CachedUsername;
        _password.text = Services.LocalProfile.CachedPassword;
        NGUITools.SetActive(gameObject, false);
    }

    #region EVENT HANDLERS

    #region CONFIRM

    private void GUI_UseCloud()
    {
        didLogin = true;
        Deactivate();
    }

    private void GUI_UseLocal()
    {
        didLogin = false;
        Deactivate();
    }

    #endregion

    #region LOGIN

    private void GUI_PasswordDone()
    {
        // return key pressed in password field
        GUI_Login();
    }

    /// <summary>
    /// Takes username and password from the lambda in GUI_Login, so the cached credentials are the
    /// ones actually sent. Only OkContent closes the window. An Error result shows a message and
    /// leaves it open, and any other result changes nothing visible.
    /// </summary>
    private void LoginDone(IAccount account, Result result, string username, string password)
    {
        didLogin = false;
        if (result == Result.OkContent)
        {
            didLogin = true;

            Services.LocalProfile.CachedUsername = username;
            Services.LocalProfile.CachedPassword = password;

            Deactivate();
        }
        else if (result == Result.Error)
        {
            // The key is built from the error's enum name, and the numeric code is passed as a
            // format argument to the fetched text.
            string key = "Network_Error_" + account.Error.ToString();
            string message = Services.TextFetcher.Fetch(key, (int)account.Error);
            Services.MessageHandler.ShowMessage(message, null);
        }
    }

    private void GUI_Login()
    {
        // A second click while a login is still running would start a parallel login, so it is
        // dropped.
        if (loginJob != null &&
            !loginJob.IsDone)
        {
            // already logging in, so this is clicked
            // twice accidentally. Just ignore it.
            return;
        }

        string username = _username.text;
        string password = _password.text;
        // validating username and password to this extent
        // is merely to save on a couple of web requests for sure errors
        if (!string.IsNullOrEmpty(username) &&
            !string.IsNullOrEmpty(password))
        {
            // If either field is empty, nothing happens and no message is shown.
            if (!TavernLogin.IsValidEmail(username))
            {
                string message = Services.TextFetcher.Fetch("Tavern_Login_ValidEmailRequired");
                Services.MessageHandler.ShowMessage(message, null);
                return;
            }
            IAccount account = Services.PlayerAccount;
            // The values are read once at click time, so edits made while the job runs don't
            // change what LoginDone caches.
            loginJob = TavernLogin.StartLogin(account, username, password, Services.LocalProfile.LastUsedNick,
                Services.GameSettings.GameRegion, (a, r) => LoginDone(a, r, username, password));
        }
    }
    #endregion

    private void GUI_Back()
    {
        // Confirm mode blocks back entirely.
        if (cancelBack)
        {
            return;
        }

        if (loginJob != null &&
            !loginJob.IsDone)
        {
            // cancel the login here
            loginJob.Cancel();
            // A cancelled login reports failure to the callback.
            didLogin = false;
        }
        Deactivate();
    }

    #endregion


    #region PUBLIC INTERFACE

    /// <summary>
    /// The returned job is signalled by Deactivate, however the window closes.
    /// </summary>
    public INetworkJob ActivateLogin(OnDoneFunc onDone)
    {
        this.onDone = onDone;
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(_confirmRoot, false);
        NGUITools.SetActive(_rotator.gameObject, false);
        _window.PlayIn();
        // Update must run in this mode to drive the rotator and the email hint, unlike confirm
        // mode.
        cancelBack = false;
        // update method was stopped
        enabled = true;

        Services.PushBackAction(GUI_Back);
        currentJobSignal = new SimpleNetworkJob(Deactivate);
        return currentJobSignal;
    }

    public void ActivateConfirm(OnDoneFunc onDone)
    {
        this.onDone = onDone;
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(_loginRoot, false);
        _window.PlayIn();
        cancelBack = true;
        // don't need to update anything
        enabled = false;

        Services.PushBackAction(GUI_Back);
    }

    /// <summary>
    /// Signals the caller's job, pops the back action, animates out and cancels any pending login
    /// before reporting the result. onDone is copied and nulled before it is invoked, so a callback
    /// that reactivates the window keeps its new callback.
    /// </summary>
    public void Deactivate()
    {
        if (currentJobSignal != null)
        {
            currentJobSignal.SignalDone();
            currentJobSignal = null;
        }
        Services.PopBackAction(GUI_Back);
        _window.PlayOut();
        if (loginJob != null)
        {
            // just in case
            loginJob.Cancel();
            loginJob = null;
        }

        OnDoneFunc callback = onDone;
        onDone = null;
        if (callback != null)
        {
            callback(didLogin);
        }
    }
    #endregion

    #region INTERNAL FUNCTIONALITY

    /// <summary>
    /// Once the job finishes, the reference is dropped only if the rotator was visible, and hiding
    /// the rotator marks that transition. While the job runs, the indicator is shown and advanced
    /// once per frame.
    /// </summary>
    private void UpdateRotator()
    {
        if (loginJob == null ||
            loginJob.IsDone)
        {
            if (_rotator.gameObject.active)
            {
                loginJob = null;
                NGUITools.SetActive(_rotator.gameObject, false);
            }
            return;
        }

        if (!_rotator.gameObject.active)
        {
            NGUITools.SetActive(_rotator.gameObject, true);
        }

        _rotator.RotateIndicator();
    }

    #region MONO C#
    private void Update()
    {
        UpdateRotator();
        if (_enterEmailLabel != null)
        {
            // The hint shows only while the username is empty and the field is not focused.
            NGUITools.SetActive(_enterEmailLabel.gameObject, string.IsNullOrEmpty(_username.text) && !_username.selected);
        }
    }
    #endregion

    #endregion
}
