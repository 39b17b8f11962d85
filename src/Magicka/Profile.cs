/*
 * Holds the local player's profile: money, unlocked items and spells, active use items, three
 * buddy lists, achievement bytes and account settings, and hands scene, town, difficulty and
 * equipment state to an inner server part and peer part. Most mutating methods end in SendUpdate,
 * which marks the profile unsaved, raises OnGlobalUpdate and tells both parts to send their own
 * updates. Bulk operations set SuppressEvents first so only one update goes out at the end. Saving
 * writes a header, this class's fields, then the server and peer blocks in a fixed order into
 * memory, encrypts it and writes it to a file or a Base64 string; loading reads that same order
 * back. CreateProfile loads the file at the persistent data path or falls back to defaults from
 * the logic data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Coroutines;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

/// <summary>
/// Contains the most important information on the player, both locally and
/// on the server.
/// </summary>
public class Profile : IBuddyProvider, IPeerProfile, IProfile, IServerProfile
{
    /// <summary>
    /// Written as the first Int32 of every saved profile; LoadAndCheckProfileHeader rejects any
    /// stream whose first Int32 differs, which is how a wrong or damaged file is told apart before
    /// any field is read.
    /// </summary>
    private const int MagicValue = 870;
    /// <summary>
    /// Combined with the platform's persistent data path in CreateProfile to form the single local
    /// save file path.
    /// </summary>
    private const string ProfileFileName = "Profile";

    /// <summary>
    /// Called whenever the profile is updated
    /// </summary>
    public event Action<IProfile> OnGlobalUpdate;

    /// <summary>
    /// Subscribers are attached directly to the inner server object's event, so they receive the
    /// server part as the argument, not this Profile.
    /// </summary>
    public event Action<IServerProfile> OnServerUpdate
    {
        add
        {
            this.server.OnServerUpdate += value;
        }
        remove
        {
            this.server.OnServerUpdate -= value;
        }
    }

    /// <summary>
    /// Same forwarding as OnServerUpdate, but to the peer part; handlers receive the peer object.
    /// </summary>
    public event Action<IPeerProfile> OnPeerUpdate
    {
        add
        {
            this.peer.OnPeerUpdate += value;
        }
        remove
        {
            this.peer.OnPeerUpdate -= value;
        }
    }

    /// <summary>
    /// Gates the fallback in Load to a file with ".old" appended; with this false, the &amp;&amp;
    /// short-circuits and a failed load goes straight to the corrupted-file message.
    /// </summary>
    private static readonly bool UseBackup = false;

    // For convenience
    private ProfileImplementation.Server server;

    // For convenience
    private ProfileImplementation.Peer peer;

    /// <summary>
    /// A set of all the player's unlocked equipments and other items
    /// </summary>
    private HashSet<ItemId> unlockedAllItems;

    /// <summary>
    /// A set of all the player's unlocked equipments (not spells) and other items
    /// </summary>
    private HashSet<ItemId> unlockedItems;

    /// <summary>
    /// A set of the player's unlocked spells
    /// </summary>
    private HashSet<ItemIdMagic> unlockedMagics;

    /// <summary>
    /// The player's current equipped "use" items, e.g. Jolly Rogers, Masks etc.
    /// </summary>
    private HashSet<ItemIdUse> activeUseItems;

    /// <summary>
    /// A hash set of all the player's friendly buddies
    /// </summary>
    private HashSet<IBuddy> friendlyBuddies;

    /// <summary>
    /// A hash set of all the player's saved but non-friendly buddies
    /// </summary>
    private HashSet<IBuddy> savedBuddies;

    /// <summary>
    /// A hash set of all the player's blacklisted buddies
    /// </summary>
    private HashSet<IBuddy> blacklistedBuddies;

    /// <summary>
    /// Opaque bytes produced by AchievementListener.Serialize; this class only stores, saves and
    /// reloads them with a length prefix.
    /// </summary>
    private byte[] achievementData;

    /// <summary>
    /// The amount of money the player has
    /// </summary>
    private int money;

    private Guid userGuid;
    /// <summary>
    /// Extra flag data that is written and read as its own block after the user GUID in the save
    /// format.
    /// </summary>
    private ProfileBoolData additionalData;

    /// <summary>
    /// Setting this through the property raises an update only when the value actually changes.
    /// </summary>
    private AccountId lastJoinedHost;

    /// <summary>
    /// The facebook linking setting which is used for newly created accounts in
    /// DLC and above worlds.
    /// </summary>
    private FacebookOption facebookSettings;

    /// <summary>
    /// Read by ShouldOverwrite to decide whether a full import needs confirmation, and saved as a
    /// single byte.
    /// </summary>
    private ProfileCloudStatus cloudStatus;

    private bool savePassword;

    /// <summary>
    /// Backing field for SuppressEvents; when true, SendUpdate returns without marking changes or
    /// notifying anyone.
    /// </summary>
    private bool suppressEvents;

    /// <summary>
    /// Full path of the encrypted save file used by Save and Load.
    /// </summary>
    private string path;

    public Profile(string path)
    {
        // The constructor builds empty state only; it never touches the disk, so callers must call
        // Load or SetDefaultData afterwards, as CreateProfile does.
        this.path = path;
        this.unlockedAllItems = new HashSet<ItemId>();
        this.unlockedItems = new HashSet<ItemId>();
        this.unlockedMagics = new HashSet<ItemIdMagic>();
        this.activeUseItems = new HashSet<ItemIdUse>();
        // All three buddy sets use the same comparer, so Contains and Remove on them match buddies
        // by that comparer rather than by reference.
        this.friendlyBuddies = new HashSet<IBuddy>(MagickaServer.Client.Implementation.Buddy.Comparer);
        this.savedBuddies = new HashSet<IBuddy>(MagickaServer.Client.Implementation.Buddy.Comparer);
        this.blacklistedBuddies = new HashSet<IBuddy>(MagickaServer.Client.Implementation.Buddy.Comparer);
        // Peer and server must exist before the DoSavePassword assignment below, because that
        // setter calls SendUpdate, which calls into both parts while events are not yet
        // suppressed.
        this.peer = new ProfileImplementation.Peer(this);
        this.server = new ProfileImplementation.Server(this);

        this.money = 0;
        // Goes through the property, so it also clears CachedPassword and sends an update;
        // CachedPassword is set again to empty just after.
        this.DoSavePassword = false;
        this.facebookSettings = FacebookOption.Undecided;
        this.cloudStatus = ProfileCloudStatus.Unclouded;
        this.userGuid = Guid.NewGuid();
        this.additionalData = new ProfileBoolData(this);

        this.CachedUsername = string.Empty;
        this.CachedPassword = string.Empty;
        this.LastUsedNick = string.Empty;

        // Also pushes the flag down to the peer and server parts via the property setter.
        this.SuppressEvents = false;
    }

    /// <summary>
    /// Setting this keeps the flag in sync on this object and both inner parts, so one assignment
    /// silences every update source during a bulk change.
    /// </summary>
    private bool SuppressEvents
    {
        get
        {
            return this.suppressEvents;
        }
        set
        {
            this.suppressEvents = value;
            this.peer.SuppressEvents = value;
            this.server.SuppressEvents = value;
        }
    }

    /// <summary>
    /// Return the scene the player should load first, e.g. start in the second
    /// tutorial level
    /// </summary>
    public SceneId StartLevel
    {
        get
        {
            return this.server.StartLevel;
        }
        set
        {
            this.server.StartLevel = value;
        }
    }

    /// <summary>
    /// The amount of money the player has
    /// </summary>
    public int Money
    {
        get
        {
            return this.money;
        }
        // Plain assignment: changing money does not call SendUpdate, so no listener is told and
        // UnsavedChanges is not set by this setter.
        set
        {
            this.money = value;
        }
    }

    public bool DoSavePassword
    {
        get
        {
            return this.savePassword;
        }
        // Turning the option off wipes the cached password at once, so a later SaveToStream never
        // has a password to write; turning it on leaves the cached value as is.
        set
        {
            this.savePassword = value;
            if (!this.savePassword)
            {
                this.CachedPassword = string.Empty;
            }
            this.SendUpdate();
        }
    }

    
    public int FriendlyBuddyCount
    {
        get
        {
            return this.friendlyBuddies.Count;
        }
    }
    public int SavedBuddyCount
    {
        get
        {
            return this.savedBuddies.Count;
        }
    }
    public int BlacklistedBuddyCount
    {
        get
        {
            return this.blacklistedBuddies.Count;
        }
    }

    public IBuddy Buddy
    {
        get
        {
            return this.peer.Buddy;
        }
    }

    /// <summary>
    /// Set to true by each non-suppressed SendUpdate and back to false only after a successful
    /// Save.
    /// </summary>
    public bool UnsavedChanges { get; private set; }

    public string CachedUsername { get; set; }

    public string CachedPassword { get; set; }

    /// <summary>
    /// Only ChangeBuddyNick, loading, SetDefaultData and Clear change this; an empty value is what
    /// lets ChangeBuddyNick fall back to its default nick.
    /// </summary>
    public string LastUsedNick { get; private set; }

    /// <summary>
    /// The user's facebook setting for new dlc accounts
    /// </summary>
    public FacebookOption FacebookSettings
    {
        get
        {
            return this.facebookSettings;
        }
        set
        {
            this.facebookSettings = value;
        }
    }

    public AccountId LastJoinedHost
    {
        get
        {
            return this.lastJoinedHost;
        }
        set
        {
            // The comparison avoids sending an update when the same host is assigned again.
            if (this.lastJoinedHost != value)
            {
                this.lastJoinedHost = value;
                this.SendUpdate();
            }
        }
    }

    private static string GetRandomWizardName()
    {
        return "Wizard";
    }

    public void SetBuddyId(AccountId id)
    {
        // Builds a new buddy from the given id and the current nick, with both boolean flags
        // false, passes it through Utility.ReplaceWithFacebookBuddy and replaces the peer's buddy
        // with the result.
        this.peer.Buddy = Utility.ReplaceWithFacebookBuddy(MagickaServer.Client.Implementation.Buddy.CreateBuddy(id, this.peer.Buddy.Nick, false, false, Logger.Instance));
        this.SendUpdate();
    }

    public bool HasBuddyId
    {
        get
        {
            // True once a valid account id has been assigned, for example by SetBuddyId.
            return this.peer.Buddy.Id != AccountId.Invalid;
        }
    }

    /// <summary>
    /// Sets the player's nick, truncated to 11 characters. An empty nick is
    /// ignored unless no nick has been used yet.
    /// </summary>
    public void ChangeBuddyNick(string newNick)
    {
        // Null or empty input keeps the current nick if one was ever set; only when no nick exists
        // yet does it substitute the default name.
        if (string.IsNullOrEmpty(newNick))
        {
            if (string.IsNullOrEmpty(this.LastUsedNick))
            {
                newNick = "ProfileWizard";
            }
            else
            {
                return;
            }
        }

        // For example "Archmagician99" has 14 characters and is stored as "Archmagicia", its first
        // 11.
        if (newNick.Length > 11)
        {
            newNick = newNick.Substring(0, 11);
        }

        // The nick is stored both here, for the save file, and on the peer buddy, which is what
        // peer serialization carries.
        this.LastUsedNick = newNick;
        this.peer.Buddy.Nick = newNick;
        this.SendUpdate();
    }

    public void UnlockAllLevels()
    {
        // Each UnlockLevel and UnlockTown call would otherwise send its own update; with
        // suppression only the single SendUpdate at the end goes out.
        this.SuppressEvents = true;
        foreach (SceneId thescene in Services.StaticDatabase.GetScenes())
        {
            // Scenes flagged SuperSecret stay locked even by this unlock-everything call.
            if (!thescene.SuperSecret)
            {
                UnlockLevel(thescene);
            }
        }
        foreach (TownId town in Services.StaticDatabase.GetTowns())
        {
            UnlockTown(town);
        }
        this.SuppressEvents = false;
        this.SendUpdate();
    }

    public void UnlockAllItems()
    {
        // Suppression also covers the recursive unlocks that UnlockItem performs for item sets.
        this.SuppressEvents = true;
        foreach (ItemId e in Services.StaticDatabase.GetItems())
        {
            this.UnlockItem(e);
        }
        this.SuppressEvents = false;
        this.SendUpdate();
    }

    internal static IProfile CreateProfile()
    {
        string profileFile = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, Profile.ProfileFileName);
        Profile profile = new Profile(profileFile);

        // Load returns false both when the file is missing and when it could not be read; either
        // way the profile starts from default data and is not saved here.
        if (!profile.Load())
        {
            UnityEngine.Debug.Log("No profile found at: " + profileFile);
            profile.SetDefaultData();
        }

        return profile;
    }

    /// <summary>
    /// Gets a list of all the unlocked items of a given type
    /// </summary>
    /// <typeparam name="T">The type of items to fetch</typeparam>
    /// <param name="profile">Profile to fetch unlocked items from</param>
    /// <returns>A list of unlocked items of the given type</returns>
    public static List<T> GetUnlockedItemsOfType<T>(IProfile profile) where T : ItemId
    {
        // Filters by runtime type with the as cast, so subclasses of T are included and items of
        // other types are skipped without error.
        List<T> res = new List<T>();
        foreach (ItemId item in profile.GetAllUnlockedItems())
        {
            T ti = item as T;
            if (ti != null)
            {
                res.Add(ti);
            }
        }
        return res;
    }

    /// <summary>
    /// Each starting item is unlocked first because ActivateEquip and ActivateUseItem do nothing
    /// for items that are not in unlockedItems.
    /// </summary>
    private void SetStartingItems()
    {
        foreach (ItemId item in Services.LogicData.GetStartingItems())
        {
            this.UnlockItem(item);
            if (item is ItemIdEquip)
            {
                this.ActivateEquip((ItemIdEquip)item);
            }
            else if (item is ItemIdUse)
            {
                this.ActivateUseItem((ItemIdUse)item);
            }
        }
    }

    /// <summary>
    /// Unlocks only, with no activation; it also runs after a full Base64 import so that items from
    /// the logic data are present even if the imported profile lacks them.
    /// </summary>
    private void UnlockStartingItems()
    {
        foreach (ItemId item in Services.LogicData.GetUnlockedItems())
        {
            this.UnlockItem(item);
        }
    }

    /// <summary>
    /// Resets the profile to the default values given by the StaticLogicData
    /// </summary>
    private void SetDefaultData()
    {
        // The whole reset runs with events suppressed so the many setter and unlock calls below
        // produce one update at the end.
        this.SuppressEvents = true;

        // Goes to the server part, and UnlockLevel below reads it back from there.
        this.StartLevel = Services.LogicData.StartingLevel;

        this.LastUsedNick = string.Empty;
        this.LastJoinedHost = AccountId.Invalid;

        // The start level and, if defined, the scene after it are unlocked, so a new player can
        // reach the second level immediately.
        this.UnlockLevel(this.StartLevel);

        if (StartLevel.NextScene != null)
        {
            this.UnlockLevel(this.StartLevel.NextScene);
        }

        foreach (SceneId scene in Services.LogicData.GetStartingLevels())
        {
            this.UnlockLevel(scene);
        }
        foreach (TownId town in Services.LogicData.GetStartingTowns())
        {
            this.UnlockTown(town);
        }

        this.SetStartingItems();
        this.UnlockStartingItems();

        // Takes a snapshot of the global achievement listener when one exists; otherwise an empty
        // array is stored, so achievementData is never null after a reset.
        if (AchievementListener.Global != null)
        {
            this.achievementData = AchievementListener.Global.Serialize();
        }
        else
        {
            this.achievementData = new byte[] { };
        }

        this.money = Services.LogicData.StartingMoney;

        this.DoSavePassword = false;
        this.facebookSettings = FacebookOption.Undecided;
        this.cloudStatus = ProfileCloudStatus.Unclouded;

        // A reset gets a fresh random GUID and a new flag data block, so no identity is carried
        // over from the previous state.
        this.userGuid = Guid.NewGuid();
        this.additionalData = new ProfileBoolData(this);

        this.SuppressEvents = false;
        // Events are re-enabled before this call, otherwise SendUpdate would return at once and no
        // listener would learn of the reset.
        this.SendUpdate();
    }

    /// <summary>
    /// Check if a scene is unlocked
    /// </summary>
    /// <param name="sceneId">Scene</param>
    /// <returns>
    /// Returns true if scene is unlocked, otherwise false.
    /// Will also return false if scene is null.
    /// </returns>
    public bool IsUnlocked(SceneId sceneId)
    {
        return this.server.IsUnlocked(sceneId);
    }

    public bool IsUnlocked(TownId townId)
    {
        return this.server.IsUnlocked(townId);
    }

    public bool IsEpisodeUnlocked(string episodeName)
    {
        return this.server.IsEpisodeUnlocked(episodeName);
    }

    /// <summary>
    /// Check if a scene is visited
    /// </summary>
    /// <param name="sceneId">Scene</param>
    /// <returns>
    /// Returns true if scene is visited, otherwise false.
    /// Will also return false if scene is null.
    /// </returns>
    public bool Visited(SceneId sceneId)
    {
        return this.server.Visited(sceneId);
    }

    public bool Visited(TownId townId)
    {
        return this.server.Visited(townId);
    }


    public IEnumerable<SceneId> UnlockedLevels()
    {
        return this.server.UnlockedLevels();
    }

    public IEnumerable<TownId> UnlockedTowns()
    {
        return this.server.UnlockedTowns();
    }

    public DifficultySetting Difficulty
    {
        get
        {
            return this.server.Difficulty;
        }
        set
        {
            this.server.Difficulty = value;
        }
    }

    public void UnlockLevel(SceneId sceneId)
    {
        // The server part reports whether anything changed; an update is sent only in that case,
        // so unlocking an already unlocked level is silent.
        if (this.server.UnlockLevel(sceneId))
            this.SendUpdate();
    }

    public void SetLevelState(SceneId scene, SceneId.ItemState state)
    {
        // Same pattern as UnlockLevel: each of these level setters forwards to the server and
        // sends an update only when it returns true.
        if (this.server.SetLevelState(scene, state))
            this.SendUpdate();
    }

    public void SetLevelStarNumber(SceneId scene, int number, bool hard)
    {
        if (this.server.SetLevelStarNumber(scene, number, hard))
            this.SendUpdate();
    }

    public void SetLevelClearCount(SceneId scene, int count)
    {
        if (this.server.SetLevelClearCount(scene, count))
            this.SendUpdate();
    }

    public void SetLevelSurvivalCount(SceneId scene, int count)
    {
        if (this.server.SetLevelSurvivalCount(scene, count))
            this.SendUpdate();
    }

    public SceneId.ItemState GetLevelState(SceneId scene)
    {
        return this.server.GetLevelState(scene);
    }

    public void UnlockTown(TownId townId)
    {
        if(this.server.UnlockTown(townId))
            this.SendUpdate();
    }

    public void VisitLevel(SceneId sceneId)
    {
        if (this.server.VisitLevel(sceneId))
            this.SendUpdate();
    }

    public void VisitTown(TownId townId)
    {
        if (this.server.VisitTown(townId))
            this.SendUpdate();
    }

    /// <summary>
    /// Returns an enumerator over all the items which have been unlocked by the player
    /// </summary>
    /// <returns>An enumerator of items</returns>
    public IEnumerable<ItemId> GetAllUnlockedItems()
    {
        // Returns the live set, which includes spells, use items, sets and equipment; enumerating
        // it while this profile adds or removes items throws InvalidOperationException.
        return this.unlockedAllItems;
    }

    /// <summary>
    /// Returns an enumerator over all the items which have been unlocked by the player,
    /// magic spells are not included in this collection
    /// </summary>
    /// <returns>An enumerator of unlocked items that are not spells</returns>
    public IEnumerable<ItemId> GetUnlockedItems()
    {
        // Everything in unlockedAllItems except spells, which UnlockItem routes only to
        // unlockedMagics.
        return this.unlockedItems;
    }

    /// <summary>
    /// Returns an enumerator over all the spell-items which have been unlocked by the player
    /// </summary>
    /// <returns>An enumerator of unlocked spell items</returns>
    public IEnumerable<ItemIdMagic> GetUnlockedMagics()
    {
        return this.unlockedMagics;
    }

    public TownId.ShopInfo GetTotalShopInfo()
    {
        return this.server.GetTotalShopInfo();
    }

    public byte[] GetAchievementData()
    {
        return this.achievementData;
    }
    
    public void UpdateAchievementData(byte[] data)
    {
        // Replaces the array reference without copying and sends an update so the new data is
        // saved.
        this.achievementData = data;
        this.SendUpdate();
    }

    /// <summary>
    /// Activates a given ItemIdEquip, if it is unlocked it will be applied immediately
    /// </summary>
    /// <param name="item">ItemIdEquip to activate</param>
    public void ActivateEquip(ItemIdEquip item)
    {
        // Only items in unlockedItems can be equipped, so locked equipment and spells are ignored
        // and send no update.
        if (this.unlockedItems.Contains(item))
        {
            this.peer.ActivateEquip(item);
            this.SendUpdate();
        }
    }

    /// <summary>
    /// Deactivates a given ItemIdEquip
    /// </summary>
    /// <param name="item">ItemIdEquip to deactivate</param>
    public void DeactivateEquip(ItemIdEquip item)
    {
        // Unlike ActivateEquip there is no unlock check, and an update is sent even if the item
        // was not active.
        this.peer.DeactivateEquip(item);
        this.SendUpdate();
    }

    /// <summary>
    /// Replaces the current active equipment of the given type and sets the new
    /// given one active.
    /// </summary>
    /// <param name="type">The equipment type to replace</param>
    /// <param name="newItem">The item to activate</param>
    public void ReplaceEquip(EquipableItem.ItemType type, ItemIdEquip newItem)
    {
        // No unlock check here either; the peer part decides how the slot of the given type is
        // replaced.
        this.peer.ReplaceEquip(type, newItem);
        this.SendUpdate();
    }

    /// <summary>
    /// Check if that the given equipment for the given slot is active
    /// </summary>
    /// <param name="type"></param>
    /// <param name="equip"></param>
    public bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip equip)
    {
        return this.peer.IsEquipActive(type, equip);
    }

    /// <summary>
    /// Return all active gear items
    /// </summary>
    /// <returns>All active gear items</returns>
    public IEnumerable<ItemIdEquip> GetActiveEquips()
    {
        return this.peer.GetActiveEquips();
    }

    /// <summary>
    /// Activate the given item
    /// </summary>
    /// <param name="item">The item to activate</param>
    public void ActivateUseItem(ItemIdUse item)
    {
        // Active use items form a set, so activating an already active item does not duplicate it,
        // though an update is still sent.
        if (this.unlockedItems.Contains(item))
        {
            this.activeUseItems.Add(item);
            this.SendUpdate();
        }
    }

    /// <summary>
    /// Replace the current active item with a new one
    /// </summary>
    /// <param name="newItem">The new item</param>
    public void ReplaceActiveUseItem(ItemIdUse newItem)
    {
        if (this.unlockedItems.Contains(newItem))
        {
            // Clearing first leaves exactly one active use item afterwards; a locked newItem
            // leaves the current set untouched.
            this.activeUseItems.Clear();
            this.activeUseItems.Add(newItem);
            this.SendUpdate();   
        }
    }

    public void AddConsumable(ItemId item, int count)
    {
        // Non-consumable items are ignored entirely, so no count changes and no update is sent.
        if (!item.IsConsumable)
        {
            return;
        }
        // Unlocking first matters because UnlockItem resets ConsumeCount to 0 on a first unlock;
        // for a new item with count 3 the result is 0 + 3 = 3, not stale count + 3.
        if (!this.IsUnlocked(item))
        {
            this.UnlockItem(item);
        }
        // The count lives on the ItemId object itself, so it is shared by every reference to that
        // item.
        item.ConsumeCount += count;
        this.SendUpdate();
    }

    public void ConsumeItem(ItemId item)
    {
        if (!item.IsConsumable)
        {
            return;
        }

        // Decrements first, then checks for exactly zero; at zero the item is taken out of both
        // unlocked sets and from its active slot.
        item.ConsumeCount--;

        if (item.ConsumeCount == 0)
        {
            if (this.unlockedAllItems.Contains(item))
            {
                this.unlockedAllItems.Remove(item);
            }
            if (this.unlockedItems.Contains(item))
            {
                this.unlockedItems.Remove(item);
            }

            // Use items are dropped from the active set and equipment is deactivated on the peer,
            // so a used-up item is not left equipped.
            if (item is ItemIdUse)
            {
                ItemIdUse ius = (ItemIdUse)item;
                if (this.activeUseItems.Contains(ius))
                {
                    this.activeUseItems.Remove(ius);
                }
            }
            else if (item is ItemIdEquip)
            {
                ItemIdEquip iee = (ItemIdEquip)item;
                this.peer.DeactivateEquip(iee);
            }
        }

        // An update is sent on every consumption, not only when the item runs out.
        this.SendUpdate();
    }

    /// <summary>
    /// Return all active use items
    /// </summary>
    /// <returns>All active use items</returns>
    public IEnumerable<ItemIdUse> GetActiveUseItems()
    {
        return this.activeUseItems;
    }

    /// <summary>
    /// Unlock the given item
    /// </summary>
    /// <param name="item">The item to unlock</param>
    public void UnlockItem(ItemId item)
    {
        // True only when the item was not unlocked before; it drives set expansion and the state
        // reset below, so re-unlocking a known item adds nothing new.
        bool unlocked = !this.unlockedAllItems.Contains(item);
        this.unlockedAllItems.Add(item);

        // Spells go only to unlockedMagics and never to unlockedItems, which is why IsUnlocked
        // checks the magic set separately.
        if (item is ItemIdMagic)
        {
            this.unlockedMagics.Add((ItemIdMagic)item);
        }
        else if (item is ItemIdUse) // Pets etc.
        {
            this.unlockedItems.Add(item);
            // Use items such as pets become active as soon as they are unlocked.
            this.ActivateUseItem((ItemIdUse)item);
        }
        else if (item is ItemIdSet && unlocked)
        {
            // A set is expanded only on its first unlock; each contained item goes through
            // UnlockItem again, so nested sets expand recursively.
            ItemId[] itemsToUnlock = ((ItemIdSet)item).GetItemsToUnlock();
            if (itemsToUnlock != null)
            {
                foreach (ItemId i in itemsToUnlock)
                {
                    this.UnlockItem(i);
                }
            }

            SceneId[] scenesToUnlock = ((ItemIdSet)item).GetScenesToUnlock();
            if (scenesToUnlock != null)
            {
                foreach (SceneId t in scenesToUnlock)
                {   
                    this.UnlockLevel(t);
                }
            }

            TownId[] townsToUnlock = ((ItemIdSet)item).GetTownsToUnlock();
            if (townsToUnlock != null)
            {
                foreach (TownId t in townsToUnlock)
                {
                    this.UnlockTown(t);
                }
            }

            // The set item itself also counts as unlocked, after its contents.
            this.unlockedItems.Add(item);
        }
        else
        {
            // An item set that was already unlocked also lands here, so it is re-added without
            // being expanded again.
            this.unlockedItems.Add(item);
        }

        if (unlocked)
        {
            // On a first unlock the state is forced to Unlocked and a consumable's count starts at
            // 0; callers like AddConsumable and ReadItem set the real count afterwards.
            item.State = ItemId.ItemState.Unlocked;

            if (item.IsConsumable)
            {
                item.ConsumeCount = 0;
            }

            this.SendUpdate();
        }
    }

    /// <summary>
    /// Checks if the player has unlocked the given item
    /// </summary>
    /// <param name="item">The item to check against</param>
    /// <returns>Returns true if the item has been unlocked, false otherwise</returns>
    public bool IsUnlocked(ItemId item)
    {
        // Spells are looked up in the magic set and everything else in unlockedItems, matching
        // where UnlockItem puts them.
        if (item is ItemIdMagic)
        {
            return this.unlockedMagics.Contains((ItemIdMagic)item);
        }
        return this.unlockedItems.Contains(item);
    }

    public string GetUserId()
    {
        // Returns Unity's device identifier, not the profile's stored userGuid.
        return SystemInfo.deviceUniqueIdentifier;
    }

    public ProfileBoolData GetAdditionalData()
    {
        return this.additionalData;
    }

    public void AddToFriends(IBuddy buddy)
    {
        // Early out if it is already in the list
        foreach (IBuddy cb in this.friendlyBuddies) // Slow!
        {
            // Matches by the inner id value of the buddy's account id; a buddy already among
            // friends returns without any change or update.
            if (cb.Id.Id == buddy.Id.Id)
            {
                return;
            }
        }

        bool changedValue = false;
        // Adding to friends also removes the buddy from the saved and blacklisted sets, so a buddy
        // sits in at most one list.
        changedValue |= this.friendlyBuddies.Add(buddy);
        bool contains = this.savedBuddies.Remove(buddy);
        changedValue |= contains;
        contains = this.blacklistedBuddies.Remove(buddy);
        changedValue |= contains;

        if (changedValue)
        {
            // The network host is told only when something changed and only if a host exists.
            if (Services.NetworkHost != null)
            {
                Services.NetworkHost.AddGentleman(buddy);
            }
            this.SendUpdate();
        }
    }

    public void AddToSaved(IBuddy buddy)
    {
        // Facebook friends are never put on the saved list.
        if (buddy.FacebookFriend)
        {
            return;
        }

        // Early out if it is already in a list
        // This callback is slow also, but these things happen rarely.
        foreach (IBuddy cb in this.savedBuddies)
        {
            // A buddy already in any of the three lists is left where it is, so saving never
            // demotes a friend or lifts a blacklisting.
            if (cb.Id.Id == buddy.Id.Id)
            {
                return;
            }
        }
        foreach (IBuddy cb in this.friendlyBuddies)
        {
            if (cb.Id.Id == buddy.Id.Id)
            {
                return;
            }
        }
        foreach (IBuddy cb in this.blacklistedBuddies)
        {
            if (cb.Id.Id == buddy.Id.Id)
            {
                return;
            }
        }

        bool changedValue = false;
        // After the early outs these removals only matter when the comparer matches where the Id
        // comparison did not; the result still flags a change when the add succeeds.
        changedValue |= this.friendlyBuddies.Remove(buddy);
        changedValue |= this.savedBuddies.Add(buddy);
        // Remove also from blacklist (because there is no other good place)
        changedValue |= this.blacklistedBuddies.Remove(buddy);

        if (changedValue)
        {
            this.SendUpdate();
        }
    }

    public void AddToBlacklist(IBuddy buddy)
    {
        // Early out if it is already in the list
        foreach (IBuddy cb in this.blacklistedBuddies) // Slow!
        {
            // An already blacklisted buddy is left as is and no host call is made.
            if (cb.Id.Id == buddy.Id.Id)
            {
                return;
            }
        }

        bool changedValue = false;
        // Blacklisting removes the buddy from friends and saved first, keeping the lists
        // exclusive, then tells the network host if one exists.
        changedValue |= this.friendlyBuddies.Remove(buddy);
        changedValue |= this.savedBuddies.Remove(buddy);
        changedValue |= this.blacklistedBuddies.Add(buddy);

        if (changedValue)
        {
            if (Services.NetworkHost != null)
            {
                Services.NetworkHost.AddJerk(buddy);
            }
            this.SendUpdate();
        }
    }

    public void SaveIfStranger(IBuddy buddy)
    {
        // Uses the sets' comparer; a buddy already known in any list is left alone and no update
        // is sent.
        if(this.friendlyBuddies.Contains(buddy) || this.savedBuddies.Contains(buddy) || this.blacklistedBuddies.Contains(buddy))
        {
            return;
        }
        this.savedBuddies.Add(buddy);
        this.SendUpdate();
    }

    public bool IsFriend(IBuddy buddy)
    {
        return this.friendlyBuddies.Contains(buddy);
    }

    public bool IsSaved(IBuddy buddy)
    {
        return this.savedBuddies.Contains(buddy);
    }

    public bool IsBlacklisted(IBuddy buddy)
    {
        return this.blacklistedBuddies.Contains(buddy);
    }

    public void RemoveBuddy(IBuddy buddy)
    {
        // The |= keeps the flag true if any of the three removals found the buddy, so an update is
        // sent only when one did.
        bool changedValue = false;
        changedValue |= this.friendlyBuddies.Remove(buddy);
        changedValue |= this.savedBuddies.Remove(buddy);
        changedValue |= this.blacklistedBuddies.Remove(buddy);

        if (changedValue)
        {
            this.SendUpdate();
        }
    }

    /// <summary>
    /// Goes through this Profile and removes all the friendly and blacklisted
    /// Buddies which are Facebook friends
    /// </summary>
    public void ClearAllFacebookFriends()
    {
        // Buddies are gathered first because removing from a HashSet while enumerating it throws
        // InvalidOperationException; no update is sent after the removal.
        List<IBuddy> remove = new List<IBuddy>();
        foreach (IBuddy buddy in this.friendlyBuddies)
        {
            if (buddy.FacebookFriend)
            {
                remove.Add(buddy);
            }
        }
        foreach (IBuddy buddy in this.blacklistedBuddies)
        {
            if (buddy.FacebookFriend)
            {
                remove.Add(buddy);
            }
        }
        foreach (IBuddy buddy in remove)
        {
            this.friendlyBuddies.Remove(buddy);
            this.blacklistedBuddies.Remove(buddy);
        }
    }

    public IEnumerable<IBuddy> GetFriendlyBuddies()
    {
        return this.friendlyBuddies;
    }

    public IEnumerable<IBuddy> GetSavedBuddies()
    {
        return this.savedBuddies;
    }

    public IEnumerable<IBuddy> GetBlacklistedBuddies()
    {
        return this.blacklistedBuddies;
    }

    /// <summary>
    /// Serialize this profile without the sensitive content e.g. password and unlocks
    /// </summary>
    /// <returns></returns>
    public byte[] PeerSerialize()
    {
        // Delegates to the peer part; the result is what CreateRemotePeerProfile and Update with a
        // peer-level packet expect.
        return this.peer.PeerSerialize();
    }

    /// <summary>
    /// Serialize this profile without the non-sensitive content
    /// </summary>
    /// <returns></returns>
    public byte[] ServerSerialize()
    {
        return this.server.ServerSerialize();
    }

    public void SendUpdate()
    {
        // While suppressed, nothing is marked unsaved either, so bulk operations must call
        // SendUpdate after lifting suppression.
        if (this.SuppressEvents)
        {
            return;
        }

        this.UnsavedChanges = true;

        if (this.OnGlobalUpdate != null)
        {
            // Global listeners run before the server and peer parts send their own updates.
            this.OnGlobalUpdate(this);
        }

        this.server.SendUpdate();
        this.peer.SendUpdate();
    }

    /// <summary>
    /// Updates the profile with the given update packet
    /// </summary>
    /// <param name="rawData">Data packet as byte array</param>
    public void Update(byte[] rawData)
    {
        using (MemoryStream ms = new MemoryStream(rawData))
        {
            using (BinaryReader reader = new BinaryReader(ms))
            {
                // The first Int32 of the packet selects which part handles it, and the position is
                // reset to 0 so that part reads the packet from its start, level field included.
                ProfileImplementation.SerializationLevel level =
                    (ProfileImplementation.SerializationLevel)reader.ReadInt32();
                reader.BaseStream.Position = 0L;
                if (level == ProfileImplementation.SerializationLevel.Server)
                {
                    this.server.Update(ProfileImplementation.FileVersion._2, reader);
                }
                else
                {
                    this.peer.Update(ProfileImplementation.FileVersion._2, reader);
                }
            }
        }
    }

    /// <summary>
    /// Constructs a remote profile for a player from an update packet
    /// </summary>
    /// <param name="rawData">Update packet</param>
    /// <returns>A remote profile for a player</returns>
    public static IPeerProfile CreateRemotePeerProfile(byte[] rawData)
    {
        // Remote profiles are bare inner parts with a null owner, filled from the packet and not
        // linked to any local Profile.
        ProfileImplementation.Peer profile = new ProfileImplementation.Peer(null);
        profile.Update(rawData);
        return profile;
    }

    public static IServerProfile CreateRemoteServerProfile(byte[] rawData)
    {
        ProfileImplementation.Server profile = new ProfileImplementation.Server(null);
        profile.Update(rawData);
        return profile;
    }

    /// <summary>
    /// Two Int32 values: the magic value, then the format version; saving always writes version _1.
    /// </summary>
    private static void SaveProfileHeader(BinaryWriter writer)
    {
        writer.Write(Profile.MagicValue);
        writer.Write((int)ProfileImplementation.FileVersion._1);
    }

    private static bool LoadAndCheckProfileHeader(BinaryReader reader, out ProfileImplementation.FileVersion version)
    {
        // On a wrong magic value the out version is still assigned, as out parameters require, but
        // callers discard it because false is returned.
        int magic = reader.ReadInt32();
        if (magic != Profile.MagicValue)
        {
            version = ProfileImplementation.FileVersion._2;
            return false;
        }
        version = (ProfileImplementation.FileVersion)reader.ReadInt32();
        return true;
    }

    private void SaveItem(ItemId item, BinaryWriter writer)
    {
        // Item record: PermaId string, state byte, and for consumables a count byte; ReadItem must
        // read the same fields in the same order.
        writer.Write(item.PermaId);
        byte state = (byte)item.State;
        writer.Write(state);
        if (item.IsConsumable)
        {
            // The count is stored as one byte, so only its low eight bits are kept; for example
            // 300 is written as 44.
            byte count = (byte)item.ConsumeCount;
            writer.Write(count);
        }
    }

    private void ReadItem(
        BinaryReader reader,
        StaticDatabase database,
        ProfileImplementation.FileVersion version,
        bool increment = false)
    {
        // The item object comes from the static database, so state and count are set on that
        // shared instance.
        string itemid = reader.ReadString();
        ItemId item = database.GetItemFromPermaId(itemid);

        // UnlockItem runs before the saved state and count are applied, because a first unlock
        // overwrites the state and resets the count to 0.
        this.UnlockItem(item);

        item.State = (ItemId.ItemState)reader.ReadByte();

        if (item.IsConsumable)
        {
            int count = (int)reader.ReadByte();
            // In incremental mode the larger of the saved and current counts wins; for example
            // saved 3 and current 5 leave 5, so an items-only import never lowers a count.
            if (increment)
            {
                item.ConsumeCount = Mathf.Max(count, item.ConsumeCount);
            }
            else
            {
                item.ConsumeCount = count;
            }
        }

        // Use items are activated here as in UnlockItem; the separate active list read by
        // LoadVersionRelease adds to the same set afterwards.
        if (item is ItemIdUse)
        {
            this.ActivateUseItem((ItemIdUse)item);
        }
    }

    /// <summary>
    /// Field order here must match LoadVersionRelease exactly, since the format has no field tags:
    /// header, money, password flag and optional password, facebook option, username, nick, host
    /// id, items, active use items, three buddy lists, achievements, GUID, flag data, cloud status,
    /// then the server and peer blocks.
    /// </summary>
    private void SaveToStream(BinaryWriter writer)
    {
        SaveProfileHeader(writer);

        writer.Write(this.money);

        writer.Write(this.DoSavePassword);
        if (this.DoSavePassword)
        {
            writer.Write(this.CachedPassword);
        }

        // OptLater is replaced by Undecided in the live field itself before writing, so saving
        // both stores and changes that setting.
        if (this.facebookSettings == FacebookOption.OptLater)
        {
            this.facebookSettings = FacebookOption.Undecided;
        }
        writer.Write((int)this.facebookSettings);

        writer.Write(this.CachedUsername);
        writer.Write(this.LastUsedNick);
        // The host id is written as the 16 bytes of its GUID, which LoadVersionRelease reads back
        // with ReadBytes(16).
        writer.Write(this.LastJoinedHost.Id.ToByteArray());

        writer.Write(this.unlockedAllItems.Count);
        foreach (ItemId item in this.unlockedAllItems)
        {
            this.SaveItem(item, writer);
        }

        writer.Write(this.activeUseItems.Count);
        foreach (ItemIdUse item in this.activeUseItems)
        {
            writer.Write(item.PermaId);
        }

        writer.Write(this.friendlyBuddies.Count);
        foreach (IBuddy buddy in this.friendlyBuddies)
        {
            buddy.Serialize(writer);
        }

        writer.Write(this.savedBuddies.Count);
        foreach (IBuddy buddy in this.savedBuddies)
        {
            buddy.Serialize(writer);
        }

        writer.Write(this.blacklistedBuddies.Count);
        foreach (IBuddy buddy in this.blacklistedBuddies)
        {
            buddy.Serialize(writer);
        }

        // Achievements are a length-prefixed byte block; null is written as length 0 and loads
        // back as an empty array.
        if (this.achievementData != null)
        {
            writer.Write(this.achievementData.Length);
            writer.Write(this.achievementData);
        }
        else
        {
            writer.Write(0);
        }
        writer.Write(this.userGuid.ToByteArray());
        this.additionalData.Write(writer);
        writer.Write((byte)this.cloudStatus);

        // The server and peer blocks go last so LoadVersionRelease can hand the rest of the stream
        // to them in the same order.
        this.server.ServerSerialize(writer);
        this.peer.PeerSerialize(writer);

        writer.Flush();
    }

    /// <summary>
    /// Writes the same header and item records as SaveToStream, followed by the active use item
    /// ids, for the ItemsOnly export mode.
    /// </summary>
    private void SaveItemsOnlyToStream(BinaryWriter writer)
    {
        Profile.SaveProfileHeader(writer);

        writer.Write(this.unlockedAllItems.Count);
        foreach (ItemId item in this.unlockedAllItems)
        {
            writer.Write(item.PermaId);
            byte state = (byte)item.State;
            writer.Write(state);
            if (item.IsConsumable)
            {
                byte count = (byte)item.ConsumeCount;
                writer.Write(count);
            }
        }

        writer.Write(this.activeUseItems.Count);
        foreach (ItemIdUse item in this.activeUseItems)
        {
            writer.Write(item.PermaId);
        }
    }

    private bool LoadItemsOnlyFromStream(BinaryReader reader)
    {
        ProfileImplementation.FileVersion version;
        if (!Profile.LoadAndCheckProfileHeader(reader, out version))
        {
            return false;
        }

        // Only the item block is read, each item with increment set, so existing unlocks are kept
        // and counts only go up.
        this.SuppressEvents = true;

        StaticDatabase database = Services.StaticDatabase;

        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            this.ReadItem(reader, database, version, true);
        }

        this.SuppressEvents = false;
        return true;
    }

    /// <summary>
    /// Saves this profile to the local profile file
    /// </summary>
    /// <returns>Whether or not the save was successful</returns>
    public bool Save()
    {
        // The whole profile is built in memory first and the file is created only after that
        // succeeds, so an error while serializing does not touch the existing file.
        try
        {
            using (MemoryStream mstream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(mstream, Services.TextEncoding))
                {
                    this.SaveToStream(writer);
                    // File.Create truncates any existing file before the encrypted bytes are
                    // written.
                    using (FileStream outStream = File.Create(this.path))
                    {
                        ProfileUtility.EncryptStream(mstream, outStream);
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Error saving to " + this.path + ": " + e.Message + "\n" + e.StackTrace);
            return false;
        }

        // Reached only when no exception occurred, so a failed save leaves UnsavedChanges as it
        // was.
        this.UnsavedChanges = false;
        return true;
    }

    private bool LoadVersionRelease(ProfileImplementation.FileVersion version, BinaryReader reader)
    {
        this.money = reader.ReadInt32();

        // Goes through the property, so a false flag also clears CachedPassword, and the flag must
        // be read before the password field that may follow it.
        this.DoSavePassword = reader.ReadBoolean();
        if (this.DoSavePassword)
        {
            this.CachedPassword = reader.ReadString();
        }

        this.facebookSettings = (FacebookOption)reader.ReadInt32();

        this.CachedUsername = reader.ReadString();
        this.LastUsedNick = reader.ReadString();
        this.LastJoinedHost = new AccountId(new Guid(reader.ReadBytes(16)));

        // Suppression starts after the account fields, so the property setters above can still
        // send updates; the item and buddy loops below send none, although AddToFriends and
        // AddToBlacklist still call the network host if one exists.
        this.SuppressEvents = true;

        StaticDatabase database = Services.StaticDatabase;
        int itemCount = 0;

        // All three item sets are cleared before reading, so the file fully replaces the current
        // unlocks rather than merging with them.
        this.unlockedAllItems.Clear();
        this.unlockedItems.Clear();
        this.unlockedMagics.Clear();
        itemCount = reader.ReadInt32();
        for (int i = 0; i < itemCount; ++i)
        {
            this.ReadItem(reader, database, version);
        }

        this.activeUseItems.Clear();
        itemCount = reader.ReadInt32();
        for (int i = 0; i < itemCount; ++i)
        {
            string permaid = reader.ReadString();
            ItemId item = database.GetItemFromPermaId(permaid);
            // Active use items are added by id without an unlock check, on top of those already
            // activated by ReadItem.
            this.activeUseItems.Add((ItemIdUse)item);
        }

        this.friendlyBuddies.Clear();
        itemCount = reader.ReadInt32();
        for (int i = 0; i < itemCount; ++i)
        {
            // Buddies are restored through the normal add methods, so their list rules apply while
            // loading.
            this.AddToFriends(MagickaServer.Client.Implementation.Buddy.Deserialize(reader));
        }

        this.savedBuddies.Clear();
        itemCount = reader.ReadInt32();
        for (int i = 0; i < itemCount; ++i)
        {
            this.AddToSaved(MagickaServer.Client.Implementation.Buddy.Deserialize(reader));
        }

        this.blacklistedBuddies.Clear();
        itemCount = reader.ReadInt32();
        for (int i = 0; i < itemCount; ++i)
        {
            this.AddToBlacklist(MagickaServer.Client.Implementation.Buddy.Deserialize(reader));
        }

        itemCount = reader.ReadInt32();
        this.achievementData = reader.ReadBytes(itemCount);
        this.userGuid = new Guid(reader.ReadBytes(16));
        this.additionalData.Read(version, reader);

        // The cloud status byte exists only from version _1 on; older files keep the current
        // value.
        if (version >= ProfileImplementation.FileVersion._1)
        {
            this.cloudStatus = (ProfileCloudStatus)reader.ReadByte();
        }

        // Events are enabled again before the server and peer parts read their blocks, so updates
        // from those parts are not suppressed.
        this.SuppressEvents = false;

        this.server.Update(version, reader);
        this.peer.Update(version, reader);

        return true;
    }

    private bool LoadCurrentVersion(ProfileImplementation.FileVersion version, BinaryReader reader)
    {
        // Versions below _0 get default data instead of a read, though LoadFromMemory already
        // returns false for them before this point.
        if (version >= ProfileImplementation.FileVersion._0)
        {
            return this.LoadVersionRelease(version, reader);
        }
        else
        {
            this.SetDefaultData();
            return true;
        }
    }

    private bool LoadFromMemory(BinaryReader reader)
    {
        ProfileImplementation.FileVersion version;
        // A wrong magic value logs an error and shows the corrupted-file message to the player
        // before failing.
        if (!Profile.LoadAndCheckProfileHeader(reader, out version))
        {
            Debug.LogError("Invalid magic value in the profile file " + this.path);
            Services.MessageHandler.ShowMessage(
                Services.TextFetcher.Fetch("Profile_FileCorrupted"));
            return false;
        }
        if (version < ProfileImplementation.FileVersion._0)
        {
            Debug.LogError("Profile is in version '" + version + "', but we have no handler for this.");
            return false;
        }

        // The result of LoadCurrentVersion is not used; once the header checks pass this method
        // reports success.
        this.LoadCurrentVersion(version, reader);
        return true;
    }

    private bool LoadFromFile(string filepath)
    {
        try
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (FileStream inputStream = File.OpenRead(filepath))
                {
                    // The file is decrypted fully into memory before any field is parsed; any
                    // exception from opening, decrypting or parsing is logged and turned into
                    // false.
                    ProfileUtility.DecryptStream(inputStream, ms);
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        return this.LoadFromMemory(reader);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error during file read: " + e.Message + "\n" + e.StackTrace);
            return false;
        }
    }

    private bool Load()
    {
        // A missing file returns false without a message, so a first start silently gets default
        // data in CreateProfile.
        if (!File.Exists(this.path))
        {
            return false;
        }

        bool ret = this.LoadFromFile(this.path);
        if (!ret)
        {
            if (UseBackup && File.Exists(this.path + ".old") && LoadFromFile(this.path + ".old"))
            {
                Debug.Log("loaded profile backup");
            }
            else
            {
                Services.MessageHandler.ShowMessage(
                    Services.TextFetcher.Fetch("Profile_FileCorrupted"));
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Layout before encryption: mode as UInt32, current UTC time as Int64, then the full or
    /// items-only body; on any exception the method returns the text "ERROR".
    /// </summary>
    public string Base64Encode(ProfileSerializeMode mode)
    {
        string result = "ERROR";
        try
        {
            using (MemoryStream mstream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(mstream, Services.TextEncoding))
                {
                    // Write magic + serialization mode
                    writer.Write((uint)mode);
                    // Write storyboard date string
                    DateTime now = DateTime.UtcNow;
                    writer.Write(now.ToBinary());
                    // Write profile data
                    if (mode == ProfileSerializeMode.Full)
                    {
                        this.SaveToStream(writer);
                    }
                    else if (mode == ProfileSerializeMode.ItemsOnly)
                    {
                        this.SaveItemsOnlyToStream(writer);
                    }

                    using (MemoryStream outst = new MemoryStream())
                    {
                        // Encrypt and base64-encode
                        ProfileUtility.EncryptStream(mstream, outst);
                        // Returns from inside the using blocks; the boolean passed to Base64Encode
                        // is also passed to Base64Decode on the reading side.
                        return ProfileUtility.Base64Encode(outst.ToArray(), true);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error creating savefile: " + e.Message);
        }

        return result;
    }

    public void LoadFromBase64(string data)
    {
        byte[] tmpData;
        // A false result from decoding is reported as a checksum mismatch and nothing is loaded.
        bool ok = ProfileUtility.Base64Decode(data, out tmpData, true);
        if (!ok)
        {
            Debug.LogError("Profile checksums do not match!");
            return;
        }

        try
        {
            using (MemoryStream decryptStream = new MemoryStream())
            {
                // Memory access on "s" is read only, deny write to avoid compatibility problems
                // between .net and mono
                using (MemoryStream s = new MemoryStream(tmpData, false))
                {
                    ProfileUtility.DecryptStream(s, decryptStream);
                }
                using (BinaryReader reader = new BinaryReader(decryptStream))
                {
                    ProfileSerializeMode mode = (ProfileSerializeMode)reader.ReadUInt32();
                    // Read away storyboard date
                    reader.ReadInt64();
                    bool change = false;
                    if (mode == ProfileSerializeMode.Full)
                    {
                        // The local password setting, password and username are saved before the
                        // full load and put back afterwards, so importing a profile never replaces
                        // this device's credentials.
                        bool savePass = this.DoSavePassword;
                        string pass = this.CachedPassword;
                        string user = this.CachedUsername;
                        change = LoadFromMemory(reader);
                        if (change)
                        {
                            // Starting items from the logic data are unlocked again after a
                            // successful import.
                            this.UnlockStartingItems();
                        }
                        this.DoSavePassword = savePass;
                        this.CachedPassword = pass;
                        this.CachedUsername = user;
                    }
                    else if (mode == ProfileSerializeMode.ItemsOnly)
                    {
                        // An items-only import merges unlocks into the current profile instead of
                        // replacing it.
                        change = LoadItemsOnlyFromStream(reader);
                    }
                    else
                    {
                        Debug.LogError("Unknown profile serialization mode");
                    }
                    if (change)
                    {
                        // Any successful import is written to the local file at once.
                        this.Save();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error during stream read: " + e.Message + "\n" + e.StackTrace);
        }
    }

    public ProfileOverwriteMode ShouldOverwrite(string base64data)
    {
        byte[] tmpData;
        bool ok = ProfileUtility.Base64Decode(base64data, out tmpData, true);
        if (!ok)
        {
            Debug.LogError("Profile checksums do not match!");
            return ProfileOverwriteMode.Error;
        }
        try
        {
            using (MemoryStream decryptStream = new MemoryStream())
            {
                // Memory access on "s" is read only, deny write to avoid compatibility problems
                // between .net and mono
                using (MemoryStream s = new MemoryStream(tmpData, false))
                {
                    ProfileUtility.DecryptStream(s, decryptStream);
                }
                using (BinaryReader reader = new BinaryReader(decryptStream))
                {
                    ProfileSerializeMode mode = (ProfileSerializeMode)reader.ReadUInt32();
                    // Read away storyboard date
                    reader.ReadInt64();
                    if (mode == ProfileSerializeMode.Full)
                    {
                        // A full import over a profile that has never been clouded asks for
                        // confirmation; once clouded it overwrites automatically, and items-only
                        // imports always do.
                        if (this.cloudStatus == ProfileCloudStatus.Unclouded)
                        {
                            return ProfileOverwriteMode.Confirm;
                        }
                        else
                        {
                            return ProfileOverwriteMode.Auto;
                        }
                    }
                    else if (mode == ProfileSerializeMode.ItemsOnly)
                    {
                        return ProfileOverwriteMode.Auto;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error during stream read: " + e.Message + "\n" + e.StackTrace);
        }

        // Reached on a decoding exception or on a mode that is neither Full nor ItemsOnly.
        return ProfileOverwriteMode.Error;
    }

    public void SetCloudStatus(ProfileCloudStatus status)
    {
        this.cloudStatus = status;
        // Only the HasClouded status sends an update; other statuses change the field silently.
        if (status == ProfileCloudStatus.HasClouded)
        {
            this.SendUpdate();
        }
    }

    public void Clear()
    {
        this.unlockedAllItems.Clear();
        this.unlockedItems.Clear();
        this.unlockedMagics.Clear();
        this.activeUseItems.Clear();
        this.friendlyBuddies.Clear();
        this.savedBuddies.Clear();
        this.blacklistedBuddies.Clear();
        this.money = 0;
        this.facebookSettings = FacebookOption.Undecided;
        // Through the property, this also clears CachedPassword and sends an update while events
        // are not suppressed.
        this.DoSavePassword = false;
        this.userGuid = Guid.NewGuid();
        this.additionalData = new ProfileBoolData(this);
        this.CachedUsername = string.Empty;
        this.CachedPassword = string.Empty;
        this.LastUsedNick = string.Empty;
        // The global achievement state is cleared first, so SetDefaultData below takes its
        // snapshot from the cleared listener when one exists.
        AchievementListener.Clear();
        this.achievementData = new byte[] { };

        this.server.Clear();
        this.peer.Clear();
        // Ends with the same defaults a new profile gets, including starting levels, towns, items
        // and money.
        this.SetDefaultData();
    }

    #region DEPRECATED

    /// <summary>
    /// Returns the number of gentlemen in the generic gentlemen list.
    /// </summary>
    public int GentlemenCount
    {
        get
        {
            // Same value as FriendlyBuddyCount.
            return this.friendlyBuddies.Count;
        }
    }

    /// <summary>
    /// Returns the number of ex-gentlemen in the generic jerk list.
    /// </summary>
    public int JerkCount
    {
        get
        {
            // Same value as BlacklistedBuddyCount.
            return this.blacklistedBuddies.Count;
        }
    }

    public IEnumerable<IBuddy> GetAllGentlemens()
    {
        return this.friendlyBuddies;
    }
    public IEnumerable<IBuddy> GetAllJerks()
    {
        return this.blacklistedBuddies;
    }
    #endregion
}
