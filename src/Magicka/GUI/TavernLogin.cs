/*
 * Drives the login screen of the tavern menu, turning the username and password fields into an
 * account login and then moving on to the multiplayer screen. Taps on the screen go through
 * Authenticate, which checks the input and starts the Login coroutine. That coroutine waits out
 * any profile login already running, logs in or registers, spins the indicator, then applies the
 * result to the local profile. Only one login coroutine is tracked, in loggingInCoroutine, and it
 * is stopped before a new one starts and when the screen leaves. The static helpers at the end run
 * a login with no UI, using the credentials cached in the local profile.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using Magicka.Network;
using UnityEngine;

public class TavernLogin : TavernScreen
{
	public delegate void LoginDoneFunc(IAccount account, MagickaServer.Client.Result result);

	[SerializeField]
	private bool _showDebug = true;

	[SerializeField]
	private UIInput _username;

	[SerializeField]
	private UIInput _password;

	[SerializeField]
	private UILabel _enterEmailLabel;

	[SerializeField]
	private GuiRotationIndicator _loginIndicator;

	[SerializeField]
	private GameObject _debugRoot;

	[SerializeField]
	private UICheckbox _checkbox;

	private Coroutines.ICoroutineID loggingInCoroutine;

	public override TavernState StateType { get { return TavernState.Login; } }

	private void Awake()
	{
		Hide();
	}

	public override void Back()
	{
		Tavern.Close();
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		Show();
		_loginIndicator.gameObject.active = false;
		_username.text = Services.LocalProfile.CachedUsername;
		// The saved password is only put back into the field when the user chose to save it;
		// otherwise the field starts empty.
		_password.text = ((!Services.LocalProfile.DoSavePassword) ? string.Empty : Services.LocalProfile.CachedPassword);
		_checkbox.isChecked = Services.LocalProfile.DoSavePassword;
		loggingInCoroutine = null;
		// A null previousState means the screen opened directly rather than from another tavern
		// screen, and only then does it log in on its own once both fields are filled.
		if (previousState == null && !string.IsNullOrEmpty(_username.text) && !string.IsNullOrEmpty(_password.text))
		{
			GUI_Login();
		}
		NGUITools.SetActive(_debugRoot, _showDebug);
	}

	protected override void OutroStarted(TavernScreen nextState)
	{
		Services.CoroutineManager.StopCoroutine(loggingInCoroutine);
		loggingInCoroutine = null;
		// Leaving the screen aborts the account request unless the profile service is itself in
		// its LoggingIn state.
		if (Services.ProfileClouder.CurrentStatus != ProfileClouder.Status.LoggingIn)
		{
			Debug.Log("Aborting login.");
			Services.PlayerAccount.Abort();
		}
	}

	private void GUI_Login()
	{
		Authenticate(false);
	}

	private void GUI_Forgot()
	{
		Tavern.ChangeTo(TavernState.ForgotPassword);
	}

	private void GUI_CreateNew()
	{
		Tavern.ChangeTo(TavernState.Register);
	}

	private void Authenticate(bool registerAccount)
	{
		// Empty fields and a badly formed email each show their own message and start nothing;
		// only input that passes both checks reaches the coroutine.
		if (string.IsNullOrEmpty(_username.text) || string.IsNullOrEmpty(_password.text))
		{
			string message = Services.TextFetcher.Fetch("Tavern_Login_RequiresUserAndPass");
			Services.MessageHandler.ShowMessage(message);
		}
		else if (!IsValidEmail(_username.text))
		{
			string message2 = Services.TextFetcher.Fetch("Tavern_Login_ValidEmailRequired");
			Services.MessageHandler.ShowMessage(message2);
		}
		else
		{
			Debug.Log("Email validated");
			Services.CoroutineManager.StopCoroutine(loggingInCoroutine);
			loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login(_username.text, _password.text, Services.LocalProfile.LastUsedNick, Services.GameSettings.GameRegion, registerAccount));
		}
	}

	private IEnumerator Login(string username, string password, string nick, Region region, bool registerAccount)
	{
		// Waits until any profile login already under way finishes, so that two logins don't run
		// against the same account at once.
		while (Services.ProfileClouder.CurrentStatus == ProfileClouder.Status.LoggingIn)
		{
			_loginIndicator.gameObject.active = true;
			_loginIndicator.RotateIndicator();
			yield return null;
		}
		IAccount account = Services.PlayerAccount;
		// Remembered so that the cloud profile is loaded only after a fresh login, not when the
		// account was already logged in.
		bool wasLoggedIn = account.LoggedIn;
		if (!account.LoggedIn)
		{
			if (account.Status != AccountStatus.Available)
			{
				account.Abort();
			}
			// The credentials are cached before the result is known, so a failed attempt still
			// leaves them in the local profile.
			Services.LocalProfile.CachedUsername = username;
			Services.LocalProfile.CachedPassword = password;
			if (registerAccount)
			{
				account.Register(username, password, nick, region);
			}
			else
			{
				account.Login(username, password, nick, region);
			}
			_loginIndicator.gameObject.active = true;
			while (account.Status != AccountStatus.Done)
			{
				_loginIndicator.RotateIndicator();
				yield return null;
			}
		}
		_loginIndicator.gameObject.active = false;
		// On success the profile takes the account's buddy id, and the buddy nick is pushed back
		// to the account before the screen changes to multiplayer.
		if (account.Result == MagickaServer.Client.Result.Success)
		{
			Services.LocalProfile.SetBuddyId(account.BuddyId);
			if (Services.LocalProfile.LastUsedNick != nick)
			{
				Services.LocalProfile.ChangeBuddyNick(nick);
			}
			account.ChangeNick(Services.LocalProfile.Buddy.Nick);
			if (!wasLoggedIn)
			{
				Services.ProfileClouder.TryLoadProfile(0f);
			}
			Tavern.ChangeTo(TavernState.Multiplayer);
			if (Services.SteamInterface != null)
			{
				Stats.KeyValueData data = new Stats.KeyValueData("login_paradox_accounts", false);
				data.AddValue("account-id", "username");
				data.AddValue("steam-id", Services.SteamInterface.User.GetSteamID().ToString());
				Services.StatsOwner.SendData(data);
			}
		}
		else
		{
			// An aborted login, such as one stopped by leaving the screen, ends quietly with no
			// message.
			if (account.Result == MagickaServer.Client.Result.Abort)
			{
				yield break;
			}
			if (account.Result == MagickaServer.Client.Result.Error)
			{
				// The message tag is built from the error value's name, and the value's integer
				// code is passed in as the insert for the text.
				string tag = "Network_Error_" + account.Error;
				object[] insert = new object[1] { (int)account.Error };
				string message = Services.TextFetcher.Fetch(tag, insert);
				Services.MessageHandler.ShowMessage(message);
			}
		}
	}

	private void OnSaveChecked(bool isChecked)
	{
		Services.LocalProfile.DoSavePassword = isChecked;
	}

	private void GUI_UserNameDone()
	{
	}

	private void GUI_PasswordDone()
	{
		GUI_Login();
	}

	private void GUI_DEBUG_LoginTest1()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("asus", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	private void GUI_DEBUG_LoginTest2()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("samsung", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	private void GUI_DEBUG_LoginTest3()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("sony", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	private void GUI_DEBUG_LoginTest4()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("iPad1", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	private void GUI_DEBUG_LoginTest5()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("iPad2", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	private void GUI_DEBUG_LoginTest6()
	{
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login("iPad3", "TEST_PASSWORD_PLACEHOLDER", Services.LocalProfile.LastUsedNick, Region.International, false));
	}

	public static bool IsValidEmail(string email)
	{
		// Whitespace-only input fails here before the regex runs; a null email would throw on Trim
		// instead.
		if (string.IsNullOrEmpty(email.Trim()))
		{
			return false;
		}
		// Case-insensitive pattern: letters, digits and ._%+- before the @, then a domain that
		// ends in a dot and at least two letters.
		Regex regex = new Regex("^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,}$", RegexOptions.IgnoreCase);
		if (!regex.IsMatch(email))
		{
			Debug.Log("Regex fail");
			return false;
		}
		try
		{
			// The MailAddress constructor throws on addresses it can't parse, so it acts as a
			// second check after the regex.
			new System.Net.Mail.MailAddress(email);
			return true;
		}
		catch
		{
			Debug.Log("MailAddress fail");
			return false;
		}
	}

	private void FixedUpdate()
	{
		// The Unity object test skips this when the label is unset or destroyed; the hint shows
		// only while the username is empty and not focused.
		if ((bool)_enterEmailLabel)
		{
			NGUITools.SetActive(_enterEmailLabel.gameObject, string.IsNullOrEmpty(_username.text) && !_username.selected);
		}
	}

	/// <summary>
	/// Unlike Login, this does no UI work and no profile update; it just reports the final status
	/// to onDone.
	/// </summary>
	private static IEnumerator LoggingIn(IAccount account, string username, string password, string nick, Region region, LoginDoneFunc onDone)
	{
		account.Login(username, password, nick, region);
		while (account.Status != AccountStatus.Done)
		{
			yield return null;
		}
		onDone(account, account.Result);
	}

	public static void AbortLogin(IAccount account)
	{
		account.Abort();
	}

	public static INetworkJob StartLogin(IAccount account, string username, string password, string nick, Region region, LoginDoneFunc onDone)
	{
		// An account still busy with an earlier request is aborted so the new login starts from
		// the Available state.
		if (account.Status != AccountStatus.Available)
		{
			account.Abort();
		}
		// Wraps the coroutine in a job whose cancel action aborts the account request.
		return new CoroutineJob(Services.CoroutineManager, LoggingIn(account, username, password, nick, region, onDone), delegate
		{
			AbortLogin(account);
		});
	}

	public static INetworkJob GlobalStartLogin(LoginDoneFunc onDone)
	{
		string cachedUsername = Services.LocalProfile.CachedUsername;
		string cachedPassword = Services.LocalProfile.CachedPassword;
		string lastUsedNick = Services.LocalProfile.LastUsedNick;
		return StartLogin(Services.PlayerAccount, cachedUsername, cachedPassword, lastUsedNick, Services.GameSettings.GameRegion, onDone);
	}

	/// <summary>
	/// Callers can test this before GlobalStartLogin, which otherwise sends whatever is cached,
	/// empty or not.
	/// </summary>
	public static bool CanGlobalLogin()
	{
		return !string.IsNullOrEmpty(Services.LocalProfile.CachedUsername) && !string.IsNullOrEmpty(Services.LocalProfile.CachedPassword);
	}
}
