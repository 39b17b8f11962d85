/*
 * Describes a single hit as a position, a list of damage elements, a hit mode, pushback, damage
 * modifiers and a set of HitOptions, and turns it into bytes and back. The constructor combines
 * the element list with the modifier to get the element mask, the pushback and any status to
 * inflict. It also copies the caller's options so that changes made here stay local. Serialize
 * writes the hit's own fields, then the option block, then the damage list, and Deserialize must
 * read them back in exactly that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using UnityEngine;

public struct HitData
{
    public enum AttackIdRange
    {
        Dummy = 0,
        User = 1,
        UserEnd = 11999,
        DefaultEnemyAttack = 12000,
        DefaultEnemyRangedAttack = 12500,
        DefaultLevelHazardAttack = 13000,
        Magic = 0x8000,
        MagicEnd = 0x10000
    }

    public enum AttackIdVars
    {
        None = 0,
        Dummy,
        Enemy,
        Staff,
        Robe,
        Familiar,
        UseItem
    }

    public class HitOptions
    {
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public int streamPriority;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public int attackId;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public byte attackIdVar;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public Vector3 gibDirScale = Vector3.one;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public StatusConditions additionalStatus;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public byte deathVariation;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public bool knockdown;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public bool forceGib;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public bool noKill;

        /// <summary>
        /// Callers never pass attackId, attackIdVar, additionalStatus or deathVariation here, so
        /// they keep their default zero values. The parameterless call in Deserialize also resolves
        /// to this constructor.
        /// </summary>
        public HitOptions(bool knockdown = false, int streamPriority = 0, bool forceGib = false)
        {
            this.knockdown = knockdown;
            this.streamPriority = streamPriority;
            this.forceGib = forceGib;

            this.gibDirScale = Vector3.one;
            this.noKill = false;
        }

        /// <summary>
        /// Copies every field one by one. gibDirScale is a Vector3 struct, so it is copied by
        /// value.
        /// </summary>
        public HitOptions(HitOptions that)
        {
            this.knockdown = that.knockdown;
            this.streamPriority = that.streamPriority;
            this.attackId = that.attackId;
            this.attackIdVar = that.attackIdVar;
            this.forceGib = that.forceGib;
            this.gibDirScale = that.gibDirScale;
            this.noKill = that.noKill;
            this.additionalStatus = that.additionalStatus;
            this.deathVariation = that.deathVariation;
        }

        /// <summary>
        /// Writes a fixed 22-byte block: sbyte priority, ushort attackId, byte variation, three
        /// floats, int status, byte death variation and one flag byte. To round-trip unchanged,
        /// streamPriority must stay within -128..127 and attackId within 0..65535.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write((sbyte)this.streamPriority);
            writer.Write((ushort)this.attackId);
            writer.Write(this.attackIdVar);
            writer.Write(this.gibDirScale.x);
            writer.Write(this.gibDirScale.y);
            writer.Write(this.gibDirScale.z);
            writer.Write((int)this.additionalStatus);
            writer.Write(this.deathVariation);

            // Packs the three booleans into one byte. For example, knockdown plus noKill gives 0x1
            // | 0x4 = 0x5.
            HitOptions.Flags f = HitOptions.Flags.None;

            if (this.knockdown)
                f |= HitOptions.Flags.Knockdown;

            if (this.forceGib)
                f |= HitOptions.Flags.ForceGib;

            if (this.noKill)
                f |= HitOptions.Flags.NoKill;

            writer.Write((byte)f);
        }

        /// <summary>
        /// Reads fields in the same order Serialize writes them. attackId comes back unsigned, so
        /// it always ends up in 0..65535.
        /// </summary>
        public static HitOptions Deserialize(BinaryReader reader)
        {
            HitOptions ho = new HitOptions();

            ho.streamPriority = reader.ReadSByte();
            ho.attackId = reader.ReadUInt16();
            ho.attackIdVar = reader.ReadByte();
            ho.gibDirScale.x = reader.ReadSingle();
            ho.gibDirScale.y = reader.ReadSingle();
            ho.gibDirScale.z = reader.ReadSingle();
            ho.additionalStatus = (StatusConditions)reader.ReadInt32();
            ho.deathVariation = reader.ReadByte();

            HitOptions.Flags f = (HitOptions.Flags)reader.ReadByte();

            ho.knockdown = (f & Flags.Knockdown) != Flags.None;
            ho.forceGib = (f & Flags.ForceGib) != Flags.None;
            ho.noKill = (f & Flags.NoKill) != Flags.None;

            return ho;
        }

        [Flags]
        private enum Flags
        {
            None = 0,
            Knockdown = 0x1,
            ForceGib = 0x2,
            NoKill = 0x4
        }
    }

    private Vector3 position;

    private float pushback;

    /// <summary>
    /// Percent damage modifier taken from the logic modifier; ScaleTotalDamage changes it later.
    /// </summary>
    private float damageMod;

    /// <summary>
    /// Absolute damage modifier. It goes over the wire as an sbyte, so after a round trip only its
    /// whole part survives.
    /// </summary>
    private float damageModAbs;

    /// <summary>
    /// The caller's list is kept by reference, not copied.
    /// </summary>
    private List<QuickElement> damage;

    private HitData.HitMode hitMode;

    /// <summary>
    /// Bitwise OR of the ElementType of every entry in the damage list.
    /// </summary>
    private Elements damageType;

    private HitOptions options;

    public enum HitMode
    {
        Normal,
        Physical,
        Spell,
        Explosion,
        Stream,
        Status,
        Absolute,
        Reviving,
        Nullifying,
        TeleportDamage
    }

    /// <summary>
    /// modifier and dmg are both dereferenced, so they must be non-null. Passing a negative
    /// basePushback turns pushback off entirely: it is set to 0 and the modifier scaling is
    /// skipped.
    /// </summary>
    public HitData(ILogicModifier modifier, Vector3 pos, List<QuickElement> dmg, HitMode mode, float basePushback = 0f, HitOptions options = null)
    {
        if (options == null)
            this.options = new HitOptions(knockdown: false, streamPriority: 0, forceGib: false);
        else
            this.options = new HitOptions(options);

        this.position = pos;
        this.damage = dmg;
        this.hitMode = mode;
        this.damageType = Elements.None;
        this.damageMod = modifier.TotalDamagePercentModifier();
        this.damageModAbs = modifier.TotalDamageAbsoluteModifier();

        if (basePushback < 0f)
        {
            this.pushback = 0f;

            foreach (QuickElement quickElement in dmg)
                this.damageType |= quickElement.ElementType;
        }
        else
        {
            // Pushback elements and cancelling elements are averaged separately. An element with
            // HasPushback is never counted as cancelling, and elements with neither flag add
            // nothing. Example: base 1, pushbacks 2 and 4 (average 3), one cancel of -1 gives 1 +
            // max(0, 3 - 1) = 3, which is then multiplied by PushbackModifier. If the combined sum
            // is negative, only the base remains.
            int numPushbacks = 0;
            int numNoPushbacks = 0;

            float sumPushbacks = 0;
            float sumNoPushbacks = 0;

            foreach (QuickElement quickElement in dmg)
            {
                this.damageType |= quickElement.ElementType;

                if (quickElement.HasPushback)
                {
                    sumPushbacks += quickElement.Pushback;
                    ++numPushbacks;
                }
                else if (quickElement.CancelsPushback)
                {
                    sumNoPushbacks += quickElement.Pushback;
                    ++numNoPushbacks;
                }
            }

            if (numPushbacks > 0)
                sumPushbacks /= numPushbacks;

            if (numNoPushbacks > 0)
                sumNoPushbacks /= numNoPushbacks;
            
            this.pushback = basePushback + Math.Max(0f, sumPushbacks + sumNoPushbacks);
            this.pushback *= modifier.PushbackModifier();
        }

        // The status from the modifier is added only when the caller gave no additional status and
        // no damage element can cause a status by itself. Because addStatus is None in that case,
        // the OR just sets the field to modStatus.
        StatusConditions addStatus = this.options.additionalStatus;
        StatusConditions modStatus = modifier.InflictStatusOnAttack();

        if (addStatus == StatusConditions.None && !this.CanCauseStatus)
            this.options.additionalStatus |= modStatus;
    }

    /// <summary>
    /// Writes three position floats, a mode byte, pushback, damageMod, damageModAbs as an sbyte,
    /// and an int element mask. The options and the damage list follow. The sbyte cast drops the
    /// fraction, so 2.7 is written as 2.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        writer.Write((float)this.position.x);
        writer.Write((float)this.position.y);
        writer.Write((float)this.position.z);
        writer.Write((byte)this.hitMode);
        writer.Write((float)this.pushback);
        writer.Write((float)this.damageMod);
        writer.Write((sbyte)this.damageModAbs);
        writer.Write((int)this.damageType);

        this.options.Serialize(writer);
        QuickElement.SerializeList(writer, this.damage);
    }

    /// <summary>
    /// Overwrites every field of this struct from the reader, so the reader must be positioned at
    /// the start of a block written by Serialize.
    /// </summary>
    public void Deserialize(BinaryReader reader)
    {
        this.position.x = reader.ReadSingle();
        this.position.y = reader.ReadSingle();
        this.position.z = reader.ReadSingle();
        this.hitMode = (HitData.HitMode)reader.ReadByte();
        this.pushback = reader.ReadSingle();
        this.damageMod = reader.ReadSingle();
        this.damageModAbs = reader.ReadSByte();
        this.damageType = (Elements)reader.ReadInt32();
        this.options = HitOptions.Deserialize(reader);
        this.damage = QuickElement.DeserializeList(reader);
    }

    /// <summary>
    /// The struct is passed by value, so a copy is serialized. ToArray is taken before the stream
    /// is disposed.
    /// </summary>
    public static byte[] SerializeHitData(HitData hitData)
    {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            hitData.Serialize(writer);

            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reading past the end of data throws EndOfStreamException from BinaryReader, so data must
    /// contain one complete hit.
    /// </summary>
    public static HitData DeserializeHitData(byte[] data)
    {
        using (MemoryStream ms = new MemoryStream(data))
        using (BinaryReader reader = new BinaryReader(ms))
        {
            HitData created = new HitData();
            created.Deserialize(reader);
            return created;
        }
    }

    public Vector3 Position
    {
        get { return this.position; }
        set { this.position = value; }
    }

    public float Pushback
    {
        get { return this.pushback; }
    }

    public float DamageMod
    {
        get { return this.damageMod; }
    }

    public float DamageModAbs
    {
        get { return this.damageModAbs; }
    }

    public bool HasKnockdown
    {
        get { return this.options.knockdown; }
    }

    public List<QuickElement> Damage
    {
        get { return this.damage; }
    }

    public HitMode Mode
    {
        get { return this.hitMode; }
    }

    public Elements ElementType
    {
        get { return this.damageType; }
    }

    public int Priority
    {
        get { return this.options.streamPriority; }
    }

    /// <summary>
    /// The two option flags map to outcomes that exclude each other. forceGib alone gives ForceGib,
    /// noKill alone gives NoKill, and both together give NoGib.
    /// </summary>
    public bool ForceGib
    {
        get { return this.options.forceGib && !this.options.noKill; }
    }

    public bool NoKill
    {
        get { return this.options.noKill && !this.options.forceGib; }
    }

    public bool NoGib
    {
        get { return this.options.noKill && this.options.forceGib; }
    }

    public int DeathVariation
    {
        get { return this.options.deathVariation; }
    }

    public Vector3 GibDirScale
    {
        get { return this.options.gibDirScale; }
    }

    public int AttackId
    {
        get { return this.options.attackId; }
    }

    /// <summary>
    /// options is a class reference, so copies of this struct share it. Setting AttackIdVar or
    /// AdditionalStatus on one copy changes every copy.
    /// </summary>
    public byte AttackIdVar
    {
        get { return this.options.attackIdVar; }
        set { this.options.attackIdVar = value; }
    }

    public StatusConditions AdditionalStatus
    {
        get { return this.options.additionalStatus; }
        set { this.options.additionalStatus = value; }
    }

    /// <summary>
    /// Returns true as soon as one element carries a StatusCause other than Electrified. An empty
    /// damage list gives false, and Electrified causes are ignored.
    /// </summary>
    public bool CanCauseStatus
    {
        get
        {
            foreach (QuickElement quickElement in this.damage)
            {
                if (quickElement.StatusCause != null &&
                    quickElement.StatusCause.Condition != StatusConditions.Electrified)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Scales only the percent modifier and leaves damageModAbs alone. For example, a damageMod of
    /// 1.5 with s = 0.5 becomes 0.75.
    /// </summary>
    public void ScaleTotalDamage(float s)
    {
        this.damageMod *= s;
    }
}
