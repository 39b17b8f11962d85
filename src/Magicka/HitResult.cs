/// <summary>
/// Pairs a hit mode with an overkill amount, both set only by the constructor and read through
/// properties; overkill defaults to zero, and HitAlive shares Normal's value.
/// </summary>
public struct HitResult
{
    public enum HitMode
    {
        Normal,
        Cooldown,
        Ignored,
        HitAlive = Normal
    }

    private HitResult.HitMode mode;

    private float overkill;

    public HitResult(HitResult.HitMode m, float o = 0f)
    {
        this.mode = m;
        this.overkill = o;
    }

    public HitResult.HitMode Mode
    {
        get { return this.mode; }
    }

    public float Overkill
    {
        get { return this.overkill; }
    }
}
