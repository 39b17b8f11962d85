/*
 * Builds and keeps the game's set of elements. SetupElements creates one Element per type from
 * serialized per-element data, and wires in opposites, inflicted statuses, danger conditions, base
 * types and a custom combiner for Life. Each element is stored both in a dictionary keyed by type
 * and in an ordered list. Lookups call SetupElements themselves, so callers need no separate setup
 * step. An element's position in the list is its one-byte id, used by
 * SerializeElementList/DeserializeElementList and by GetIdForElement/GetElementForId. Both ends
 * must therefore build the list in the same order. Type lists are encoded differently: a leading
 * count byte, then each Elements value cast to a byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 169, 649

/// <summary>
/// Represents a manager for elements.
/// </summary>
[Serializable]
public class ElementOwner
{
    #region Private Fields

    /// <summary>
    /// Supplies each element's ElementInfo, the shared default modifiers and the danger base
    /// damage; it must be assigned before SetupElements runs.
    /// </summary>
    [SerializeField]
    private PlayerElementsData _elementsData;

    /// <summary>
    /// Stays null until SetupElements runs, so it doubles as the "already set up" flag.
    /// </summary>
    private Dictionary<Elements, Element> elements;

    /// <summary>
    /// Index in this list is the element's id. It is initialized at the field so RegisterElement
    /// and GetIdForElement work before setup; elements registered that early take the lowest
    /// indices, because setup appends after them.
    /// </summary>
    private List<Element> elementList = new List<Element>();

    #endregion

    #region Public Constructors

    /// <summary>
    /// Default zero-parameter constructor.
    /// </summary>
    public ElementOwner()
    {

    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Sets up the elements.
    /// </summary>
    public void SetupElements()
    {
        // Makes setup run only once, so the repeated calls from every lookup cost nothing after
        // the first.
        if (elements != null)
            return;

        elements = new Dictionary<Elements, Element>();

        ElementWeaknessInfo defaultModifiers = _elementsData.DefaultModifiers;
        // Statuses come from the shared logic data and become the status each element inflicts on
        // what it hits.
        StatusOwner statuses = Services.LogicData.Statuses;
        Status Burning = statuses.GetStatusForCondition(StatusConditions.Burning);
        Status Cold = statuses.GetStatusForCondition(StatusConditions.Cold);
        Status Wet = statuses.GetStatusForCondition(StatusConditions.Wet);
        Status Electrified = statuses.GetStatusForCondition(StatusConditions.Electrified);
        Status Halved = statuses.GetStatusForCondition(StatusConditions.Halved);
        Status Oiled = statuses.GetStatusForCondition(StatusConditions.Oiled);

        // The second argument is the opposites mask read by IsOpposite; for example thunder
        // opposes Water|Earth, and Shield opposes itself.
        Element earth = new Element(Elements.Earth, Elements.Thunder, _elementsData.EarthElement, defaultModifiers);
        Element fire = new Element(Elements.Fire, Elements.Cold, _elementsData.FireElement, defaultModifiers, Burning);
        fire.DangerType = StatusConditions.Oiled;
        Element cold = new Element(Elements.Cold, Elements.Fire, _elementsData.ColdElement, defaultModifiers, Cold);
        Element life = new Element(Elements.Life, Elements.None, _elementsData.LifeElement, defaultModifiers);
        // Life deals damage only when the whole combination is Life alone or Life plus Shield. For
        // example, Life with Fire gives totalType Life|Fire, so this returns 0.
        life.DamageCombiner = delegate(float damage, int num, int bases, Elements totalType)
        {
            if (totalType == Elements.Life || totalType == (Elements.Life | Elements.Shield))
                return Element.DefaultCombine(damage, num, bases, totalType);
            return 0;
        };
        Element thunder = new Element(Elements.Thunder, Elements.Water | Elements.Earth, _elementsData.ThunderElement, defaultModifiers, Electrified);
        // Danger conditions are flags, so either condition being present counts.
        thunder.DangerType = StatusConditions.Wet | StatusConditions.Oiled;
        Element water = new Element(Elements.Water, Elements.Thunder, _elementsData.WaterElement, defaultModifiers, Wet);
        Element shield = new Element(Elements.Shield, Elements.Shield, _elementsData.ShieldElement, defaultModifiers);
        Element steam = new Element(Elements.Steam, Elements.None, _elementsData.SteamElement, defaultModifiers, Wet);
        // Base types let CalculateTotalDamage count a Steam element as a "base" toward Water or
        // Fire damage.
        steam.BaseTypes = Elements.Water | Elements.Fire;
        Element ice = new Element(Elements.Ice, Elements.Fire, _elementsData.IceElement, defaultModifiers);
        ice.BaseTypes = Elements.Water | Elements.Cold;
        Element piercing = new Element(Elements.Piercing, Elements.None, _elementsData.PiercingElement, defaultModifiers);
        Element half = new Element(Elements.Half, Elements.None, _elementsData.HalfElement, defaultModifiers, Halved);
        Element oil = new Element(Elements.Oil, Elements.None, _elementsData.OilElement, defaultModifiers, Oiled);
        Element physical = new Element(Elements.Physical, Elements.None, _elementsData.PhysicalElement, defaultModifiers);

        // Insertion order fixes the list ids. On an empty list: Earth 0, Fire 1, Cold 2, Life 3,
        // Thunder 4, Water 5, Shield 6, Steam 7, Ice 8, Half 9, Oil 10, Physical 11, Piercing 12,
        // which differs from the construction order above.
        elements.Add(Elements.Earth, earth);
        elementList.Add(earth);
        elements.Add(Elements.Fire, fire);
        elementList.Add(fire);
        elements.Add(Elements.Cold, cold);
        elementList.Add(cold);
        elements.Add(Elements.Life, life);
        elementList.Add(life);
        elements.Add(Elements.Thunder, thunder);
        elementList.Add(thunder);
        elements.Add(Elements.Water, water);
        elementList.Add(water);
        elements.Add(Elements.Shield, shield);
        elementList.Add(shield);
        elements.Add(Elements.Steam, steam);
        elementList.Add(steam);
        elements.Add(Elements.Ice, ice);
        elementList.Add(ice);
        elements.Add(Elements.Half, half);
        elementList.Add(half);
        elements.Add(Elements.Oil, oil);
        elementList.Add(oil);
        elements.Add(Elements.Physical, physical);
        elementList.Add(physical);
        elements.Add(Elements.Piercing, piercing);
        elementList.Add(piercing);
    }

    /// <summary>
    /// Retrieves the element for the specified Elements-element.
    /// </summary>
    /// <param name="type">The Element.</param>
    /// <returns>
    /// The element related to the Elements-element.
    /// </returns>
    public Element GetElementForType(Elements type)
    {
        this.SetupElements();

        Element element;
        if (elements.TryGetValue(type, out element))
        {
            return element;
        }
        // Keys are single types, so a combined mask such as Fire|Water also falls through to null.
        return null;
    }

    public List<Element> GetElementsForTypes(Elements[] types)
    {
        this.SetupElements();

        List<Element> elList = new List<Element>();

        // Types with no element are skipped without notice, so the result can be shorter than the
        // input.
        for (int i = 0; i < types.Length; ++i)
        {
            Element element;
            if (elements.TryGetValue(types[i], out element))
            {
                elList.Add(element);
            }
        }
        return elList;
    }

    public byte[] SerializeElementList(List<Element> list)
    {
        // Layout is one count byte followed by one list-index byte per element.
        byte[] data = new byte[1 + list.Count];
        data[0] = (byte)list.Count;
        int i = 1;
        foreach (Element e in list)
        {
            if (!elementList.Contains(e))
            {
                Debug.LogError("list doesn't contain " + e.ElementType);
            }
            byte b = (byte)elementList.IndexOf(e);
            data[i] = b;
            i++;
        }
        return data;
    }

    public List<Element> DeserializeElementList(byte[] data)
    {
        // An empty array reads as an empty list rather than failing on data[0].
        if (data.Length == 0)
        {
            return new List<Element>();
        }
        byte count = data[0];
        List<Element> list = new List<Element>(count);
        // After the increment, count is the exclusive bound over data indices 1..count. For
        // example, data {2,1,5} gives count 3, reads data[1] and data[2], and returns Fire and
        // Water.
        count++;
        if (count > data.Length)
        {
            Debug.LogError("Element list length mismatch.");
        }
        for (int i = 1; i < count; i++)
        {
            byte b = data[i];
            // Out-of-range indices are logged and skipped, so the result holds only valid
            // elements.
            if (b < elementList.Count)
            {
                list.Add(elementList[b]);
            }
            else
            {
                Debug.LogError("Invalid element index");
            }
        }
        return list;
    }

    public static byte[] SerializeElementTypeList(List<Elements> elements)
    {
        byte[] data = new byte[1 + elements.Count];
        data[0] = (byte)elements.Count;
        int i = 1;
        foreach (Elements e in elements)
        {
            // Unlike SerializeElementList, this writes the enum value itself, not a list index, so
            // it needs no set-up instance.
            data[i] = (byte)e;
            i++;
        }
        return data;
    }

    public static byte[] SerializeElementTypeList(List<QuickElement> elements)
    {
        byte[] data = new byte[1 + elements.Count];
        data[0] = (byte)elements.Count;
        int i = 1;
        foreach (QuickElement e in elements)
        {
            // Same layout as above, taking each type from a QuickElement.
            data[i] = (byte)e.ElementType;
            i++;
        }
        return data;
    }

    public static List<Elements> DeserializeElementTypeList(byte[] data)
    {
        if (data.Length == 0)
        {
            return new List<Elements>();
        }
        byte count = data[0];
        List<Elements> list = new List<Elements>(count);
        // Same exclusive-bound increment as in DeserializeElementList.
        count++;
        if (count > data.Length)
        {
            Debug.LogError("Element list length mismatch.");
        }

        for (int i = 1; i < count; i++)
        {
            list.Add((Elements)data[i]);
        }
        return list;
    }

    #endregion

    #region Public Properties

    public ElementWeaknessInfo DefaultModifiers { get { return _elementsData.DefaultModifiers; } }
    public float DangerBaseDamage { get { return _elementsData.DangerBaseDamage; } }

    #endregion

    /// <summary>
    /// Registers an unknown element first, so the returned id is always a valid index;
    /// QuickElement.Serialize writes this id as a byte.
    /// </summary>
    public int GetIdForElement(Element element)
    {
        if (!elementList.Contains(element))
        {
            elementList.Add(element);
        }
        return elementList.IndexOf(element);
    }

    /// <summary>
    /// Inverse of GetIdForElement; an id outside the list makes the List indexer throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public Element GetElementForId(int id)
    {
        return elementList[id];
    }

    /// <summary>
    /// Contains check keeps each element at most once, so existing ids never shift.
    /// </summary>
    public void RegisterElement(Element element)
    {
        if (!elementList.Contains(element))
        {
            elementList.Add(element);
        }
    }
}

#pragma warning restore 169, 649
