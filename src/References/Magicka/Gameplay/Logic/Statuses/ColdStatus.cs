/*
 * Chilled state that returns the supplied freeze status when a Water or Oil element reaches the
 * entity, and returns null for any other element.
 */
using UnityEngine;
public class ColdStatus : Status
{
    private SimpleStatus freeze;

    public ColdStatus(StatusInfo info, SimpleStatus freeze)
        : base(info)
    {
        this.freeze = freeze;
    }

    // Methods

    public override Status Transform(QuickElement element)
    {
        switch (element.ElementType)
        {
            case Elements.Water:
            case Elements.Oil:
                return freeze;
        }

        return null;
    }

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
    }
}
