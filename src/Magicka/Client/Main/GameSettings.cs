/*
 * Holds the player's persisted options (language, music and sound muting, graphics quality,
 * region, difficulty) in a small binary file. GetSettings builds the path under
 * Application.persistentDataPath, loads the file, and writes defaults when loading fails; a
 * non-negative DefaultLanguage then overrides the stored language. Setters write the whole file
 * again right away, and the mute and graphics setters first notify their event subscribers. Save
 * and Load must keep the same field order and types.
 */
using System;
using System.IO;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

public class GameSettings
{
    /// <summary>
    /// Version tag written after the magic value; Save writes Current, and Load accepts only _1.
    /// </summary>
    private enum FileVersion
    {
        WIP = 0,
        _1 = 1,

        Current = _1
    }

    private const int MagicValue = 873;

    public const string SettingsFileName = "GameSettings";

    private string path;

    /// <summary>
    /// language is what gets saved, while currentLanguage is what Language reports; Load sets both,
    /// but SavedLanguage's setter changes only the saved one.
    /// </summary>
    private MagickaServerUtil.Data.Language language;
    private MagickaServerUtil.Data.Language currentLanguage;
    private bool muteMusic;
    private bool muteSound;
    private GraphicsQuality graphicsQuality;
    private Region gameRegion;
    private DifficultySetting difficulty;

    public GameSettings(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Static override applied by GetSettings; any value below zero leaves the loaded language as
    /// it is, while 2, for example, forces (Language)2 and saves it.
    /// </summary>
    public static int DefaultLanguage = -1;

    public event SoundMusicDelegate OnMusicChange;
    public event SoundMusicDelegate OnSoundChange;
    public event GraphicsDelegate OnGraphicsChange;

    public Language Language
    {
        get { return currentLanguage; }
        private set { currentLanguage = value; }
    }

    public Language SavedLanguage
    {
        get { return language; }
        // Unlike the other setters, this one writes the file on every set, even when the value is
        // unchanged.
        set { language = value; Save(); }
    }

    public bool MuteMusic
    {
        get { return muteMusic; }
        set
        {
            // An equal value returns early, so no event fires and no write happens; setting true
            // twice saves only once.
            if (muteMusic != value)
            {
                muteMusic = value;

                if (OnMusicChange != null)
                    OnMusicChange(muteMusic);

                Save();
            }
        }
    }

    public bool MuteSound
    {
        get { return muteSound; }
        set
        {
            if (muteSound != value)
            {
                muteSound = value;

                if (OnSoundChange != null)
                    OnSoundChange(muteSound);

                Save();
            }
        }
    }

    public GraphicsQuality GraphicsQuality
    {
        get { return graphicsQuality; }
        set
        {
            if (graphicsQuality != value)
            {
                graphicsQuality = value;

                if (OnGraphicsChange != null)
                    OnGraphicsChange(graphicsQuality);

                Save();
            }
        }
    }

    public Region GameRegion
    {
        get { return gameRegion; }
        set
        {
            if (gameRegion != value)
            {
                gameRegion = value;
                Save();
            }
        }
    }

    public DifficultySetting Difficulty
    {
        get
        {
            // On a network client the server profile's difficulty is returned instead of the
            // stored one; the setter still changes only local state.
            if (Services.NetworkManager.IsClient)
                return Services.ServerProfile.Difficulty;

            return difficulty;
        }
        set
        {
            if (difficulty != value)
            {
                // The local profile is updated together with the field, so both agree before the
                // file is written.
                Services.LocalProfile.Difficulty = value;
                difficulty = value;

                Save();
            }
        }
    }

    internal static GameSettings GetSettings()
    {
        string path = System.IO.Path.Combine(Application.persistentDataPath, SettingsFileName);
        GameSettings settings = new GameSettings(path);

        // A missing file, a read error, a wrong magic value or an unknown version all lead here,
        // and the defaults are written so the next start can load them.
        if (!settings.Load())
        {
            // The chained assignment sets the reported language through the private setter and the
            // saved one through SavedLanguage, which writes the file; the final Save below then
            // writes the complete set of defaults.
            settings.SavedLanguage = settings.Language = default(Language);
            settings.muteMusic = false;
            settings.muteSound = false;
            settings.graphicsQuality = GraphicsQuality.iPad3;
            settings.difficulty = DifficultySetting.Normal;
            settings.Save();
        }

        if (DefaultLanguage >= 0)
        {
            settings.SavedLanguage = settings.Language = (Language)DefaultLanguage;
            settings.Save();
        }

        return settings;
    }

    private static bool SettingsExist()
    {
        return false;
    }

    private void Save()
    {
        try
        {
            // File.Create replaces any previous file, so each save writes the full record: int
            // magic, int version, int language, two bools, int quality, int region, then
            // difficulty as a single byte.
            using (FileStream fs = File.Create(path))
            using (BinaryWriter output = new BinaryWriter(fs, Services.TextEncoding))
            {
                output.Write(MagicValue);
                output.Write((int)FileVersion.Current);

                output.Write((int)language);
                output.Write(muteMusic);
                output.Write(muteSound);
                output.Write((int)graphicsQuality);
                output.Write((int)gameRegion);
                output.Write((byte)difficulty);
            }
        }
        catch (Exception e)
        {
            // A failure is only logged; the in-memory values stay as they were set.
            Debug.LogWarning("Error saving to " + path + ": " + e.Message);
        }
    }

    public bool Load()
    {
        try
        {
            if (!File.Exists(path))
                return false;

            using (BinaryReader input = new BinaryReader(File.OpenRead(path)))
            {
                int readMagicValue = input.ReadInt32();

                // A different first int means the file is not in this format, and the caller falls
                // back to defaults.
                if (readMagicValue != MagicValue)
                {
                    Debug.LogError("Invalid magic value " + readMagicValue.ToString(Services.DataCulture) + " in the settings file " + path);
                    return false;
                }

                FileVersion readVersion = (FileVersion)input.ReadInt32();

                if (readVersion != FileVersion._1)
                {
                    Debug.LogError("GameSettings is in version '" + readVersion + "', but we have no handler for this.");
                    return false;
                }

                // Fields are read in exactly the order Save writes them, with difficulty read as
                // one byte to match the byte cast in Save.
                language = currentLanguage = (Language)input.ReadInt32();
                muteMusic = input.ReadBoolean();
                muteSound = input.ReadBoolean();
                graphicsQuality = (GraphicsQuality)input.ReadInt32();
                gameRegion = (Region)input.ReadInt32();
                difficulty = (DifficultySetting)input.ReadByte();

                return true;
            }
        }
        catch (Exception e)
        {
            // Any read error, including a truncated file that runs out of data, is logged and
            // reported as false.
            Debug.LogError("Error during file read: " + e.Message + "\n" + e.StackTrace);
        }

        return false;
    }

    public void Delete()
    {
        try
        {
            // Only the file is removed; the in-memory values are kept, so the next setter call
            // writes the file again.
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            Debug.LogError("Couldn't delete Game Settings");
        }
    }

    public delegate void SoundMusicDelegate(bool mute);
    public delegate void GraphicsDelegate(GraphicsQuality quality);
}
