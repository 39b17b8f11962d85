/*
 * Forwards unlocked achievements to Steam through the ManagedSteam wrapper. The constructor
 * subscribes to the listener's OnUnlocked event, and each unlock sets one achievement and then
 * calls StoreStats to upload it. Destroy drops the Steam reference and unsubscribes.
 * ReuploadAchievements sets a whole batch and calls StoreStats once, only if at least one set
 * succeeded. Every entry point logs an error and returns when Steam is missing.
 */
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using UnityEngine;


public class SteamAchievements {
    private Steam steamInterface;
    private AchievementListener achievementListener;

    public SteamAchievements(Steam steamInterface, AchievementListener listener) {
        if (steamInterface == null) {
            Debug.LogError("Steam is not initialized");
            // With a null Steam interface the listener is not subscribed either, so the object
            // does nothing.
            return;
        }

        this.steamInterface = steamInterface;
        this.achievementListener = listener;
        listener.OnUnlocked += GotAchievement;
    }

    public void Destroy() {
        // With the reference cleared first, an unlock that still arrives logs an error instead of
        // calling Steam.
        steamInterface = null;
        if (achievementListener != null) {
            achievementListener.OnUnlocked -= GotAchievement;
        }
    }

    private void GotAchievement(ItemIdAchievement item) {
        if (steamInterface == null) {
            Debug.LogError("Steam is not initialized");
            return;
        }

        // StoreStats is skipped when the set fails, so nothing is uploaded for that unlock.
        if (!steamInterface.Stats.SetAchievement(item.Id)) {
            Debug.LogError("Could not set achivement " + item.Id);
            return;
        }

        Debug.Log("Uploading achivement: " + item.Id);
        steamInterface.Stats.StoreStats();
    }

    public void ReuploadAchievements(IEnumerable<ItemIdAchievement> achievements) {
        if (steamInterface == null) {
            Debug.LogError("Steam is not initialized");
            return;
        }
        int successfulUnlocks = 0;
        int totalAchievements = 0;

        foreach(ItemIdAchievement achievement in achievements) {
            ++totalAchievements;
            if (!steamInterface.Stats.SetAchievement(achievement.Id)) {
                Debug.LogError("Could not set achivement " + achievement.Id);
            } else {
                ++successfulUnlocks;
            }
        }

        if (successfulUnlocks > 0) {
            Debug.Log("Uploading " + successfulUnlocks + " achievements");
            steamInterface.Stats.StoreStats();
        }

        // Example: 5 achievements with 2 failed sets logs "Uploading 3 achievements" and then
        // "Failed uploading 2 achievements".
        if (successfulUnlocks != totalAchievements) {
            Debug.Log("Failed uploading " + (totalAchievements - successfulUnlocks) + " achievements");
        }
    }
}
