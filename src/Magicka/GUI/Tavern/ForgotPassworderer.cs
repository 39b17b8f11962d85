using System;
using System.Collections;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using UnityEngine;

/// <summary>
/// Asks the account server to mail a password reset to an e-mail address.
/// </summary>
public class ForgotPassworderer
{
	public enum RequestResult
	{
		Success,
		DidntFind,
		Failure
	}

	private static ForgotPassworderer instance;

	public static ForgotPassworderer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ForgotPassworderer();
			}
			return instance;
		}
	}

	private ForgotPassworderer()
	{
	}

	/// <summary>
	/// Sends the request; onDone gets the answer later. Returns false if the request could not be sent.
	/// </summary>
	public bool DoRequestAsync(string email, Action<RequestResult> onDone)
	{
		if (string.IsNullOrEmpty(email))
		{
			return false;
		}
		IAccount account = Services.PlayerAccount;
		if (account.Status != AccountStatus.Available)
		{
			account.Abort();
		}
		account.ResetPassword(email);
		Services.CoroutineManager.StartCoroutine(WaitForAnswer(account, onDone));
		return true;
	}

	private IEnumerator WaitForAnswer(IAccount account, Action<RequestResult> onDone)
	{
		while (account.Status != AccountStatus.Done)
		{
			if (account.Status == AccountStatus.Available)
			{
				onDone(RequestResult.Failure);
				yield break;
			}
			yield return null;
		}
		if (account.Result == Result.Success)
		{
			onDone(RequestResult.Success);
		}
		else if (account.Error == MagickaServerUtil.Error.BadAccountLogin)
		{
			onDone(RequestResult.DidntFind);
		}
		else
		{
			Debug.Log("Password reset request failed: " + account.Error);
			onDone(RequestResult.Failure);
		}
	}
}
