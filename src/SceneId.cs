/*
 * Data asset for one game scene, holding its scene reference, unlock targets, reward, following
 * scene and level, music, leaderboards and hidden identifiers, all exposed through read-only
 * properties. ItemState packs a level's progress into one int, with flag bits at the bottom and
 * counters in fixed bit fields. The static helpers read or write each counter by masking and
 * shifting, and the setters clamp values to the field width while leaving all other bits
 * untouched.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds data for a given game scene.
/// </summary>
[PersistentScriptableObject]
public class SceneId : ScriptableObject
{
    /// <summary>
    /// Should be kept in sync with GameClient.LevelFlags
    /// </summary>
    [System.Flags]
    public enum ItemState
    {
        /// <summary>
        /// Zero means no flag or counter bit is set.
        /// </summary>
        Unlocked        = 0,

        // True if last run
        Old             = 1 << 0,

        Clear           = 1 << 1,

        // Available, but not played recently
        NotRecent       = 1 << 2,

        /// <summary>
        /// Two bits, 6 and 7, hold a hard-mode star count from 0 to 3.
        /// </summary>
        HardStarsMask   = 3 << 6,
        HardStarBit1    = 1 << 6,
        HardStarBit2    = 1 << 7,

        /// <summary>
        /// Bits 8 and 9 hold the normal star count, also from 0 to 3.
        /// </summary>
        StarsMask       = 3 << 8,
        StarBit1        = 1 << 8,
        StarBit2        = 1 << 9,

        /// <summary>
        /// Four bits, 10 to 13, hold a clear count from 0 to 15.
        /// </summary>
        ClearCountMask  = 0xF << 10,
        ClearBit1       = 1 << 10,
        ClearBit2       = 1 << 11,
        ClearBit3       = 1 << 12,
        ClearBit4       = 1 << 13,

        /// <summary>
        /// Eight bits, 16 to 23, hold a survival count from 0 to 255.
        /// </summary>
        SurvivalCountMask = 0xFF << 16,
        SurvBit1          = 1 << 16,
        SurvBit2          = 1 << 17,
        SurvBit3          = 1 << 18,
        SurvBit4          = 1 << 19,
        SurvBit5          = 1 << 20,
        SurvBit6          = 1 << 21,
        SurvBit7          = 1 << 22,
        SurvBit8          = 1 << 23,
    }

    public enum EnableMode
    {
        All,
        /// <summary>
        /// Any shares the value of All, so the two compare equal.
        /// </summary>
        Any = All,
        Single,
        Multi,
    }

    [SerializeField]
    private UnityEngine.Object _scene = null;

    [SerializeField]
    private EnableMode _enableFor = EnableMode.All;

    [SerializeField]
    private SceneId[] _levelsToUnlock = null;

    [SerializeField]
    private TownId _townToUnlock = null;

    [SerializeField]
    private LevelRewads.Reward _reward = null;

    [SerializeField]
    private SceneId _nextScene = null;

    /// <summary>
    /// Next level in a sequence, only used if IsLevelScene is true.
    /// </summary>
    [SerializeField]
    [Tooltip("Only used if \"Is Level Scene\" is checked")]
    private SceneId _nextLevel = null;

    [SerializeField]
    private MusicId _defaultMusic = null;

    // Hidden in level select screen until previously unlocked.
    [SerializeField]
    private bool _superSecret = false;

    [SerializeField]
    private bool _hideDifficulty = false;

    [SerializeField]
    private LeaderboardId _leaderboard = null;

    [SerializeField]
    private LeaderboardId _hardLeader = null;

    [HideInInspector]
    [SerializeField]
    private string _permaId = null;


    [HideInInspector]
    [SerializeField]
    private string _sceneName = string.Empty;
    public string SceneName { get { return _sceneName; } }

    [SerializeField]
    [HideInInspector]
    private int _networkIndex = -1;
    public int NetworkIndex { get { return _networkIndex; } }

    [HideInInspector]
    [SerializeField]
    private int _nameHash = -1;

    public string PermaId { get { return _permaId; } }


    /// <summary>
    /// Scene name plus a suffix; for example, ep1_forest gives ep1_forest_name.
    /// </summary>
    public string DisplayLevelName { get { return _sceneName + "_name"; } }
    public string DisplayLevelDesc { get { return _sceneName + "_info"; } }
    public string DisplayLevelQuest { get { return _sceneName + "_quest"; } }


    // Level size, for hard mode.
    [SerializeField]
    private LevelSize _size = LevelSize.Medium;
    public LevelSize Size { get { return _size; } }

    [SerializeField]
    private bool _isLevelScene = true;

    // Is this scene a level (or a cutscene)?
    public bool IsLevelScene { get { return _isLevelScene; } }

    // Level played after this level if level progression.
    public SceneId NextLevel { get { return _nextLevel; } }

    // Level reward class
    public LevelRewads.Reward Rewards { get { return _reward; } }

    // Scene played after this one
    public SceneId NextScene { get { return _nextScene; } }

    // Enable for this mode.
    public EnableMode EnableFor { get { return _enableFor; } }

    // What music track to use by default.
    public MusicId DefaultMusic { get { return _defaultMusic; } }

    // How long to fade music.
    [SerializeField]
    private float _musicFadeTime = 2.0f;
    public float MusicFadeTime { get { return _musicFadeTime; } }

    // Hidden in level select screen until previously unlocked.
    public bool SuperSecret { get { return _superSecret; } }

    public bool HideDifficulty { get { return _hideDifficulty; } }

    public LeaderboardId Leaderboard { get { return _leaderboard; } }
    public LeaderboardId HardLeaderboard { get { return _hardLeader; } }

    public string EpisodeName
    {
        get
        {
            // IndexOf returns -1 when there is no underscore and Max lifts that to 0, so a name
            // with no underscore, or one starting with it, yields an empty string; ep1_forest
            // yields ep1.
            int index = Math.Max(_sceneName.IndexOf('_'), 0);
            if (index > 0)
                return _sceneName.Substring(0, index);

            return string.Empty;
        }
    }

    public SceneId[] LevelsToUnlock { get { return _levelsToUnlock; } }
    public TownId TownToUnlock { get { return _townToUnlock; } }


    public static int StarNumberForState(ItemState state, bool hard)
    {
        // Masking keeps only the two star bits; for example, bits 6 and 7 set give 192 >> 6 = 3.
        if (hard)
            return (int)(state & ItemState.HardStarsMask) >> 6;

        return (int)(state & ItemState.StarsMask) >> 8;
    }

    public static ItemState SetStateForStarNumber(ItemState oldState, int value, bool hard)
    {
        if (hard)
        {
            // The value is clamped to 0..3 before shifting, so 5 becomes 3 and stores 192, while
            // -1 stores 0.
            int hardValue = Mathf.Max(0, Mathf.Min((int)ItemState.HardStarsMask >> 6, value)) << 6;
            // Clearing the old field first keeps the other flags and counters intact.
            return (oldState & ~ItemState.HardStarsMask) | (ItemState)hardValue;
        }

        int normValue = Mathf.Max(0, Mathf.Min((int)ItemState.StarsMask >> 8, value)) << 8;
        return (oldState & ~ItemState.StarsMask) | (ItemState)normValue;
    }

    public static int ClearCountForState(ItemState state)
    {        
        return (int)(state & ItemState.ClearCountMask) >> 10;
    }

    public static ItemState SetStateForClearCount(ItemState oldState, int value)
    {
        // Clamped to 0..15, so a value of 20 is stored as 15.
        int realValue = Mathf.Max(0, Mathf.Min((int)ItemState.ClearCountMask >> 10, value)) << 10;
        return (oldState & ~ItemState.ClearCountMask) | (ItemState)realValue;
    }


    public static int SurvivalCountForState(ItemState state)
    {
        return (int)(state & ItemState.SurvivalCountMask) >> 16;
    }

    public static ItemState SetStateForSurvivalCount(ItemState oldState, int value)
    {
        // Clamped to 0..255, so 300 is stored as 255 in bits 16 to 23.
        int realValue = Mathf.Max(0, Mathf.Min((int)ItemState.SurvivalCountMask >> 16, value)) << 16;
        return (oldState & ~ItemState.SurvivalCountMask) | (ItemState)realValue;
    }

    public int GetChecksum()
    {
        // Depends only on the scene name, so assets with the same name give the same checksum.
        return _sceneName.GetHashCode();
    }
}
