/*
 * Declares the shared enums: difficulty, element and status flags, entity kinds, input layers,
 * network groups, profile modes, store errors, and Unity layer indices with matching bit masks.
 * Several enums give a second name to an existing value (Insane = Count, Add = Normal, Person =
 * Player, Full = All). A switch cannot have separate case labels for two names with the same
 * value, and ToString on such a value may return either name.
 */
using System;

public enum DifficultySetting
{
    Hard,
    Normal,
    /// <summary>
    /// Count is 2, the number of members before it, and Insane shares that value.
    /// </summary>
    Count,
    Insane = Count
}

public enum ElementLoadMode
{
    Normal,
    Danger,
    Opposing,
    Clear,
    Add = Normal
}

/// <summary>
/// Every element is one bit from 2 up to 8192, and bit 1 is never assigned, so elements can be
/// combined and tested with bitwise operators.
/// </summary>
[Flags]
public enum Elements
{
    None = 0,
    Water = 2,
    Fire = 4,
    Earth = 8,
    Cold = 16,
    Thunder = 32,
    Life = 64,
    Ice = 128,
    Steam = 256,
    Shield = 512,
    Physical = 1024,
    Oil = 2048,
    Half = 4096,
    Piercing = 8192,
    /// <summary>
    /// Thirteen is the number of element flags from Water to Piercing, stored as a plain number. As
    /// bits, 13 is 1 | 4 | 8, so it should not be masked against other values.
    /// </summary>
    Count = 13,
    /// <summary>
    /// -16385 is ~16384, which sets every bit except bit 14. That covers all thirteen elements, the
    /// unused bit 1 and all bits above 16384.
    /// </summary>
    All = -16385
}

public enum EntitySubType
{
    None,
    Flying,
    Any
}

public enum EntityType
{
    Dummy,
    Player,
    Enemy,
    SpellObject,
    Familiar,
    None,
    /// <summary>
    /// Person aliases Player (1), so both names compare equal.
    /// </summary>
    Person = Player
}

public enum FacebookOption
{
    Undecided,
    OptIn,
    OptOut,
    OptLater
}

public enum GlobalState
{
    Splash,
    MainMenu,
    WorldMap,
    Level,
    SceneTransition
}

public enum GraphicsQuality
{
    iPad1,
    iPad2,
    iPad3,
    Count,
    /// <summary>
    /// HiEnd shares the value 3 with Count, which is the number of iPad entries.
    /// </summary>
    HiEnd = Count
}

/// <summary>
/// Each layer owns one bit so a set of active layers fits in one int. Layer31 is 1 &lt;&lt; 31, the
/// sign bit, so that value is negative.
/// </summary>
[Flags]
public enum InputLayers
{
    Menu = 1 << 0,
    Game = 1 << 1,
    Player = 1 << 2,
    EndScreen = 1 << 3,
    Town = 1 << 4,
    Map = 1 << 5,
    Layer6 = 1 << 6,
    Layer7 = 1 << 7,
    Layer8 = 1 << 8,
    Layer9 = 1 << 9,
    Layer10 = 1 << 10,
    Layer11 = 1 << 11,
    Layer12 = 1 << 12,
    Layer13 = 1 << 13,
    Layer14 = 1 << 14,
    Layer15 = 1 << 15,
    Layer16 = 1 << 16,
    Layer17 = 1 << 17,
    Layer18 = 1 << 18,
    Layer19 = 1 << 19,
    Layer20 = 1 << 20,
    Layer21 = 1 << 21,
    Layer22 = 1 << 22,
    Layer23 = 1 << 23,
    Layer24 = 1 << 24,
    Layer25 = 1 << 25,
    Layer26 = 1 << 26,
    Layer27 = 1 << 27,
    Layer28 = 1 << 28,
    Layer29 = 1 << 29,
    Layer30 = 1 << 30,
    Layer31 = 1 << 31,
    None = 0,
    /// <summary>
    /// -1 sets all 32 bits, so every layer, including Layer31, is included.
    /// </summary>
    All = -1,
    /// <summary>
    /// Combines Game (2) and Player (4) into 6.
    /// </summary>
    LevelScenes = Game | Player,
    MapScenes = Map
}

public enum InputProirity
{
    Default,
    EndScreen,
    Gui,
    Wizard
}

public enum LevelSize
{
    Small,
    Medium,
    Large,
    Survival
}

public enum MagicContinueMode
{
    None,
    Continue,
    AlwaysContinue,
    Succeeded,
    DoNotContinue = None,
    /// <summary>
    /// DoNotContinue and SucceededNoContinue both equal None (0), while Succeeded is 3.
    /// </summary>
    SucceededNoContinue = None
}

public enum MagicModifierType
{
    Duration,
    Damage,
    Turnspeed,
    Radius,
    Chargetime,
    AddStatus
}

public enum MagicVariables
{
    Thunderbolt,
    Explode,
    Teleport,
    Indignation
}

public enum MouseButton
{
    Left,
    Right,
    Middle
}

public enum NATHealth
{
    Unknown,
    Bad,
    Medium,
    Good
}

public enum NetworkCommunicationGroup
{
    Default,
    NetworkManager,
    LoadScene,
    LevelObjects,
    Enemies,
    Wizards,
    Cutscenes,
    WorldMap,
    Magics,
    WaitingScreen,
    /// <summary>
    /// Count is 10 and can size per-group arrays indexed by these values.
    /// </summary>
    Count
}

public enum NetworkGroup
{
    None,
    Wizard,
    // The default group, which no network state switches off.
    All = None,
    /// <summary>
    /// Takes the numeric value of NetworkCommunicationGroup.WorldMap, which is 7 because it is the
    /// eighth member counting from Default at 0.
    /// </summary>
    WorldMap = (int)NetworkCommunicationGroup.WorldMap
}

public enum OnDeathModifierResultType
{
    Normal,
    PreventDeath
}

public enum PlayerSlotMatch
{
    NotAllowed,
    Allowed,
    AllowedGentleman
}

public enum ProfileCloudStatus : byte
{
    Unclouded,
    HasClouded
}

public enum ProfileOverwriteMode
{
    Auto,
    Confirm,
    Error
}

public enum ProfileSerializeMode : uint
{
    All,
    ItemsOnly,
    Full = All
}

[Flags]
public enum ResultPreventionMode
{
    None = 0,
    NoPrevention = None,
    PreventMoney = 1,
    PreventStars = 2,
    PreventItems = 4,
    AlternateEndScreen = 8,
    PreventClearState = 16,
    PreventSurvivalWaves = 32,
    /// <summary>
    /// 0xFFFF sets the low sixteen bits, which include all six prevention flags from 1 to 32.
    /// </summary>
    All = 0xFFFF
}

[Flags]
public enum StatusConditions
{
    None = 0,
    Wet = 1,
    Burning = 4,
    Frozen = 8,
    Electrified = 16,
    Cold = 32,
    Oiled = 64,
    Halved = 128,
    Shielded = 256,
    Immunity = 512,
    Star = 1024,
    Haste = 2048
}

public enum StatusModifierType
{
    Duration
}

public enum StoreError
{
    NoError,
    NotSupported,
    Cancelled,
    Failed,
    InProgress
}

public enum TavernState
{
    None,
    Lobby,
    Login,
    Register,
    ForgotPassword,
    ManageFriends,
    Multiplayer,
    PlayWithFriends,
    JoinCreate,
    MultiplayerWaiting
}

/// <summary>
/// Each value is a Unity layer index from 0 to 31 and can be passed wherever Unity expects a layer
/// number.
/// </summary>
public enum UnityLayer
{
    Default = 0,
    TransparentFX = 1,
    IgnoreRaycast = 2,
    Internal3 = 3,
    Water = 4,
    Internal5 = 5,
    Internal6 = 6,
    Internal7 = 7,
    Walkable = 8,
    NonWalkable = 9,
    GUI = 10,
    IgnoreTrigger = 11,
    Ragdoll = 12,
    RagdollGround = 13,
    Lights = 14,
    IgnoreLights = 15,
    Player = 16,
    Enemy = 17,
    Dummy = 18,
    IgnoreAvoid = 19,
    Flying = 20,
    LevelCollision = 21,
    RagdollGrabPoint = 22,
    EndScreen = 31
}

/// <summary>
/// Each mask is 1 shifted by the matching UnityLayer index; for example, Player at index 16 gives
/// 65536. These values can be used directly as raycast layer masks.
/// </summary>
[Flags]
public enum UnityLayerMasks
{
    Default = 1 << 0,
    TransparentFX = 1 << 1,
    IgnoreRaycast = 1 << 2,
    Internal3 = 1 << 3,
    Water = 1 << 4,
    Internal5 = 1 << 5,
    Internal6 = 1 << 6,
    Internal7 = 1 << 7,
    Walkable = 1 << 8,
    NonWalkable = 1 << 9,
    GUI = 1 << 10,
    IgnoreTrigger = 1 << 11,
    Ragdoll = 1 << 12,
    RagdollGround = 1 << 13,
    Lights = 1 << 14,
    IgnoreLights = 1 << 15,
    Player = 1 << 16,
    Enemy = 1 << 17,
    Dummy = 1 << 18,
    IgnoreAvoid = 1 << 19,
    Flying = 1 << 20,
    LevelCollision = 1 << 21,
    EndScreen = 1 << 31,
    None = 0,
    All = -1,
    /// <summary>
    /// ~4 equals -5, which selects every layer except IgnoreRaycast.
    /// </summary>
    DefaultRaycastLayers = ~IgnoreRaycast,
    IgnoreRaycastLayer = IgnoreRaycast
}

public enum WaitEvent
{
    StartFromLobby,
    StartFromWorldMap,
    LoadNewScene,
    LevelEncounter,
    LevelCutscene
}

public enum WeaknessModifierMode
{
    Weak,
    Strong,
    Immune
}
