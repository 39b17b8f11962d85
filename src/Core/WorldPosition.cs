using UnityEngine;

/// <summary>
/// A position in the level: X runs along the level, Y is the depth on the ground (further back is higher up on
/// screen). In the scene an entity standing at (X, Y) is at (X, Y, Y * DepthPerY): the ground is the plane where
/// height and depth go together, so the camera (looking along +z) sees the depth as height and things further back
/// are drawn behind. Things in the air keep their depth (z) and are higher than the ground plane for it.
/// </summary>
[System.Serializable]
public struct WorldPosition
{
    /// <summary>How far along z one unit of Y depth is.</summary>
    public const float DepthPerY = 1.0f;

    /// <summary>The z of the level's background layer, behind everything that moves.</summary>
    public const float BackgroundDepth = 10.0f;

    /// <summary>The z of the foreground layer, in front of everything that moves.</summary>
    public const float ForegroundDepth = 0.0f;

    /// <summary>How far in front of the foreground trace rays start, and twice how far they reach.</summary>
    private const float TraceStart = 50.0f;

    public float x;
    public float y;

    public WorldPosition(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public WorldPosition(Vector2 v)
    {
        this.x = v.x;
        this.y = v.y;
    }

    public float X
    {
        get { return x; }
        set { x = value; }
    }

    public float Y
    {
        get { return y; }
        set { y = value; }
    }

    public static WorldPosition Zero
    {
        get { return new WorldPosition(0f, 0f); }
    }

    /// <summary>The z at which something standing on the ground at this position is placed.</summary>
    public float Depth
    {
        get { return y * DepthPerY; }
    }

    /// <summary>The height (scene y) of the ground at the depth z.</summary>
    public static float GetGroundPlaneForDepth(float z)
    {
        return z / DepthPerY;
    }

    /// <summary>The point height units above this ground position, at its depth.</summary>
    public Vector3 ToHeight(float height)
    {
        return new Vector3(x, y + height, Depth);
    }

    /// <summary>This position on screen, moved back onto the background layer.</summary>
    public Vector3 ToBackground()
    {
        return new Vector3(x, y, BackgroundDepth);
    }

    /// <summary>This position on screen, moved forward onto the foreground layer.</summary>
    public Vector3 ToForeground()
    {
        return new Vector3(x, y, ForegroundDepth);
    }

    /// <summary>A ray along the camera's view through this position, starting in front of everything.</summary>
    public Ray ToTraceRay()
    {
        return ToTraceRay(0f);
    }

    /// <summary>As <see cref="ToTraceRay()"/>, started further forward so a sphere of the radius starts clear.</summary>
    public Ray ToTraceRay(float radius)
    {
        return new Ray(new Vector3(x, y, ForegroundDepth - TraceStart - radius), Vector3.forward);
    }

    public static float DistanceSquared(WorldPosition a, WorldPosition b)
    {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        return dx * dx + dy * dy;
    }

    public static float Distance(WorldPosition a, WorldPosition b)
    {
        return Mathf.Sqrt(DistanceSquared(a, b));
    }

    public static WorldPosition Lerp(WorldPosition a, WorldPosition b, float t)
    {
        t = Mathf.Clamp01(t);
        return new WorldPosition(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
    }

    public static implicit operator Vector3(WorldPosition p)
    {
        return new Vector3(p.x, p.y, p.Depth);
    }

    public static implicit operator WorldPosition(Vector3 v)
    {
        return new WorldPosition(v.x, v.y);
    }

    public static implicit operator WorldPosition(Vector2 v)
    {
        return new WorldPosition(v.x, v.y);
    }

    public static implicit operator Vector2(WorldPosition p)
    {
        return new Vector2(p.x, p.y);
    }

    public static WorldPosition operator +(WorldPosition a, WorldPosition b)
    {
        return new WorldPosition(a.x + b.x, a.y + b.y);
    }

    public static Vector3 operator +(Vector3 a, WorldPosition b)
    {
        return a + (Vector3)b;
    }

    public static Vector3 operator +(WorldPosition a, Vector3 b)
    {
        return (Vector3)a + b;
    }

    /// <summary>The step from b to a on the ground (z is 0).</summary>
    public static Vector3 operator -(WorldPosition a, WorldPosition b)
    {
        return new Vector3(a.x - b.x, a.y - b.y, 0f);
    }

    public static Vector2 operator -(WorldPosition a, Vector2 b)
    {
        return new Vector2(a.x - b.x, a.y - b.y);
    }

    public static Vector3 operator -(WorldPosition a, Vector3 b)
    {
        return (Vector3)a - b;
    }

    public static Vector3 operator -(Vector3 a, WorldPosition b)
    {
        return a - (Vector3)b;
    }

    public static bool operator ==(WorldPosition a, WorldPosition b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(WorldPosition a, WorldPosition b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is WorldPosition && this == (WorldPosition)obj;
    }

    public override int GetHashCode()
    {
        return x.GetHashCode() ^ (y.GetHashCode() << 2);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
