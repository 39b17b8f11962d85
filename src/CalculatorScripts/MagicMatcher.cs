using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MagicMatcher 
{
    [SerializeField]
    private IMagicInfo _magic;
    [SerializeField]
    private Elements[] _elements;
    [SerializeField]
    private bool _absElements;
    [SerializeField]
    private bool _useAbsElementNumber = true;
    [SerializeField]
    private int _additionalUniqueElementCount;
    [SerializeField]
    private bool _useAdditionalUniqueElements;

    private int CountElements(Elements element)
    {
        int count = 0;
        foreach (var e in _elements)
        {
            if (e == element)
            {
                count++;
            }
        }
        return count;
    }

    private static int CountElements(List<Element> elements, Elements element)
    {
        int count = 0;
        foreach (var e in elements)
        {
            if (e.ElementType == element)
            {
                count++;
            }
        }
        return count;
    }

    private bool AdditionalElementMatch(List<Element> elements)
    {
        if (!_useAdditionalUniqueElements)
        {
            return true;
        }

        int count = 0;
        foreach (var e in elements)
        {
            if (CountElements(e.ElementType) == 0 && CountElements(elements, e.ElementType) == 1)
            {
                count++;
            }
        }
        return count == _additionalUniqueElementCount;
    }

	public bool Match(IMagicInfo magic, List<Element> elements)
    {
        if (magic == _magic || _magic == null)
        {
            if (_elements == null || _elements.Length == 0)
            {
                return AdditionalElementMatch(elements);
            }

            if (_absElements)
            {
                if (_useAbsElementNumber)
                {
                    foreach (var element in _elements)
                    {
                        if (CountElements(elements, element) != CountElements(element))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (var element in _elements)
                    {
                        if (CountElements(elements, element) == 0)
                        {
                            return false;
                        }
                    }
                }
                return AdditionalElementMatch(elements);
            }

            foreach (var element in _elements)
            {
                if (CountElements(elements, element) != 0)
                {
                    return AdditionalElementMatch(elements);
                }
            }
        }
        return false;
    }
}
