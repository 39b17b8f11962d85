/*
 * Wet state that returns the supplied freeze status when a Cold element arrives and returns null
 * for every other element.
 */
using UnityEngine;

public class WetStatus : Status
{
    private SimpleStatus freeze;

    public WetStatus(StatusInfo info, SimpleStatus freeze)
        : base(info)
    {
        this.freeze = freeze;
    }

    // Methods

    public override Status Transform(QuickElement element)
    {
        switch (element.ElementType)
        {
            case Elements.Cold:
                return freeze;
        }

        return null;
    }

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
    }
}
