using System;
using System.Collections;
using MagickaServer.Client.Interfaces;
using UnityEngine;

/// <summary>
/// Keeps the local profile in the cloud: stores it on the server for the logged-in account and
/// fetches it back, asking the player when a cloud profile would replace an uncloud local one.
/// </summary>
public class ProfileClouder
{
    public enum Status
    {
        Unknown,
        Active,
        Updating,
        LoggingIn
    }

    private IMagickaPeer peer;
    private IProfile profile;
    private CloudCheckGui cloudCheckPrefab;
    private CloudCheckGui cloudCheck;
    private GuiCloudIndicator indicator;

    private bool active;
    private bool loggingIn;
    private int jobs;

    public ProfileClouder(IMagickaPeer peer, IProfile profile, CloudCheckGui cloudCheckPrefab, GuiCloudIndicator indicatorPrefab)
    {
        this.peer = peer;
        this.profile = profile;
        this.cloudCheckPrefab = cloudCheckPrefab;

        if (indicatorPrefab != null)
        {
            indicator = Services.GuiRoot.AttachPrefab(indicatorPrefab, GUIRoot.Anchor.TopRight);
        }
    }

    public Status CurrentStatus
    {
        get
        {
            if (loggingIn)
                return Status.LoggingIn;
            if (jobs > 0)
                return Status.Updating;
            if (IsActive)
                return Status.Active;
            return Status.Unknown;
        }
    }

    /// <summary> Whether the profile is kept in the cloud (cloud on and logged in). </summary>
    public bool IsActive
    {
        get { return active && Services.PlayerAccount.LoggedIn; }
    }

    /// <summary> Whether a cloud transfer is running. </summary>
    public bool JobInProgress
    {
        get { return jobs > 0; }
    }

    /// <summary>
    /// Turns the cloud on; logs in first through the cloud login window when needed.
    /// onDone gets whether the cloud is on.
    /// </summary>
    public void EnableCloud(CloudCheckGui.OnDoneFunc onDone)
    {
        if (Services.PlayerAccount.LoggedIn)
        {
            TryLoadProfile(0f);
            if (onDone != null)
                onDone(true);
            return;
        }

        loggingIn = true;
        GetCloudCheck().ActivateLogin(delegate(bool loggedIn)
        {
            loggingIn = false;
            if (loggedIn)
            {
                TryLoadProfile(0f);
            }
            if (onDone != null)
                onDone(loggedIn);
        });
    }

    public void DisableCloud()
    {
        active = false;
        profile.SetCloudStatus(ProfileCloudStatus.Unclouded);
    }

    public void HideIndicatorThisFrame()
    {
        if (indicator != null)
            indicator.HideThisFrame = true;
    }

    /// <summary>
    /// Fetches the cloud profile after a login and merges it into the local one. A timeout of 0 waits
    /// for the answer however long it takes.
    /// </summary>
    public void TryLoadProfile(float timeout)
    {
        if (!Services.PlayerAccount.LoggedIn)
        {
            return;
        }

        active = true;
        Services.CoroutineManager.StartCoroutine(LoadProfile(timeout));
    }

    /// <summary>
    /// Stores the local profile in the cloud when the cloud is on; onDone is called when it is stored,
    /// failed or timed out (or at once when the cloud is off).
    /// </summary>
    public void TrySendProfile(float timeout, Action onDone)
    {
        if (!IsActive)
        {
            if (onDone != null)
                onDone();
            return;
        }

        Services.CoroutineManager.StartCoroutine(SendProfile(timeout, onDone));
    }

    private IEnumerator LoadProfile(float timeout)
    {
        jobs++;
        SetIndicator(GuiCloudIndicator.IndicatorMode.Clouding);

        bool done = false;
        bool ok = false;
        string data = null;
        peer.LoadCloudProfile(delegate(bool success, string cloudData)
        {
            done = true;
            ok = success;
            data = cloudData;
        });

        float time = 0f;
        while (!done && (timeout <= 0f || time < timeout))
        {
            time += Time.deltaTime;
            yield return null;
        }

        if (!done || !ok)
        {
            Debug.Log("Could not get the cloud profile.");
            active = false;
            jobs--;
            SetIndicator(GuiCloudIndicator.IndicatorMode.Failure);
            yield break;
        }

        if (string.IsNullOrEmpty(data))
        {
            // Nothing in the cloud yet: this profile becomes the cloud profile
            jobs--;
            profile.SetCloudStatus(ProfileCloudStatus.HasClouded);
            Services.CoroutineManager.StartCoroutine(SendProfile(timeout, null));
            yield break;
        }

        ProfileOverwriteMode mode = profile.ShouldOverwrite(data);
        if (mode == ProfileOverwriteMode.Confirm)
        {
            bool answered = false;
            bool useCloud = false;
            GetCloudCheck().ActivateConfirm(delegate(bool result)
            {
                answered = true;
                useCloud = result;
            });
            while (!answered)
                yield return null;

            jobs--;
            profile.SetCloudStatus(ProfileCloudStatus.HasClouded);
            if (useCloud)
            {
                profile.LoadFromBase64(data);
                SetIndicator(GuiCloudIndicator.IndicatorMode.Success);
            }
            else
            {
                Services.CoroutineManager.StartCoroutine(SendProfile(timeout, null));
            }
        }
        else if (mode == ProfileOverwriteMode.Auto)
        {
            jobs--;
            profile.LoadFromBase64(data);
            profile.SetCloudStatus(ProfileCloudStatus.HasClouded);
            SetIndicator(GuiCloudIndicator.IndicatorMode.Success);
        }
        else
        {
            jobs--;
            SetIndicator(GuiCloudIndicator.IndicatorMode.Failure);
        }
    }

    private IEnumerator SendProfile(float timeout, Action onDone)
    {
        jobs++;
        SetIndicator(GuiCloudIndicator.IndicatorMode.Clouding);

        bool done = false;
        bool ok = false;
        peer.StoreCloudProfile(profile.Base64Encode(ProfileSerializeMode.Full), delegate(bool success)
        {
            done = true;
            ok = success;
        });

        float time = 0f;
        while (!done && (timeout <= 0f || time < timeout))
        {
            time += Time.deltaTime;
            yield return null;
        }

        jobs--;
        if (done && ok)
        {
            profile.SetCloudStatus(ProfileCloudStatus.HasClouded);
            SetIndicator(GuiCloudIndicator.IndicatorMode.Success);
        }
        else
        {
            Debug.Log("Could not store the profile in the cloud.");
            SetIndicator(GuiCloudIndicator.IndicatorMode.Failure);
        }

        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// A fresh window for each question: activating the login hides the confirm part and the other way round.
    /// </summary>
    private CloudCheckGui GetCloudCheck()
    {
        if (cloudCheck != null)
        {
            UnityEngine.Object.Destroy(cloudCheck.gameObject);
        }
        cloudCheck = Services.GuiRoot.AttachPrefab(cloudCheckPrefab, GUIRoot.Anchor.Center);
        return cloudCheck;
    }

    private void SetIndicator(GuiCloudIndicator.IndicatorMode mode)
    {
        if (indicator != null)
            indicator.CurrentIndicatorMode = mode;
    }
}
