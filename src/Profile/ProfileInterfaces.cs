/*
 * Splits the player profile into a peer-facing part (buddy identity and active equips) and a
 * server-facing part (level and town unlocks, start level and difficulty). Each part has its own
 * byte serialization, Update method and change event. IProfile merges both parts with
 * IBuddyProvider and adds money, items, buddy lists, base64 import and export, cloud status and
 * saving. The events use the single-argument System Action, not the five- or six-argument forms
 * declared elsewhere.
 */
using System;
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;

public interface IPeerProfile
{
    event Action<IPeerProfile> OnPeerUpdate;

    IBuddy Buddy { get; }

    bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip item);

    IEnumerable<ItemIdEquip> GetActiveEquips();

    byte[] PeerSerialize();

    /// <summary>
    /// This method has the same signature as IServerProfile.Update. Through an IProfile reference,
    /// a call to Update is ambiguous and must be cast to IPeerProfile or IServerProfile. An
    /// implementing class can also give each interface its own explicit implementation.
    /// </summary>
    void Update(byte[] rawData);
}

public interface IServerProfile
{
    event Action<IServerProfile> OnServerUpdate;

    SceneId StartLevel { get; set; }

    /// <summary>
    /// This method is overloaded by key type (SceneId, TownId and, in IProfile, ItemId), and the
    /// overload is chosen by the argument's type.
    /// </summary>
    bool IsUnlocked(SceneId sceneId);

    SceneId.ItemState GetLevelState(SceneId scene);

    bool IsUnlocked(TownId townId);

    bool IsEpisodeUnlocked(string episodeName);

    IEnumerable<SceneId> UnlockedLevels();

    IEnumerable<TownId> UnlockedTowns();

    TownId.ShopInfo GetTotalShopInfo();

    DifficultySetting Difficulty { get; set; }

    byte[] ServerSerialize();

    void Update(byte[] rawData);

    void SendUpdate();
}

public interface IProfile : IBuddyProvider, IPeerProfile, IServerProfile
{
    event Action<IProfile> OnGlobalUpdate;

    int Money { get; set; }

    int FriendlyBuddyCount { get; }

    int SavedBuddyCount { get; }

    int BlacklistedBuddyCount { get; }

    bool UnsavedChanges { get; }

    FacebookOption FacebookSettings { get; set; }

    string CachedUsername { get; set; }

    string CachedPassword { get; set; }

    string LastUsedNick { get; }

    bool DoSavePassword { get; set; }

    AccountId LastJoinedHost { get; set; }

    void SetBuddyId(AccountId id);

    bool HasBuddyId { get; }

    void ChangeBuddyNick(string newNick);

    void UnlockAllLevels();

    void UnlockAllItems();

    void UnlockLevel(SceneId sceneId);

    void SetLevelState(SceneId scene, SceneId.ItemState state);

    void SetLevelStarNumber(SceneId scene, int number, bool hard);

    void SetLevelClearCount(SceneId scene, int count);

    void SetLevelSurvivalCount(SceneId scene, int count);

    void UnlockTown(TownId townId);

    void VisitLevel(SceneId sceneId);

    void VisitTown(TownId townId);

    IEnumerable<ItemId> GetAllUnlockedItems();

    IEnumerable<ItemId> GetUnlockedItems();

    IEnumerable<ItemIdMagic> GetUnlockedMagics();

    byte[] GetAchievementData();

    void UpdateAchievementData(byte[] data);

    void ActivateEquip(ItemIdEquip item);

    void DeactivateEquip(ItemIdEquip item);

    void ReplaceEquip(EquipableItem.ItemType type, ItemIdEquip item);

    void ActivateUseItem(ItemIdUse item);

    IEnumerable<ItemIdUse> GetActiveUseItems();

    /// <summary>
    /// The count defaults to 1 when omitted.
    /// </summary>
    void AddConsumable(ItemId item, int count = 1);

    void ConsumeItem(ItemId item);

    void UnlockItem(ItemId item);

    bool IsUnlocked(ItemId item);

    string GetUserId();

    ProfileBoolData GetAdditionalData();

    void AddToFriends(IBuddy buddy);

    void AddToSaved(IBuddy buddy);

    void AddToBlacklist(IBuddy buddy);

    void SaveIfStranger(IBuddy buddy);

    bool IsFriend(IBuddy buddy);

    bool IsSaved(IBuddy buddy);

    bool IsBlacklisted(IBuddy buddy);

    void RemoveBuddy(IBuddy buddy);

    void ClearAllFacebookFriends();

    IEnumerable<IBuddy> GetFriendlyBuddies();

    IEnumerable<IBuddy> GetSavedBuddies();

    IEnumerable<IBuddy> GetBlacklistedBuddies();

    /// <summary>
    /// Returns a bool that reports the outcome of the save.
    /// </summary>
    bool Save();

    /// <summary>
    /// The mode is either All, which Full aliases, or ItemsOnly. The encoded string is the form
    /// that LoadFromBase64 and ShouldOverwrite take.
    /// </summary>
    string Base64Encode(ProfileSerializeMode mode);

    void LoadFromBase64(string data);

    /// <summary>
    /// Compares incoming base64 data and returns Auto, Confirm or Error to tell the caller how to
    /// treat an overwrite.
    /// </summary>
    ProfileOverwriteMode ShouldOverwrite(string base64data);

    void SetCloudStatus(ProfileCloudStatus status);

    void Clear();
}
