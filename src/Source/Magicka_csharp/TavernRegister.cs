/*
 * Runs the account-creation screen, which validates the email and password fields before starting
 * a coroutine that registers or logs in through the player account service. The coroutine spins an
 * indicator until the request completes. On success it stores the buddy id, requests the cloud
 * profile and switches to the Multiplayer tavern state. OutroStarted stops the coroutine and
 * aborts the account request, and FixedUpdate toggles the email placeholder label.
 */
using System.Collections;
using System.Text.RegularExpressions;
using MagickaServer.Client;
using UnityEngine;

public class TavernRegister : TavernScreen
{
	[SerializeField]
	private UIInput _username;

	[SerializeField]
	private UIInput _password;

	[SerializeField]
	private UILabel _enterEmailLabel;

	[SerializeField]
	private GuiRotationIndicator _loginIndicator;

	/// <summary>
	/// Handle of the running Login coroutine; Authenticate stops any previous one before starting
	/// another.
	/// </summary>
	private Coroutines.ICoroutineID loggingInCoroutine;

	public override TavernState StateType
	{
		get
		{
			return TavernState.Register;
		}
	}

	private void Awake()
	{
		Hide();
	}

	public override void Back()
	{
		base.Tavern.Close();
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		Show();
		_loginIndicator.gameObject.active = false;
		_username.text = string.Empty;
		_password.text = string.Empty;
		loggingInCoroutine = null;
	}

	protected override void OutroStarted(TavernScreen nextState)
	{
		Services.CoroutineManager.StopCoroutine(loggingInCoroutine);
		loggingInCoroutine = null;
		// Aborts a request still in progress when leaving the screen.
		Services.PlayerAccount.Abort();
	}

	private void GUI_Create()
	{
		Authenticate(true);
	}

	private void GUI_HaveAccount()
	{
		base.Tavern.ChangeTo(TavernState.Login);
	}

	/// <summary>
	/// Checks run in order (empty fields, email format, password length), and the first failure
	/// shows its message and returns.
	/// </summary>
	private void Authenticate(bool registerAccount)
	{
		if (string.IsNullOrEmpty(_username.text) || string.IsNullOrEmpty(_password.text))
		{
			Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_Login_RequiresUserAndPass"));
			return;
		}
		if (!IsValidEmail(_username.text))
		{
			Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_Login_ValidEmailRequired"));
			return;
		}
		if (!IsValidPassword(_password.text))
		{
			Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_Login_ValidPasswordRequired"));
			return;
		}
		Debug.Log("Email validated");
		Services.CoroutineManager.StopCoroutine(loggingInCoroutine);
		loggingInCoroutine = Services.CoroutineManager.StartCoroutine(Login(_username.text, _password.text, Services.LocalProfile.LastUsedNick, Services.GameSettings.GameRegion, registerAccount));
	}

	private IEnumerator Login(string username, string password, string nick, MagickaServerUtil.Region region, bool registerAccount)
	{
		MagickaServer.Client.Interfaces.IAccount account = Services.PlayerAccount;
		// Any earlier request that left the account out of Initialized is aborted before a new one
		// starts.
		if (account.Status != AccountStatus.Initialized)
		{
			account.Abort();
		}
		// Credentials are cached on the profile before the outcome is known.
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
		// Polls once per frame until the request completes, turning the indicator each time.
		while (account.Status != AccountStatus.RequestCompleted)
		{
			_loginIndicator.RotateIndicator();
			yield return null;
		}
		_loginIndicator.gameObject.active = false;
		if (account.Result == MagickaServer.Client.Result.Success)
		{
			Services.LocalProfile.SetBuddyId(account.BuddyId);
			if (Services.LocalProfile.LastUsedNick != nick)
			{
				Services.LocalProfile.ChangeBuddyNick(nick);
			}
			Services.ProfileClouder.TryLoadProfile(0f);
			base.Tavern.ChangeTo(TavernState.Multiplayer);
		}
		else
		{
			// An aborted request ends quietly with no message.
			if (account.Result == MagickaServer.Client.Result.Abort)
			{
				yield break;
			}
			if (account.Result == MagickaServer.Client.Result.Failure)
			{
				// The error both selects the localized key and is passed as an int.
				Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Network_Error_" + account.Error, (int)account.Error));
			}
		}
	}

	/// <summary>
	/// On success, decodes the profile from base64 data; otherwise the data is logged as error
	/// text.
	/// </summary>
	private static void GetRequestResult(string data, Clouder.RequestResult result)
	{
		if (result == Clouder.RequestResult.Success)
		{
			Debug.Log("Profile data loaded from cloud successfully.");
			Services.LocalProfile.LoadFromBase64(data);
		}
		else
		{
			Debug.Log("Error getting cloud profile data: " + data);
		}
	}

	private void GUI_UserNameDone()
	{
	}

	private void GUI_PasswordDone()
	{
		// Submitting the password field triggers account creation.
		GUI_Create();
	}

	private bool IsValidEmail(string email)
	{
		if (string.IsNullOrEmpty(email.Trim()))
		{
			return false;
		}
		// Needs a local part of letters, digits or ._%+-, then @, a domain, a dot and at least two
		// letters, ignoring case. MailAddress then parses it as a second check, and any exception
		// counts as invalid.
		Regex regex = new Regex("^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,}$", RegexOptions.IgnoreCase);
		if (!regex.IsMatch(email))
		{
			Debug.Log("Regex fail");
			return false;
		}
		try
		{
			System.Net.Mail.MailAddress mailAddress = new System.Net.Mail.MailAddress(email);
			Utility.UnusedVar(mailAddress);
			return true;
		}
		catch
		{
			Debug.Log("MailAddress fail");
			return false;
		}
	}

	private bool IsValidPassword(string pwd)
	{
		// The only rule is a minimum length of 6, so "abcde" fails and "abcdef" passes.
		if (pwd == null || pwd.Length < 6)
		{
			return false;
		}
		return true;
	}

	private void FixedUpdate()
	{
		if (_enterEmailLabel != null)
		{
			// The email hint shows only while the username is empty and its field is not selected.
			NGUITools.SetActive(_enterEmailLabel.gameObject, string.IsNullOrEmpty(_username.text) && !_username.selected);
		}
	}
}
