using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Represents a way of encapsulating an element.
/// </summary>
public struct QuickElement
{
    /// <summary>
    /// The total damage the element did when it was created.
    /// </summary>
    private float damage;
    /// <summary>
    /// The total number of elements that this element was when created. This also counts other element types that the element encapsulates.
    /// </summary>
    private int num;
    /// <summary>
    /// The element of the Element
    /// </summary>
    private Element baseType;

    /// <summary>
    /// Initializes a new instance of the <see cref="QuickElement"/> struct.
    /// </summary>
    /// <param name="damage">The total damage of the element.</param>
    /// <param name="count">The total number of elements in the combined element.</param>
    /// <param name="baseType">The base type of the element.</param>
    public QuickElement(float damage, int count, Element baseType)
    {
        this.damage = damage;
        this.baseType = baseType;
        this.num = count;
    }

    public QuickElement(QuickElement other, float newDamage)
    {
        this.damage = newDamage;
        this.num = other.num;
        this.baseType = other.baseType;
    }

    /// <summary>
    /// Gets the total damage of the element.
    /// </summary>
    /// <value>The damage.</value>
    public float Damage { get { return damage; } }
    /// <summary>
    /// Gets the total number of elements this element encapsulates, this includes other elements of a different base type.
    /// </summary>
    /// <value>The count.</value>
    public int Count { get { return num; } }
    /// <summary>
    /// Retrieves the element type.
    /// </summary>
    /// <value>The element type.</value>
    public Elements ElementType { get { return baseType.ElementType; } }
    /// <summary>
    /// Gets the type of the base.
    /// </summary>
    /// <value>The type of the base.</value>
    public Element BaseType { get { return baseType; } }
    /// <summary>
    /// Gets the weak modifier of the element.
    /// </summary>
    /// <value>The weak mod.</value>
    public float WeakMod { get { return baseType.WeakMod; } }
    /// <summary>
    /// Gets the normal modifier of the element.
    /// </summary>
    /// <value>The normal mod.</value>
    public float NormalMod { get { return baseType.NormalMod; } }
    /// <summary>
    /// Gets the strong modifier of the element.
    /// </summary>
    /// <value>The strong mod.</value>
    public float StrongMod { get { return baseType.StrongMod; } }
    /// <summary>
    /// Gets the immune modifier of the element.
    /// </summary>
    /// <value>The immune mod.</value>
    public float ImmuneMod { get { return baseType.ImmuneMod; } }
    /// <summary>
    /// Gets the status that is applied to an object when the object is afflict by the element (without modifiers).
    /// </summary>
    /// <value>The status cause.</value>
    public Status StatusCause { get { return baseType.StatusCause; } }
    /// <summary>
    /// Gets a value indicating whether this instance has pushback; if positive, it pushes object away, if negative it pulls them in.
    /// </summary>
    /// <value><c>true</c> if this instance has pushback; otherwise, <c>false</c>.</value>
    public bool HasPushback { get { return baseType.Pushback > float.Epsilon; } }
    /// <summary>
    /// Gets a value indicating whether this instance cancels pushback; this means that it will always pull objects in.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance cancels pushback; otherwise, <c>false</c>.
    /// </value>
    public bool CancelsPushback { get { return baseType.Pushback < float.Epsilon; } }
    /// <summary>
    /// Gets a value indicating whether this instance can be modified by a <see cref="ILogicModifier"/>.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can be modified; otherwise, <c>false</c>.
    /// </value>
    public bool CanBeModified { get { return baseType.CanBeModified; } }
    /// <summary>
    /// Gets the pushback of the element; negative means that the element pulls objects in.
    /// </summary>
    /// <value>The pushback.</value>
    public float Pushback { get { return baseType.Pushback; } }

    /// <summary>
    /// Serializes the instance using the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public void Serialize(BinaryWriter writer)
    {
        writer.Write(damage);
        writer.Write((byte)num);
        writer.Write((byte)Services.LogicData.Elements.GetIdForElement(baseType));
    }

    /// <summary>
    /// Deserializes the instance using the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public void Deserialize(BinaryReader reader)
    {
        damage = reader.ReadSingle();
        num = reader.ReadByte();
        baseType = Services.LogicData.Elements.GetElementForId(reader.ReadByte());
    }

    public static  void SerializeList(BinaryWriter writer, List<QuickElement> elements)
    {
        writer.Write((byte)elements.Count);
        foreach (QuickElement el in elements)
        {
            el.Serialize(writer);
        }
    }

    public static byte[] SerializeList(List<QuickElement> elements)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using(BinaryWriter writer = new BinaryWriter(stream))
            {
                SerializeList(writer, elements);
                return stream.ToArray();
            }
        }
    }

    public static List<QuickElement> DeserializeList(BinaryReader reader)
    {
        List<QuickElement> elements = new List<QuickElement>();
        for (byte length = reader.ReadByte(); length > 0; --length)
        {
            QuickElement el = new QuickElement();
            el.Deserialize(reader);
            elements.Add(el);
        }
        return elements;
    }

    public static List<QuickElement> DeserializeList(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                return DeserializeList(reader);
            }
        }
    }
}
