using UnityEngine;

/// <summary>
/// Base of the achievement triggers that live under the <see cref="AchievementListener"/>. A trigger
/// listens while its achievement is locked; once it has sent its unlock the required number of times,
/// the listener unlocks the achievement.
/// </summary>
public abstract class AchievementEventSimple : MonoBehaviour
{
    [SerializeField]
    private ItemIdAchievement _achievement;
    [SerializeField]
    private int _requiredCount = 1;

    private AchievementListener listener;
    private int count;
    private bool unlockSent;
    private bool listening;

    public ItemIdAchievement Achievement
    {
        get { return _achievement; }
    }

    /// <summary> Whether this trigger has sent its unlock since the last reset. </summary>
    public bool UnlockSent
    {
        get { return unlockSent; }
    }

    /// <summary> Whether the achievement is unlocked in the local profile. </summary>
    public bool IsUnlocked
    {
        get { return _achievement != null && Services.LocalProfile.IsUnlocked(_achievement); }
    }

    public int Progress
    {
        get { return count; }
    }

    /// <summary> Starts listening, returns whether it succeeded. </summary>
    protected abstract bool DoEnable();

    /// <summary> Stops listening: on unlock, or when the listener stops all (fromParent). </summary>
    protected abstract void DoDisable(bool fromParent);

    protected void SendUnlocked()
    {
        if (unlockSent || !listening)
        {
            return;
        }

        count++;
        if (count < _requiredCount)
        {
            return;
        }

        unlockSent = true;
        if (listener != null)
        {
            listener.Unlock(this);
        }
    }

    public void Reset()
    {
        count = 0;
        unlockSent = false;
    }

    public void Enable()
    {
        if (!listening && !IsUnlocked)
        {
            listening = DoEnable();
        }
    }

    public void Disable(bool fromParent)
    {
        if (listening)
        {
            listening = false;
            DoDisable(fromParent);
        }
    }

    protected virtual void Awake()
    {
        Transform t = transform;
        while (t != null && listener == null)
        {
            listener = t.GetComponent<AchievementListener>();
            t = t.parent;
        }
    }

    protected virtual void OnDestroy()
    {
        Disable(true);
    }
}
