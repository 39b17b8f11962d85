using System;
using System.Collections.Generic;
using System.IO;
using MagickaServer.Client.Interfaces;

namespace ProfileImplementation
{
    public class Peer : IPeerProfile
    {
        /// <summary>
        /// Gets or sets a value indicating whether <see cref="OnPeerUpdate"/> is suppressed.
        /// </summary>
        public bool SuppressEvents
        {
            get;
            set;
        }

        public IBuddy Buddy
        {
            get;
            set;
        }


        /// <summary>
        /// The event which is raised when anything is changed in this instance.
        /// </summary>
        public event Action<IPeerProfile> OnPeerUpdate;

        /// <summary>
        /// The owner of this instance.
        /// </summary>
        private IProfile owner;

        /// <summary>
        /// The active equips.
        /// </summary>
        private HashSet<ItemIdEquip> activeEquips;

        /// <summary>
        /// The precalculated serialize size.
        /// </summary>
        private int serializeSize;

        /// <summary>
        /// Whether <see cref="OnPeerUpdate"/> should be triggered at the next call.
        /// </summary>
        private bool modified;


        /// <summary>
        /// Initializes a new instance of the <see cref="Peer"/> class with the specified owner.
        /// </summary>
        public Peer(IProfile owner)
        {
            this.owner = owner;
            this.activeEquips = new HashSet<ItemIdEquip>();
            this.Buddy = MagickaServer.Client.Implementation.Buddy.CreateBuddy(MagickaServerUtil.AccountId.Invalid,
                                                    string.Empty, false, false, Logger.Instance);
        }


        /// <summary>
        /// Gets an estimate of the serialized size of this instance in bytes.
        /// </summary>
        public int SerializeSize
        {
            get
            {
                if (this.serializeSize == 0)
                {
                    this.serializeSize = 8;
                    this.serializeSize += 32;
                    foreach (ItemIdEquip item in this.activeEquips)
                        this.serializeSize += 1 + item.PermaId.Length;
                }

                return this.serializeSize;
            }
        }


        #region IPeerProfile Members

        /// <summary>
        /// Serializes this into an array and returns it.
        /// </summary>
        /// <returns>
        /// An array of bytes that represent the serialization 
        /// of this object.
        /// </returns>
        public byte[] PeerSerialize()
        {
            using (MemoryStream stream = new MemoryStream(this.SerializeSize))
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Services.TextEncoding))
                {
                    this.PeerSerialize(writer);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the peer data to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void PeerSerialize(BinaryWriter writer)
        {
            int start = (int)writer.BaseStream.Position;

            writer.Write((int)SerializationLevel.Lite);
            this.Buddy.Serialize(writer);

            writer.Write(this.activeEquips.Count);
            foreach (ItemIdEquip item in this.activeEquips)
                writer.Write(item.PermaId);

            this.serializeSize = Math.Max(this.serializeSize, (int)writer.BaseStream.Position - start);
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
        /// Updates the profile with the specified data.
        /// </summary>
        public void Update(FileVersion dataVersion, BinaryReader reader)
        {
            SerializationLevel level = (SerializationLevel)reader.ReadInt32();
            if (level != SerializationLevel.Lite)
                throw new ArgumentException("Can't Update a peer profile with '" + level + "' data.", "rawData");

            this.activeEquips.Clear();

            this.Buddy = MagickaServer.Client.Implementation.Buddy.Deserialize(reader);

            int equipCount = reader.ReadInt32();
            for (int i = 0; i < equipCount; i++)
            {
                string permaId = reader.ReadString();
                ItemId id = Services.StaticDatabase.GetItemFromPermaId(permaId);
                this.activeEquips.Add((ItemIdEquip)id);
            }

            this.modified = true;
            this.SendUpdate();
        }

        /// <summary>
        /// Activates an item
        /// </summary>
        /// <param name="item">The item to activate.</param>
        public void ActivateEquip(ItemIdEquip item)
        {
            this.activeEquips.Add(item);

            this.modified = true;
            this.SendUpdate();
        }

        /// <summary>
        /// Determines whether an item is active.
        /// </summary>
        /// <param name="type">The type of the item.</param>
        /// <param name="equip">The item to check.</param>
        /// <returns>
        ///   <c>true</c> if the item is active; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip equip)
        {
            foreach (ItemIdEquip item in this.activeEquips)
            {
                if (item.ItemPrefab.Type == type && item == equip)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deactivates an item.
        /// </summary>
        /// <param name="item">The item to deactivate.</param>
        public void DeactivateEquip(ItemIdEquip item)
        {
            this.activeEquips.Remove(item);

            this.modified = true;
            this.SendUpdate();
        }

        /// <summary>
        /// Replaces one equip with another by type.
        /// </summary>
        /// <param name="type">The item type to replace equip of.</param>
        /// <param name="newItem">The new item.</param>
        public void ReplaceEquip(EquipableItem.ItemType type, ItemIdEquip newItem)
        {
            // Find the first active item of the given type
            foreach (ItemIdEquip item in this.activeEquips)
            {
                if (item.ItemPrefab.Type == type)
                {
                    // Remove it and leave the loop
                    this.activeEquips.Remove(item);
                    break;
                }
            }

            if (newItem != null)
                this.activeEquips.Add(newItem);

            this.modified = true;
            this.SendUpdate();
        }

        /// <summary>
        /// Returns an enumeration containing all the ActiveEquips keys.
        /// </summary>
        /// <returns>An enumeration.</returns>
        public IEnumerable<ItemIdEquip> GetActiveEquips()
        {
            return this.activeEquips;
        }

        #endregion

        /// <summary>
        /// Sends the update event.
        /// </summary>
        public void SendUpdate()
        {
            if (!this.SuppressEvents && this.modified && this.OnPeerUpdate != null)
            {
                this.modified = false;

                if (this.owner == null)
                    this.OnPeerUpdate(this);
                else
                    this.OnPeerUpdate(this.owner);
            }
        }

        /// <summary>
        /// Resets this object.
        /// </summary>
        public void Clear()
        {
            this.activeEquips.Clear();
            this.Buddy = MagickaServer.Client.Implementation.Buddy.CreateBuddy(MagickaServerUtil.AccountId.Invalid,
                                                    string.Empty, false, false, Logger.Instance);
        }
    }
}
