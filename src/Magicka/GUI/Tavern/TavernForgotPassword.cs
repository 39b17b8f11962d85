/*
 * Lets the player ask for a password reset from the Tavern by entering a username or email and
 * pressing send. GUI_Send starts an asynchronous request whose callback stores the result in
 * requestResult. The WaitForResponse coroutine polls that field each frame and then shows a
 * message matching the outcome. Starting the intro clears the input field, and starting the outro
 * stops the login coroutine and aborts the player account request.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;


public class TavernForgotPassword : TavernScreen
{
    [SerializeField]
    private UIInput _username = null;

    [SerializeField]
    private UILabel _enterEmailLabel = null;

    [SerializeField]
    private GuiRotationIndicator _loginIndicator = null;

    private Coroutines.ICoroutineID loggingInCoroutine = null;

    public override TavernState StateType
    {
        get { return TavernState.ForgotPassword; }
    }

    private void Awake()
    {
        Hide();
    }

    /// <summary>
    /// Going back always leads to the login state, which starts this screen's outro.
    /// </summary>
    public override void Back()
    {
        Tavern.ChangeTo(TavernState.Login);
    }

    protected override void IntroStarted(TavernScreen previousState)
    {
        Show();

        _loginIndicator.gameObject.active = false;

        // The field is cleared each time the screen opens, so text typed on an earlier visit does
        // not carry over.
        _username.text = string.Empty;

        loggingInCoroutine = null;
    }

    protected override void OutroStarted(TavernScreen nextState)
    {
        Services.CoroutineManager.StopCoroutine(loggingInCoroutine);

        loggingInCoroutine = null;

        Services.PlayerAccount.Abort();
    }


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

    void OnSaveChecked(bool isChecked)
    {
        Services.LocalProfile.DoSavePassword = isChecked;
    }


    ForgotPassworderer.RequestResult? requestResult;
    Coroutines.ICoroutineID waitForResponseCoroutine;
    /// <summary>
    /// A non-null waitForResponseCoroutine marks a request in flight, so only one request runs at a
    /// time.
    /// </summary>
    void GUI_Send()
    {
        if(waitForResponseCoroutine == null)
        {
            // Clearing the stored result first keeps WaitForResponse from acting on the previous
            // request's answer.
            requestResult = null;
            var success = ForgotPassworderer.Instance.DoRequestAsync(_username.text.Trim(), r => requestResult = r);
            // If the request does not start, no coroutine is stored, so a later press can try
            // again.
            if (success)
                waitForResponseCoroutine = Services.CoroutineManager.StartCoroutine(WaitForResponse());
        }
        else
        {
            Debug.Log("Trying to send request password request whilst sending password request. Be wary of the inevitable destruction of the universe.");
        }
    }

    private IEnumerator WaitForResponse()
    {
        while(!requestResult.HasValue) yield return null;

        // A result other than these three cases shows no message.
        switch (requestResult.Value)
        {
            case ForgotPassworderer.RequestResult.Success:
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_ForgotPassword_SuccessResponse"), null);
                break;
            case ForgotPassworderer.RequestResult.DidntFind:
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_ForgotPassword_DidntFindResponse"), null);
                break;
            case ForgotPassworderer.RequestResult.Failure:
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("Tavern_ForgotPassword_FailureResponse"), null);
                break;
        }

        // Clearing the id lets GUI_Send start a new request.
        waitForResponseCoroutine = null;
    }

    void GUI_UserNameDone()
    {
    }

    void GUI_PasswordDone()
    {
    }

    private bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email.Trim()))
            return false;

        const string MatchEmailPattern =
            @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$";

        Regex regex = new Regex(MatchEmailPattern, RegexOptions.IgnoreCase);

        if (!regex.IsMatch(email))
        {
            Debug.Log("Regex fail");
            return false;
        }

        try
        {
            System.Net.Mail.MailAddress eposten = new System.Net.Mail.MailAddress(email);
            Utility.UnusedVar(eposten);
            return true;
        }
        catch
        {
            Debug.Log("MailAddress fail");
            return false;
        }
    }

    void FixedUpdate()
    {
        if (_enterEmailLabel != null)
        {
            // The hint label shows only while the field is empty and not focused.
            NGUITools.SetActive(_enterEmailLabel.gameObject, string.IsNullOrEmpty(_username.text) && !_username.selected);
        }
    }
}
