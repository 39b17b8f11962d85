/*
 * Records a caller-named event carrying up to three string key/value pairs. The binary form is the
 * name, then a one-byte pair count, then each key and value; Deserialize reads the same layout and
 * adds the pairs to the instance's dictionary. In JSON only the pairs appear, as fields of the
 * event object, while the name becomes the event id through Id. It registers under type id 1.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace Stats {
    public class KeyValueData : IStatsData {
        public KeyValueData() {
            this.name = "undefined";
        }

        public KeyValueData(string name, bool important = false) {
            this.name = name;
            this.important = important;
        }

        static KeyValueData() {
            DataRegister.RegisterFactory(new SimpleDataFactory<KeyValueData>(DataId));
        }

        /// <summary>
        /// The event id is the per-instance name, so each KeyValueData can appear under a different
        /// event id.
        /// </summary>
        public string Id { get { return name; } }
        
        public bool PriorityData {
            get { return this.important; }
        }

        public void Serialize(BinaryWriter output, int version) {
            output.Write(name);

            // The count fits in one byte because AddValue keeps the dictionary at three entries or
            // fewer.
            output.Write((byte)this.values.Count);
            foreach( KeyValuePair<string, string> pair in values ) {
                output.Write(pair.Key);
                output.Write(pair.Value);
            }
        }

        public void Deserialize(BinaryReader input, int version) {
            this.name = input.ReadString();
            int count = input.ReadByte();
            for( int i = 0; i < count; ++i ) {
                string key = input.ReadString();
                string value = input.ReadString();
                // Dictionary.Add throws on a key that repeats within one record.
                this.values.Add(key, value);
            }
        }

        public void SerializeJSON(JSONObject root) {
            foreach (KeyValuePair<string, string> pair in this.values) {
                root.AddField(pair.Key, pair.Value);
            }
        }

        public void AddValue( string key, string value ) {
            // Example: after keys a, b and c the count is 3, so a fourth call logs an error and
            // drops the pair. A repeated key still throws from Add while the count is below 3.
            if (this.values.Count < 3) {
                this.values.Add(key, value);
            } else {
                Debug.LogError("Too many key-value pairs in stats data " + this.name);
            }
        }

        private const ushort DataId = 1;

        private string name;
        private Dictionary<string, string> values = new Dictionary<string, string>();
        private bool important;
    }
}
