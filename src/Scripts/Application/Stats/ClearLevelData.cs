/*
 * Records one completed level as a stats event, reported under the fixed event id "level_done".
 * The binary form is only the level string, read back the same way, and the JSON form is a single
 * "level_name" field. Its static constructor registers a factory under type id 12, which lets
 * saved entries of this kind be rebuilt on load.
 */
using System.IO;
using UnityEngine;

namespace Stats {
    public class ClearLevelData : IStatsData {
        public ClearLevelData() {
        }

        public ClearLevelData(string value, bool important = false) {
            this.value = value;
            this.important = important;
        }

        public string Id { get { return DataName; } }

        public bool PriorityData {
            get { return this.important; }
        }

        public void Serialize(BinaryWriter output, int version) {
            output.Write(this.value);
        }

        public void Deserialize(BinaryReader input, int version) {
            this.value = input.ReadString();
        }

        public void SerializeJSON(JSONObject root) {
            root.AddField("level_name", this.value);
        }

        /// <summary>
        /// Type id written in front of every stored entry of this kind; it must differ from the
        /// other data classes' ids, or registration throws.
        /// </summary>
        private const ushort DataId = 12;
        private static readonly string DataName = "level_done";

        /// <summary>
        /// Not written to the binary stream, so an entry rebuilt from the save file reports
        /// PriorityData as false.
        /// </summary>
        private bool important;
        private string value;

        /// <summary>
        /// Runs when DataRegister's reflection scan first creates an instance, and registers the
        /// factory at that point.
        /// </summary>
        static ClearLevelData() {
            DataRegister.RegisterFactory(new SimpleDataFactory<ClearLevelData>(DataId));
        }
    }
}
