using System.Collections;
using UnityEngine;

/// <summary>
/// Gui to ask if player wants to sync his Facebook Profile.
/// </summary>
public class FacebookWindowGUI : MonoBehaviour
{
    public delegate void OnDeactivate();

    [SerializeField]
    private GameObject _mainContainer;
    [SerializeField]
    private GameObject _waitContainer;

    [SerializeField]
    private AnimationActivator _window;

    private OnDeactivate onDeactivate;
    private GameObject facebookNewFriendIcon;
    private Coroutines.ICoroutineID waitForFacebookCoroutine;
    
    /// <summary>
    /// Invoked when the GameObject is destroyed. Pops "back back" gui stack.
    /// </summary>
    private void OnDestroy()
    {
        Services.PopBackAction(Deactivate);
    }

    /// <summary>
    /// Activates this GUI.
    /// </summary>
    /// <param name="callback">An callback to be called once done.</param>
    public void Activate(GameObject facebookNewFriendIcon, OnDeactivate callback = null)
    {
        if (onDeactivate != null && callback != null && onDeactivate != callback)
        {
            Debug.LogError("Sent two callbacks to enter name gui");
        }
        else
        {
            onDeactivate = callback;
        }

        this.facebookNewFriendIcon = facebookNewFriendIcon;
        
        _window.PlayIn();
        _mainContainer.SetActiveRecursively(true);
        _waitContainer.SetActiveRecursively(false);
        
        Services.PushBackAction(Deactivate);
    }

    /// <summary>
    /// Called from the Yes gui button.
    /// </summary>
    public void GUI_YES()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptIn;

        _mainContainer.SetActiveRecursively(false);
        _waitContainer.SetActiveRecursively(true);

        if (waitForFacebookCoroutine == null)
        {
            waitForFacebookCoroutine = Services.CoroutineManager.StartCoroutine(WaitForFacebook());
        }
    }

    /// <summary>
    /// Called from the Yes gui button (with relogin to asserte permissions).
    /// </summary>
    public void GUI_YES_Relogin()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptIn;

        _mainContainer.SetActiveRecursively(false);
        _waitContainer.SetActiveRecursively(true);

        if (waitForFacebookCoroutine == null)
        {
            waitForFacebookCoroutine = Services.CoroutineManager.StartCoroutine(WaitForFacebook(true));
        }
    }

    /// <summary>
    /// Wait for the facebook.
    /// </summary>
    private IEnumerator WaitForFacebook(bool relogin = false)
    {
        var counter = 0.4f;
        while (counter > 0.0f)
        {
            counter -= Time.fixedDeltaTime;
            yield return null;
        }

        Services.FacebookIntegration.SyncFriends(relogin);

        if (!Application.isEditor)
        {
            do
            {
                yield return null;
            } while (Services.FacebookIntegration.Result == 0);
        }

        Services.StatsOwner.SendData(new Stats.KeyValueData("connect_fb", false));

        waitForFacebookCoroutine = null;

        Deactivate();

        if (Services.FacebookIntegration.Result == -1)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("facebook_unknown_error"));
        }
        else if (facebookNewFriendIcon != null)
        {
            facebookNewFriendIcon.SetActiveRecursively(Services.FacebookIntegration.NumFriendsAdded > 0);
        }
    }

    /// <summary>
    /// Called from the No gui button.
    /// </summary>
    private void GUI_NO()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptOut;
        Deactivate();
    }

    /// <summary>
    /// Called from the Later gui button.
    /// </summary>
    private void GUI_LATER()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptLater;
        Deactivate();
    }
 
    /// <summary>
    /// Called from the Staying anonymous gui button.
    /// </summary>
    private void GUI_CANCEL()
    {
        Services.FacebookIntegration.Cancel();
        Deactivate();
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    public void Deactivate()
    {
        _window.PlayOut();
        Services.PopBackAction(Deactivate);

        if (waitForFacebookCoroutine != null)
        {
            Services.CoroutineManager.StopCoroutine(waitForFacebookCoroutine);
            waitForFacebookCoroutine = null;
        }

        if (onDeactivate != null)
        {
            onDeactivate();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is active.
    /// </summary>
    public bool Active
    {
        get { return _window.Visible; }
    }
}
