using UnityEngine;

/// <summary>
/// One touch (or the mouse) as the InputManager hands it to the bound InputCallbacks.
/// </summary>
public struct TouchData
{
    private ScreenPosition position;
    private TouchPhase phase;
    private int fingerId;

    public TouchData(Vector3 pixelPosition, float deltaTime, TouchPhase phase)
        : this(pixelPosition, deltaTime, phase, 0)
    {
    }

    public TouchData(Vector3 pixelPosition, float deltaTime, TouchPhase phase, int fingerId)
    {
        this.position = ScreenPosition.FromPixelPosition(pixelPosition);
        this.phase = phase;
        this.fingerId = fingerId;
    }

    public ScreenPosition Position
    {
        get { return position; }
    }

    public TouchPhase Phase
    {
        get { return phase; }
    }

    public int FingerId
    {
        get { return fingerId; }
    }
}
