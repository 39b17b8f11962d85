using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents an element.
/// </summary>
public class Element
{
    #region Delegates
    /// <summary>
    /// Represents a method that can combine elements.
    /// </summary>
    public delegate float DamageCombineFunc(float total, int num, int bases, Elements totalType);
    #endregion

    #region Private Fields

    private ElementInfo elementInfo;
    private ElementWeaknessInfo modifiers;
    private Elements type;
    private Elements opposites;
    private Elements baseTypes;
    private Status statusCause;
    private StatusConditions dangerType;
    private DamageCombineFunc combiner;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Element"/> class.
    /// </summary>
    /// <param name="type">The element type.</param>
    /// <param name="opposites">The elements that oppose this element.</param>
    /// <param name="info">Data regarding the element.</param>
    /// <param name="defaultModifiers">The default modifiers to use.</param>
    /// <param name="cause">The cause an object is afflicted by when affected by this element.</param>
    public Element(Elements type, Elements opposites, ElementInfo info, ElementWeaknessInfo defaultModifiers = null, Status cause = null)
    {
        this.elementInfo = info;
        this.type = type;
        this.opposites = opposites;
        this.modifiers = (info.DefaultModifiers == false || defaultModifiers == null) ? info.WeaknessInfo : defaultModifiers;
        this.statusCause = cause;
        this.combiner = DefaultCombine;
        this.baseTypes = Elements.None;
    }

    #endregion

    #region Public Methods

    public bool IsOpposite(Elements other)
    {
        return (this.opposites & other) != Elements.None;
    }

    /// <summary>
    /// The default method for combining elements. Combines them with a function that "weights" the damage.
    /// </summary>
    /// <seealso cref="DamageCombineFunc"/>
    /// <param name="damage">The damage of the elements.</param>
    /// <param name="num">The number of elements it has combined.</param>
    /// <param name="bases">The number of elements whose base type is included.</param>
    /// <param name="totalType">The total type of the combined element.</param>
    /// <returns>The new damage.</returns>
    public static float DefaultCombine(float damage, int num, int bases, Elements totalType)
    {
        float f = damage * (Mathf.Sqrt(num + bases) - Mathf.Sqrt(bases));
        return f;
    }

    /// <summary>
    /// Calculates the total damage.
    /// </summary>
    /// <param name="multiplier">The multiplier.</param>
    /// <param name="element">The element.</param>
    /// <param name="elements">The elements of the same type and the total list of elements.</param>
    /// <param name="modifier">The modifier to use.</param>
    /// <param name="n">The total number of same elements (including partial ones).</param>
    /// <returns>The total damage after ...</returns>
    public static float CalculateTotalDamage(float multiplier, Element element, List<Element> elements, ILogicModifier modifier, out int n)
    {
        Elements type = element.ElementType;
        float modifier1 = element.BaseDamage;

        n = 0;
        int bases = 0;

        Elements all = Elements.None;
		
        for (int i = 0; i < elements.Count; i++)
        {
            all |= elements[i].ElementType;
            if (elements[i].ElementType == type)
            {
                n++;
            }
            else if ((type & elements[i].baseTypes) != Elements.None)
            {
                bases++;
            }
        }
				
				float f = 1f;

        if (element.CanBeModified)
        {
            f = modifier.ElementDamageModifier(type);
        }

        float total = element.combiner(modifier1, n, bases, all) * multiplier * f;

        return total;
    }
    /// <summary>
    /// Combines the specified element.
    /// </summary>
    /// <param name="multiplier">The damage multiplier.</param>
    /// <param name="element">The element.</param>
    /// <param name="modifier">The modifier.</param>
    /// <returns></returns>
    public static List<QuickElement> Combine(float multiplier, Element element, ILogicModifier modifier)
    {
        float mult = multiplier;
        List<Element> tmpElements = new List<Element>();
        tmpElements.Add(element);
        return Element.Combine(mult, tmpElements, modifier);        
    }

    /// <summary>
    /// Combines the specified elements.
    /// </summary>
    /// <param name="multiplier">The damage multiplier.</param>
    /// <param name="elements">The elements.</param>
    /// <param name="modifier">The modifier.</param>
    /// <returns></returns>
    public static List<QuickElement> Combine(float multiplier, List<Element> elements, ILogicModifier modifier)
    {
        List<QuickElement> list = new List<QuickElement>();
        for (int i = 0; i < elements.Count; i++)
        {
            Elements type = elements[i].ElementType;
            bool fail = false;
            foreach (QuickElement element in list)
            {
                if (element.ElementType == type)
                {
                    fail = true;
                    break;
                }
            }
            if (fail == false)
            {
								int num;
                float totalDamage = Element.CalculateTotalDamage(multiplier, elements[i], elements, modifier, out num);
                list.Add(new QuickElement(totalDamage, num, elements[i]));
            }
        }
        return list;
    }

    public static List<QuickElement> Combine(List<float> multipliers, List<Element> elements, ILogicModifier modifier)
    {
        if (multipliers.Count != elements.Count)
        {
            throw new Exception("Lists don't match");
        }
        List<QuickElement> list = new List<QuickElement>();
        for (int i = 0; i < elements.Count; i++)
        {
            Elements type = elements[i].ElementType;
            bool fail = false;
            foreach (QuickElement element in list)
            {
                if (element.ElementType == type)
                {
                    fail = true;
                    break;
                }
            }
            if (fail == false)
            {
                int num;
                float totalDamage = Element.CalculateTotalDamage(multipliers[i], elements[i], elements, modifier,
                                                                 out num);
                list.Add(new QuickElement(totalDamage, num, elements[i]));
            }
        }
        return list;
    }
    
    public static Elements[] ToElementsArray(Elements elements)
    {
        int n = 0;
        for (int i = 0; i < 13; i++)
        {
            if (((int)elements & (1 << i)) != 0)
                n++;
        }
        Elements[] els = new Elements[n];
        int count = 0;
        for (int i = 0; i < 13; i++)
        {
            if (((int)elements & (1 << i)) != 0)
            {
                els[count] = (Elements)(1 << (i));
                count++;
            }
        }
        return els;
    }

    public static Elements FromElementsArray(IEnumerable<Elements> elements)
    {
        Elements result = Elements.None;
        foreach (Elements el in elements)
        {
            result |= el;
        }
        return result;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the base damage of the element.
    /// </summary>
    public float BaseDamage { get { return elementInfo.Damage; } }
    /// <summary>
    /// Gets the weak-modifier of the element.
    /// </summary>
    public float WeakMod { get { return modifiers.Weak; } }
    /// <summary>
    /// Gets the normal-modifier of the element.
    /// </summary>
    public float NormalMod { get { return modifiers.Normal; } }
    /// <summary>
    /// Gets the strong-modifier of the element.
    /// </summary>
    public float StrongMod { get { return modifiers.Strong; } }
    /// <summary>
    /// Gets the immune-modifier of the element.
    /// </summary>
    public float ImmuneMod { get { return modifiers.Immune; } }
    /// <summary>
    /// Gets the push-back of the element.
    /// </summary>
    public float Pushback { get { return elementInfo.Knockback; } }
    /// <summary>
    /// Gets the element type.
    /// </summary>
    public Elements ElementType { get { return type; } }
    /// <summary>
    /// Gets the cause an object is afflicted by when affected by this element.
    /// </summary>
    public Status StatusCause { get { return statusCause; } }
    /// <summary>
    /// Sets the damage combiner.
    /// </summary>
    /// <value>The damage combiner.</value>
    public DamageCombineFunc DamageCombiner { set { combiner = value; } }
    /// <summary>
    /// Gets or sets the base types.
    /// </summary>
    /// <value>The base types.</value>
    public Elements BaseTypes { get { return baseTypes; } set { baseTypes = value; } }

    /// <summary>
    /// Sets the type of the danger condition an object is put in when afflicted by this element.
    /// </summary>
    /// <value>The type of the danger.</value>
    public StatusConditions DangerType { get { return dangerType; } set { dangerType = value; } }

    /// <summary>
    /// Gets a value indicating whether this instance has "danger", meaning there is a warning before it is activated.
    /// </summary>
    /// <value><c>true</c> if this instance has danger; otherwise, <c>false</c>.</value>
    public bool HasDanger { get { return dangerType != StatusConditions.None; } }
    /// <summary>
    /// Gets the sound of the danger.
    /// </summary>
    /// <value>The danger sound.</value>
    public SoundClip DangerSound { get { return elementInfo.DangerSound; } }
    /// <summary>
    /// Gets a value indicating whether this instance can be modified through a <see cref="ILogicModifier"/> object.
    /// </summary>
    /// <value><c>true</c> if this instance can be modified; otherwise, <c>false</c>.</value>
    public bool CanBeModified { get { return elementInfo.CanBeModified; } }
    /// <summary>
    /// Gets the shield cast info of the element.
    /// </summary>
    public ShieldedStatus.StatusInfo ShieldCastInfo { get { return elementInfo.ShieldCastInfo; } }
    /// <summary>
    /// Gets the shield color of the element.
    /// </summary>
    public Color ShieldColor { get { return elementInfo.ShieldColor; } }
    #endregion
}
