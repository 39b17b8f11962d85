/*
 * Stores points in order and keeps a running Length that AddPoint extends by each new segment, so
 * GetPosition can walk the segments and interpolate a point at a given distance.
 */
using System.Collections.Generic;

/// <summary>
/// Straightforward implementation of IWalkPath.
/// </summary>
public class WalkPath : IWalkPath
{
    private List<WorldPosition> points;

    public WalkPath()
    {
        points = new List<WorldPosition>();
    }

    public int Count { get { return points.Count; } }

    public WorldPosition Start
    {
        get { return points[0]; }
    }

    public WorldPosition End
    {
        get { return points[points.Count - 1]; }
    }

    public float Length { get; private set; }

    public void AddPoint(WorldPosition position)
    {
        points.Add(position);
        // The first point only opens the path and adds no length.
        if (points.Count > 1)
        {
            WorldPosition last = points[points.Count - 2];
            Length += WorldPosition.Distance(last, position);
        }
    }

    // Gets a walkpath postion at a given distance from the start of this path.
    public WorldPosition GetPosition(float distanceFromStart)
    {
        if (Count < 2)
            throw new System.Exception("Needs at least two points in a path.");

        float remaining = distanceFromStart;
        int i = 0;
        // Stops before the final segment, so any distance past the earlier segments lands on the
        // last one. For points at 0, 10 and 30 along a line, distance 15 leaves 5 on the 20-long
        // second segment, giving t 0.25.
        for (; i < Count - 2; i++)
        {
            float segment = WorldPosition.Distance(points[i], points[i + 1]);
            if (remaining <= segment)
                break;
            remaining -= segment;
        }

        float segmentLength = WorldPosition.Distance(points[i], points[i + 1]);
        // A zero-length segment gives t 0 instead of dividing by zero.
        float t = segmentLength > 0f ? remaining / segmentLength : 0f;

        return WorldPosition.Lerp(points[i], points[i + 1], t);
    }

    public WorldPosition GetWaypoint(int index)
    {
        return points[index];
    }
}
