using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Owns the achievement triggers (its children), turns their unlocks into unlocked achievements in the
/// local profile and tells the listeners (Steam).
/// </summary>
public class AchievementListener : MonoBehaviour
{
    public delegate void UnlockedFunc(ItemIdAchievement achievement);

    public static AchievementListener Global { get; private set; }

    public event UnlockedFunc OnUnlocked;

    private AchievementEventSimple[] events;

    private AchievementEventSimple[] Events
    {
        get
        {
            if (events == null)
            {
                events = GetComponentsInChildren<AchievementEventSimple>(true);
            }
            return events;
        }
    }

    /// <summary>
    /// Resets all triggers and starts those whose achievement is locked in the (cleared) profile.
    /// </summary>
    public static void Clear()
    {
        if (Global == null)
        {
            return;
        }

        foreach (AchievementEventSimple e in Global.Events)
        {
            e.Disable(true);
            e.Reset();
        }
        Global.EnableAll();
    }

    /// <summary>
    /// The progress of all triggers.
    /// </summary>
    public byte[] Serialize()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Services.TextEncoding))
            {
                AchievementEventSimple[] all = Events;
                writer.Write(all.Length);
                foreach (AchievementEventSimple e in all)
                {
                    writer.Write(e.name);
                    writer.Write(e.Progress);
                    writer.Write(e.UnlockSent);
                }
            }
            return stream.ToArray();
        }
    }

    internal void Unlock(AchievementEventSimple source)
    {
        ItemIdAchievement achievement = source.Achievement;
        if (achievement == null)
        {
            return;
        }

        IProfile profile = Services.LocalProfile;
        if (!profile.IsUnlocked(achievement))
        {
            Debug.Log("Achievement unlocked: " + achievement.Id);
            profile.UnlockItem(achievement);

            if (Services.HudGui != null && Services.HudGui.ItemMsgGui != null)
            {
                Services.HudGui.ItemMsgGui.ShowItem(achievement, false);
            }

            if (OnUnlocked != null)
            {
                OnUnlocked(achievement);
            }
        }

        foreach (AchievementEventSimple e in Events)
        {
            if (e.Achievement == achievement)
            {
                e.Disable(false);
            }
        }
    }

    private void EnableAll()
    {
        foreach (AchievementEventSimple e in Events)
        {
            e.Enable();
        }
    }

    private void Awake()
    {
        Global = this;
    }

    private void Start()
    {
        EnableAll();
    }

    private void OnDestroy()
    {
        if (Global == this)
        {
            Global = null;
        }
    }
}
