using UnityEngine;

/// <summary>
/// A point on the screen independent of its resolution: (0, 0) is the bottom left corner and (1, 1) the top right.
/// </summary>
public struct ScreenPosition
{
    private float x;
    private float y;

    public ScreenPosition(float x, float y)
    {
        this.x = x;
        this.y = y;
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

    /// <summary>The screen position of a point given in pixels.</summary>
    public static ScreenPosition FromPixelPosition(Vector3 pixels)
    {
        return new ScreenPosition(pixels.x / Screen.width, pixels.y / Screen.height);
    }

    /// <summary>The point in pixels, as Unity's screen coordinates.</summary>
    public static Vector3 ToPixelPosition(ScreenPosition position)
    {
        return new Vector3(position.x * Screen.width, position.y * Screen.height, 0f);
    }

    public static ScreenPosition operator -(ScreenPosition a, ScreenPosition b)
    {
        return new ScreenPosition(a.x - b.x, a.y - b.y);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
