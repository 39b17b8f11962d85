using System;
using System.Collections.Generic;
using System.IO;

namespace ProfileImplementation
{
    public class Server : IServerProfile
    {
        /// <summary>
        /// Gets or sets a value indicating whether <see cref="OnServerUpdate"/> is suppressed.
        /// </summary>
        public bool SuppressEvents
        {
            get;
            set;
        }

        /// <summary>
        /// The event which is raised when anything is changed in this instance.
        /// </summary>
        public event Action<IServerProfile> OnServerUpdate;

        /// <summary>
        /// The owner of this instance.
        /// </summary>
        private IProfile owner;

        /// <summary>
        /// The unlocked levels and their states.
        /// </summary>
        private Dictionary<SceneId, SceneId.ItemState> levels;

        /// <summary>
        /// The unlocked towns and their states.
        /// </summary>
        private Dictionary<TownId, TownId.ItemState> towns;

        private SceneId startLevel;

        private DifficultySetting difficulty;

        /// <summary>
        /// Whether <see cref="OnServerUpdate"/> should be triggered at the next call.
        /// </summary>
        private bool modified;


        /// <summary>
        /// Initializes a new instance of the <see cref="Server"/> class with the specified owner.
        /// </summary>
        public Server(IProfile owner)
        {
            this.owner = owner;
            this.levels = new Dictionary<SceneId, SceneId.ItemState>();
            this.towns = new Dictionary<TownId, TownId.ItemState>();
            this.difficulty = DifficultySetting.Normal;
        }


        #region IServerProfile Members

        /// <summary>
        /// The scene the player should load first.
        /// </summary>
        public SceneId StartLevel
        {
            get
            {
                return this.startLevel;
            }
            set
            {
                if (this.startLevel != value)
                {
                    this.startLevel = value;
                    this.modified = true;
                    this.SendUpdate();
                }
            }
        }

        public DifficultySetting Difficulty
        {
            get
            {
                return this.difficulty;
            }
            set
            {
                if (this.difficulty != value)
                {
                    this.difficulty = value;
                    this.modified = true;
                    this.SendUpdate();
                }
            }
        }

        public bool IsUnlocked(SceneId sceneId)
        {
            return sceneId != null && this.levels.ContainsKey(sceneId);
        }

        public bool IsUnlocked(TownId townId)
        {
            return townId != null && this.towns.ContainsKey(townId);
        }

        /// <summary>
        /// An episode is unlocked when any of its levels is.
        /// </summary>
        public bool IsEpisodeUnlocked(string episodeName)
        {
            foreach (SceneId scene in this.levels.Keys)
            {
                if (string.Compare(scene.EpisodeName, episodeName, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        public SceneId.ItemState GetLevelState(SceneId scene)
        {
            SceneId.ItemState state;
            if (scene != null && this.levels.TryGetValue(scene, out state))
                return state;

            return SceneId.ItemState.Unlocked;
        }

        public IEnumerable<SceneId> UnlockedLevels()
        {
            return this.levels.Keys;
        }

        public IEnumerable<TownId> UnlockedTowns()
        {
            return this.towns.Keys;
        }

        /// <summary>
        /// Gets the shop of all the unlocked towns together.
        /// </summary>
        public TownId.ShopInfo GetTotalShopInfo()
        {
            TownId.ShopInfo total = new TownId.ShopInfo();
            foreach (TownId town in this.towns.Keys)
            {
                if (town.Shop != null)
                    total.Merge(town.Shop);
            }

            return total;
        }

        /// <summary>
        /// Serializes this into an array and returns it.
        /// </summary>
        public byte[] ServerSerialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Services.TextEncoding))
                {
                    this.ServerSerialize(writer);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Updates the profile using the rawData.
        /// </summary>
        public void Update(byte[] rawData)
        {
            using (MemoryStream stream = new MemoryStream(rawData))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                    this.Update(FileVersion._2, reader);
            }
        }

        /// <summary>
        /// Sends the update event.
        /// </summary>
        public void SendUpdate()
        {
            if (!this.SuppressEvents && this.modified && this.OnServerUpdate != null)
            {
                this.modified = false;

                if (this.owner == null)
                    this.OnServerUpdate(this);
                else
                    this.OnServerUpdate(this.owner);
            }
        }

        #endregion

        /// <summary>
        /// Check if a scene has been visited.
        /// </summary>
        public bool Visited(SceneId sceneId)
        {
            return (this.GetLevelState(sceneId) & SceneId.ItemState.Old) != 0;
        }

        public bool Visited(TownId townId)
        {
            return this.IsUnlocked(townId) && (this.GetTownState(townId) & TownId.ItemState.Visited) != 0;
        }

        /// <summary>
        /// Unlocks a level. Returns whether anything changed.
        /// </summary>
        public bool UnlockLevel(SceneId sceneId)
        {
            if (sceneId == null || this.levels.ContainsKey(sceneId))
                return false;

            this.levels.Add(sceneId, SceneId.ItemState.Unlocked);
            this.modified = true;
            return true;
        }

        /// <summary>
        /// Sets the state of a level, unlocking it. Returns whether anything changed.
        /// </summary>
        public bool SetLevelState(SceneId scene, SceneId.ItemState state)
        {
            if (scene == null)
                return false;

            SceneId.ItemState old;
            if (this.levels.TryGetValue(scene, out old) && old == state)
                return false;

            this.levels[scene] = state;
            this.modified = true;
            return true;
        }

        public bool SetLevelStarNumber(SceneId scene, int number, bool hard)
        {
            return this.SetLevelState(scene, SceneId.SetStateForStarNumber(this.GetLevelState(scene), number, hard));
        }

        public bool SetLevelClearCount(SceneId scene, int count)
        {
            return this.SetLevelState(scene, SceneId.SetStateForClearCount(this.GetLevelState(scene), count));
        }

        public bool SetLevelSurvivalCount(SceneId scene, int count)
        {
            return this.SetLevelState(scene, SceneId.SetStateForSurvivalCount(this.GetLevelState(scene), count));
        }

        /// <summary>
        /// Marks a level as visited (played). Returns whether anything changed.
        /// </summary>
        public bool VisitLevel(SceneId sceneId)
        {
            if (sceneId == null || this.Visited(sceneId))
                return false;

            return this.SetLevelState(sceneId, this.GetLevelState(sceneId) | SceneId.ItemState.Old);
        }

        public bool UnlockTown(TownId townId)
        {
            if (townId == null || this.towns.ContainsKey(townId))
                return false;

            this.SetTownState(townId, TownId.ItemState.Unlocked);
            this.modified = true;
            return true;
        }

        public bool VisitTown(TownId townId)
        {
            if (townId == null || this.Visited(townId))
                return false;

            this.SetTownState(townId, this.GetTownState(townId) | TownId.ItemState.Visited);
            this.modified = true;
            return true;
        }

        /// <summary>
        /// The local profile keeps the town states on the towns themselves, where the map reads them.
        /// </summary>
        private TownId.ItemState GetTownState(TownId town)
        {
            if (this.owner != null)
                return town.State;

            TownId.ItemState state;
            this.towns.TryGetValue(town, out state);
            return state;
        }

        private void SetTownState(TownId town, TownId.ItemState state)
        {
            this.towns[town] = state;
            if (this.owner != null)
                town.State = state;
        }

        /// <summary>
        /// Writes the server data to the specified writer.
        /// </summary>
        public void ServerSerialize(BinaryWriter writer)
        {
            StaticDatabase database = Services.StaticDatabase;

            writer.Write((int)SerializationLevel.Server);

            writer.Write(this.startLevel != null ? database.GetPermaIdForScene(this.startLevel) : string.Empty);
            writer.Write((int)this.difficulty);

            writer.Write(this.levels.Count);
            foreach (KeyValuePair<SceneId, SceneId.ItemState> level in this.levels)
            {
                writer.Write(database.GetPermaIdForScene(level.Key));
                writer.Write((int)level.Value);
            }

            writer.Write(this.towns.Count);
            foreach (TownId town in this.towns.Keys)
            {
                writer.Write(database.GetPermaIdForTown(town));
                writer.Write((int)this.GetTownState(town));
            }
        }

        /// <summary>
        /// Updates the profile with the specified data.
        /// </summary>
        public void Update(FileVersion dataVersion, BinaryReader reader)
        {
            StaticDatabase database = Services.StaticDatabase;

            SerializationLevel level = (SerializationLevel)reader.ReadInt32();
            if (level != SerializationLevel.Server)
                throw new ArgumentException("Can't Update a server profile with '" + level + "' data.", "rawData");

            this.levels.Clear();
            this.towns.Clear();

            string start = reader.ReadString();
            this.startLevel = string.IsNullOrEmpty(start) ? null : database.GetSceneFromPermaId(start);
            this.difficulty = (DifficultySetting)reader.ReadInt32();

            int levelCount = reader.ReadInt32();
            for (int i = 0; i < levelCount; i++)
            {
                SceneId scene = database.GetSceneFromPermaId(reader.ReadString());
                this.levels[scene] = (SceneId.ItemState)reader.ReadInt32();
            }

            int townCount = reader.ReadInt32();
            for (int i = 0; i < townCount; i++)
            {
                TownId town = database.GetTownFromPermaId(reader.ReadString());
                this.SetTownState(town, (TownId.ItemState)reader.ReadInt32());
            }

            this.modified = true;
            this.SendUpdate();
        }

        /// <summary>
        /// Resets this object.
        /// </summary>
        public void Clear()
        {
            if (this.owner != null)
            {
                foreach (TownId town in this.towns.Keys)
                    town.State = TownId.ItemState.Unlocked;
            }

            this.levels.Clear();
            this.towns.Clear();
            this.startLevel = null;
            this.difficulty = DifficultySetting.Normal;
            this.modified = true;
        }
    }
}
