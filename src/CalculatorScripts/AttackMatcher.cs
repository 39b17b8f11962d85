using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AttackMatcher
{
    [SerializeField]
    private IMagicInfo[] _attacks;
    [SerializeField]
    private int[] _attackIds;
    [SerializeField]
    private Elements[] _elements;
    [SerializeField]
    private bool _absElements;
    [SerializeField]
    private bool _absElementCount = true;
    [SerializeField]
    private HitData.AttackIdVars _attackIdVar;
    [SerializeField]
    private bool _useAttackIdVar;

    private bool MatchesAttackId(int id)
    {
        if ((_attacks == null || _attacks.Length == 0) &&
            (_attackIds == null || _attackIds.Length == 0))
        {
            return true;
        }

        if (_attacks != null)
        {
            foreach (var a in _attacks)
            {
                if (a != null && a.AttackId == id)
                {
                    return true;
                }
            }
        }

        if (_attackIds != null)
        {
            foreach (var a in _attackIds)
            {
                if (a == id)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool MatchesAttackIdVar(byte id)
    {
        return !_useAttackIdVar || id == (byte)_attackIdVar;
    }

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

    private bool MatchesElements(List<QuickElement> elements)
    {
        if (_elements == null || _elements.Length == 0)
        {
            return true;
        }

        if (_absElements)
        {
            if (_absElementCount)
            {
                foreach (var qe in elements)
                {
                    if (qe.Count != CountElements(qe.ElementType))
                    {
                        return false;
                    }
                }
            }
            else
            {
                foreach (var qe in elements)
                {
                    bool elementPresent = qe.Count != 0;
                    bool containsElement = CountElements(qe.ElementType) != 0;
                    if (elementPresent != containsElement)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        foreach (var qe in elements)
        {
            if (qe.Count != 0 && CountElements(qe.ElementType) != 0)
            {
                return true;
            }
        }
        return false;
    }

	public bool Matches(HitData hitData)
    {
        return MatchesAttackIdVar(hitData.AttackIdVar) && MatchesAttackId(hitData.AttackId) && MatchesElements(hitData.Damage);
    }
}
