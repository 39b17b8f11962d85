/*
 * Queues stats events, keeps them in a binary save file, and ships them as one JSON document
 * through an uplink. Each stored event goes into two lists. allEntries is the unsent backlog that
 * Save writes to disk, and pendingEntries holds the events not yet handed to the uplink.
 * SendAndClear serializes the pending events and passes the batch to the uplink's callback. On
 * success the callback removes that batch from allEntries; on failure it appends the batch back to
 * pending. StoreData, Save, SendAndClear and the callback share one lock, because StatsOwner runs
 * SendAndClear on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Stats {
    public class StatsStore {
        public enum Mode {
            Dev,
            Real
        }

        public StatsStore(IStatsUplink uplink, string gameStr, string userId, string userUniverse, Mode storeMode) {
            this.uplink = uplink;
            this.gameStr = gameStr;
            SetUserId(userId, userUniverse, storeMode);
        }

        /// <summary>
        /// Marking the store changed makes StatsOwner's next Update write an empty file where none
        /// existed.
        /// </summary>
        private void Clear() {
            this.allEntries.Clear();
            this.pendingEntries.Clear();
            this.hasChanged = true;
        }

        /// <summary>
        /// Finds the factory from the data's runtime type. Without one it stores nothing and
        /// returns false, since a record with no factory could not be read back on load.
        /// </summary>
        public bool StoreData(IStatsData data) {
            lock (lockObject) {
                IDataFactory factory = DataRegister.GetFactory(data.GetType());

                if (factory != null) {
                    // The timestamp is UTC and taken when the event is stored, not when it is
                    // sent.
                    Entry newEntry = new Entry(factory.TypeId, DateTime.UtcNow, data);
                    this.allEntries.Add(newEntry);
                    this.pendingEntries.Add(newEntry);
                    this.hasChanged = true;
                    return true;
                }
            }
            Debug.LogWarning("No factory exists for " + data.Id);
            return false;
        }

        /// <summary>
        /// Example: in Real mode a null userId gives universe "void" and userId set to the empty
        /// string, while Dev mode always gives "dev". The universe is chosen before null is
        /// replaced, so a null id and an empty id both count as missing.
        /// </summary>
        public void SetUserId(string userId, string userUniverse, Mode storeMode) {
            this.userId = userId;
            if (storeMode == Mode.Dev) {
                this.universe = "dev";
            } else {
                if (string.IsNullOrEmpty(userId)) {
                    this.universe = "void";
                } else {
                    this.universe = userUniverse;
                }
            }
            if (this.userId == null) {
                this.userId = string.Empty;
            }
        }

        /// <summary>
        /// Written at the start of the save file and passed to every entry's Serialize and
        /// Deserialize; the data classes shown here do not read it.
        /// </summary>
        enum FileVersion {
            WIP1 = 1,
            _1 = 2,

            Current = _1
        }

        public void Save(string filepath) {
            lock (lockObject) {
                try {
                    using (FileStream outputStream = new FileStream(filepath, FileMode.Create)) {
                        using (BinaryWriter output = new BinaryWriter(outputStream)) {
                            // The value 2 is stored as a 16-bit short, matching the ReadInt16 in
                            // Load.
                            short version = (int)FileVersion.Current;
                            output.Write(version);
                            // Only the backlog is written, and pending status is not. After Load,
                            // every entry counts as pending again.
                            foreach (Entry entry in this.allEntries) {
                                entry.Serialize(output, version);
                            }
                        }
                    }
                } catch (Exception e) {
                    Debug.LogWarning("Error saving statistics data to " + filepath + ": " + e.Message);
                }

                // Cleared even when writing failed, so no new save is attempted until another
                // change.
                this.hasChanged = false;
            }
        }

        public void Load(string filepath) {
            if (File.Exists(filepath)) {
                try {
                    using (FileStream inputStream = new FileStream(filepath, FileMode.Open)) {
                        using (BinaryReader input = new BinaryReader(inputStream)) {
                            short version = input.ReadInt16();
                            List<Entry> newEntries = new List<Entry>();
                            // Reads entries until PeekChar reports no further character, which is
                            // -1 at the end of the stream.
                            while (input.PeekChar() > 0) {
                                Entry entry;
                                // An entry whose type id has no registered factory is left out of
                                // the loaded list.
                                if (Entry.Deserialize(input, version, out entry)) {
                                    newEntries.Add(entry);
                                }
                            }
                            // Both lists are replaced only after the whole file has been read, so
                            // an exception leaves the in-memory lists untouched.
                            this.allEntries = newEntries;
                            // A separate copy, so removing sent entries from allEntries does not
                            // change pending, and the reverse.
                            this.pendingEntries = new List<Entry>(newEntries);
                        }
                    }
                } catch (Exception e) {
                    Debug.LogWarning("Error loading statistics data from " + filepath + ": " + e.Message);
                }

                Debug.Log("Loaded stats data from " + filepath);
                // False after any load attempt, including one that failed partway.
                this.hasChanged = false;
            } else {
                Clear();
            }
        }

        /// <summary>
        /// Runs as the uplink callback, possibly on another thread, hence the lock. Uplinks that
        /// call back synchronously do so while SendAndClear still holds the lock. Monitor locks are
        /// re-entrant on the same thread, so that does not block.
        /// </summary>
        private void SendResult(StatsUplinkResult result, List<Entry> sentEntries) {
            lock (lockObject) {
                if (result == StatsUplinkResult.Success) {
                    foreach (Entry entry in sentEntries) {
                        this.allEntries.Remove(entry);
                    }
                    this.hasChanged = true;
                } else {
                    this.pendingEntries.AddRange(sentEntries);
                    Debug.Log("Sending stats failed, resending.");
                }
            }
        }

        public void SendAndClear() {
            // With nothing pending, no payload is built and the uplink is not called.
            if (this.pendingEntries.Count == 0) {
                return;
            }

            lock (lockObject) {
                List<Entry> sentEntries = new List<Entry>();

                // Payload shape: an object with "game", "universe" and "userid" strings and a
                // "data" array. Each array element holds one event's "timestamp", "event" and its
                // own fields.
                JSONObject root = new JSONObject(JSONObject.Type.OBJECT);

                root.AddField("game", this.gameStr);
                root.AddField("universe", this.universe);
                root.AddField("userid", this.userId);

                JSONObject allEntries = new JSONObject(JSONObject.Type.ARRAY);

                foreach (Entry entry in this.pendingEntries) {
                    JSONObject eventRoot = new JSONObject(JSONObject.Type.OBJECT);

                    entry.SerializeJSON(eventRoot);

                    allEntries.Add(eventRoot);
                }

                root.AddField("data", allEntries);

                string output = root.print(); 

                BaseUtility.Swap(ref sentEntries, ref this.pendingEntries);

                // The callback captures the sentEntries variable, so it acts on that batch even if
                // new events are stored before it runs.
                this.uplink.Send(output, 
                    (StatsUplinkResult result) => SendResult(result, sentEntries));
            }
        }

        public bool HasData {
            get {
                // Example: 11 pending ordinary entries return true. With 10 or fewer, it returns
                // true only if at least one entry is priority.
                if (this.pendingEntries.Count > 10) {
                    return true;
                }
                foreach (Entry entry in this.pendingEntries) {
                    if (entry.IsPriority) {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HasChanged {
            get { return this.hasChanged; }
        }

        /// <summary>
        /// Pairs stored data with its factory type id and UTC timestamp. On disk each entry is the
        /// ushort id, the timestamp as a ToBinary long, and then the data's own fields.
        /// </summary>
        private class Entry {
            public Entry(ushort id, DateTime timestamp, IStatsData data) {
                this.id = id;
                this.timestamp = timestamp;
                this.data = data;
            }

            private Entry() { }

            public void Serialize(BinaryWriter output, int version) {
                // An entry without data writes nothing, so it is absent from the file.
                if (data != null) {
                    output.Write(id);
                    output.Write(timestamp.ToBinary());
                    data.Serialize(output, version);
                }
            }

            public void SerializeJSON(JSONObject root) {
                if (data != null) {
                    // Formatted to the second with no zone suffix, even though the value is UTC.
                    string eventTimestamp = timestamp.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    root.AddField("timestamp", eventTimestamp);
                    root.AddField("event", data.Id);

                    data.SerializeJSON(root);
                }
            }

            public bool IsPriority {
                get {
                    return data.PriorityData;
                }
            }

            /// <summary>
            /// Reads the type id first. A known id consumes the timestamp and payload and yields a
            /// new Entry with true; an unknown id yields an empty placeholder and false.
            /// </summary>
            public static bool Deserialize(BinaryReader input, int version, out Entry result) {
                ushort type = input.ReadUInt16();
                IDataFactory factory = DataRegister.GetFactory(type);
                if (factory != null) {
                    long value = input.ReadInt64();
                    IStatsData data = factory.Deserialize(input, version);
                    result = new Entry(type, DateTime.FromBinary(value), data);
                    return true;
                } else {
                    // The out parameter must be assigned; this placeholder has null data.
                    result = new Entry();
                    return false;
                }
            }

            private ushort id;
            private IStatsData data;
            private DateTime timestamp = new DateTime();
        }

        private IStatsUplink uplink;

        private string gameStr;
        private string userId;
        private string universe;

        private bool hasChanged;

        private List<Entry> allEntries = new List<Entry>();
        private List<Entry> pendingEntries = new List<Entry>();
        /// <summary>
        /// Guards both lists and hasChanged across the main thread and the send thread.
        /// </summary>
        private object lockObject = new object();
    }
}
