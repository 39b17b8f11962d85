/*
 * Records a StatsTimer reading as an event, with the event id and the JSON field name supplied
 * separately. The timer's value is copied at construction, so later changes to the timer do not
 * affect the record. The binary form writes the id, the field name and the 32-bit value. JSON adds
 * the value under the field name. It registers under type id 3.
 */
using System.IO;
using UnityEngine;

namespace Stats {
    public class TimerData : IStatsData {
        public TimerData() {
            this.name = "undefined";
        }

        public TimerData(string name, string timerName, StatsTimer timer, bool important = false) {
            this.name = name;
            this.timerName = timerName;
            // The value is in tenths of a second, as StatsTimer counts it.
            this.timerValue = timer.CurrentValue;
            this.important = important;
        }

        static TimerData() {
            DataRegister.RegisterFactory(new SimpleDataFactory<TimerData>(DataId));
        }

        /// <summary>
        /// The event id is the caller's name, while timerName only keys the JSON field.
        /// </summary>
        public string Id { get { return name; } }
        
        public bool PriorityData {
            get { return this.important; }
        }

        public void Serialize(BinaryWriter output, int version) {
            output.Write(this.name);
            output.Write(this.timerName);
            output.Write(this.timerValue);
        }

        public void Deserialize(BinaryReader input, int version) {
            this.name = input.ReadString();
            this.timerName = input.ReadString();
            this.timerValue = input.ReadInt32();
        }

        public void SerializeJSON(JSONObject root) {
            root.AddField(this.timerName, this.timerValue);
        }

        private const ushort DataId = 3;

        private string name;
        private string timerName;
        private int timerValue;
        private bool important;
    }
}
