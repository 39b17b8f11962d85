/*
 * Records one name/value string pair as an event, always reported under the fixed id "meta". The
 * binary form writes the name and then the value, and reads them back in that order. JSON adds the
 * value with the caller's name as its field key. It registers under type id 4.
 */
using System.IO;
using UnityEngine;

namespace Stats {
    public class MetaData : IStatsData {
        /// <summary>
        /// Used by the factory and the reflection scan; Deserialize overwrites the name afterwards.
        /// </summary>
        public MetaData() {
            this.name = "undefined";
        }

        public MetaData(string name, string value, bool important = false) {
            this.name = name;
            this.value = value;
            this.important = important;
        }

        static MetaData() {
            DataRegister.RegisterFactory(new SimpleDataFactory<MetaData>(DataId));
        }

        public string Id { get { return DataName; } }
        
        public bool PriorityData {
            get { return this.important; }
        }

        public void Serialize(BinaryWriter output, int version) {
            output.Write(name);
            output.Write(value);
        }

        public void Deserialize(BinaryReader input, int version) {
            this.name = input.ReadString();
            this.value = input.ReadString();
        }

        public void SerializeJSON(JSONObject root) {
            root.AddField(name, value);
        }

        private const ushort DataId = 4;
        private static readonly string DataName = "meta";

        private string name;
        private string value;
        private bool important;
    }
}
