/*
 * Oil-covered state whose Transform returns the supplied burning status for a Fire element and the
 * supplied freeze status for a Cold element; any other element gives null. Both targets are passed
 * in at construction and not created here.
 */
using UnityEngine;

public class OiledStatus : Status
{
    private BurningStatus burn;
    private SimpleStatus freeze;

    public OiledStatus(StatusInfo info, BurningStatus burn, SimpleStatus freeze)
        : base(info)
    {
        this.burn = burn;
        this.freeze = freeze;
    }

    public override Status Transform(QuickElement element)
    {
        switch (element.ElementType)
        {
            case Elements.Fire:
                return burn;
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
