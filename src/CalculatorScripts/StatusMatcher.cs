using UnityEngine;

[System.Serializable]
public class StatusMatcher
{
    [SerializeField]
    private StatusConditions _condition;
    [SerializeField]
    private Elements[] _elements;

    public StatusConditions Condition
    {
        get { return _condition; }
    }

    public Elements[] GetElements()
    {
        return _elements;
    }

    private Elements totalElements;
    private bool hasSetupElements;

    public Elements TotalElements
    {
        get
        {
            if (!hasSetupElements)
            {
                totalElements = Elements.None;
                if (_elements != null)
                {
                    foreach (var element in _elements)
                    {
                        totalElements |= element;
                    }
                }
                hasSetupElements = true;
            }
            return totalElements;
        }
    }

    public bool Match(IEntity entity)
    {
        StatusableBase statusable = entity.GameObject.GetComponent<StatusableBase>();
        if (statusable != null)
        {
            return statusable.MatchesStatus(this);
        }
        return false;
    }
}
