/*
 * Decides whether the wizard's current element stack matches a configured list of element masks,
 * in one of five modes. Matching is by bitwise overlap of Elements flags, except in Absolute mode,
 * which compares values exactly and in order. The stack is read from the wizard input service on
 * every check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Loaded elements")]
public class LevelConditionLoadedElements : LevelEventConditionBase
{
    /// <summary>
    /// Selects how the stack and _elements are compared; CheckIsTrue has a branch for each value.
    /// </summary>
    public enum Mode
    {
        Any,
        All,
        Absolute,
        AnyExclusive,
        AllExclusive,
    }

    [SerializeField]
    private Elements[] _elements;

    [SerializeField]
    private Mode _mode;

    /// <summary>
    /// True when any configured mask shares at least one flag with element; an empty _elements
    /// gives false.
    /// </summary>
    private bool HasElement(Elements element)
    {
        foreach (Elements e in _elements)
        {
            if ((e & element) != Elements.None)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of HasElement: true when any element on the stack overlaps the given mask.
    /// </summary>
    private static bool ListHasElement(IList<Element> elements, Elements element)
    {
        foreach (Element e in elements)
        {
            if ((e.ElementType & element) != Elements.None)
                return true;
        }
        return false;
    }

    protected override bool CheckIsTrue
    {
        get
        {
            IList<Element> sceneElements = Services.WizardInput.CurrentStack;
            // Any: true when some stack element overlaps some configured mask; an empty stack
            // gives false.
            if (_mode == Mode.Any)
            {
                foreach (Element e in sceneElements)
                {
                    if (HasElement(e.ElementType))
                        return true;
                }
                return false;
            }
            else if (_mode == Mode.All)
            {
                // All: every configured mask must be overlapped by some stack element. Extra stack
                // elements are allowed, and an empty _elements gives true.
                foreach (Elements e in _elements)
                {
                    if (!ListHasElement(sceneElements, e))
                        return false;
                }
                return true;
            }
            else if (_mode == Mode.Absolute)
            {
                // Absolute: same length and the same value at each index, so order matters;
                // configured [A, B] against stack [B, A] gives false.
                if (_elements.Length != sceneElements.Count)
                    return false;
                for (int i = 0; i < _elements.Length; i++)
                {
                    if (_elements[i] != sceneElements[i].ElementType)
                        return false;
                }
                return true;
            }
            else if (_mode == Mode.AnyExclusive)
            {
                // AnyExclusive: every stack element must overlap a configured mask, and hasAny
                // makes an empty stack false.
                bool hasAny = false;
                foreach (Element e in sceneElements)
                {
                    if (!HasElement(e.ElementType))
                        return false;
                    hasAny = true;
                }
                return hasAny;
            }
            else if (_mode == Mode.AllExclusive)
            {
                // AllExclusive: both directions must hold, so the stack holds nothing outside the
                // masks and covers each of them; an empty stack with an empty _elements gives
                // true.
                foreach (Element e in sceneElements)
                {
                    if (!HasElement(e.ElementType))
                        return false;
                }
                foreach (Elements e in _elements)
                {
                    if (!ListHasElement(sceneElements, e))
                        return false;
                }
                return true;
            }
            // Reached only for a mode value outside the five above.
            return false;
        }
    }
}
