/*
 * Forms one vertex of a graph of map locations. Awake mirrors the editor-set links into a
 * deduplicated neighbour list that both the pathfinding and the reachability code use. Unlock
 * marks the node, binds a click handler if the subclass reports it clickable, and hands graphics
 * to the subclass hooks; Cleanup undoes all of this and also runs from OnDestroy. GotClick finds
 * the nearest new touch that is not over NGUI and raises OnClick when that touch is within the
 * click radius. GetPath runs an A* search over the neighbour lists and returns world positions.
 * GetClosest floods the connected nodes to find the one nearest a point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNode : MonoBehaviour
{
    [SerializeField]
    private MapNode[] _connections;
    [SerializeField]
    private float _clickRadius = 0.05f;
    /// <summary>
    /// Deduplicated neighbours, filled by Awake on both ends of each link.
    /// </summary>
    private List<MapNode> allConnections = new List<MapNode>();

    public event ClickFunc OnClick;

    /// <summary>
    /// False by default, so base nodes never bind input.
    /// </summary>
    protected virtual bool Clickable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// SceneId and TownId are null by default; MapObject asks the server profile about both.
    /// </summary>
    public virtual SceneId SceneId
    {
        get
        {
            return null;
        }
    }

    public virtual TownId TownId
    {
        get
        {
            return null;
        }
    }

    public bool Unlocked { get; private set; }

    private void Awake()
    {
        // Each link is added both ways. AddConnection skips duplicates, so two nodes that list
        // each other still hold one entry each.
        foreach (MapNode other in this._connections)
        {
            this.AddConnection(other);
            other.AddConnection(this);
        }
    }

    public void Cleanup()
    {
        // Drops the graphics, the input binding and every OnClick subscriber, and clears Unlocked
        // so the node can be unlocked again.
        this.DestroyUnlockGraphics();
        Services.InputManager.Unbind(new InputCallback(this.GotClick));
        this.OnClick = null;
        this.Unlocked = false;
    }

    public bool Unlock()
    {
        // The result reports whether the subclass spawned a new unlock effect; MapObject uses it
        // to decide whether to save.
        this.Unlocked = true;
        if (this.Clickable)
        {
            Services.InputManager.Bind(new InputCallback(this.GotClick), InputProirity.Gui, InputLayers.Map);
        }
        return this.CreateUnlockGraphics();
    }

    protected virtual bool CreateUnlockGraphics()
    {
        return false;
    }

    protected virtual void DestroyUnlockGraphics()
    {
    }

    protected virtual void DoSetTrackTarget(Transform target)
    {
    }

    public void SetTrackTarget(Transform target)
    {
        this.DoSetTrackTarget(target);
    }

    private void AddConnection(MapNode other)
    {
        if (!this.allConnections.Contains(other))
        {
            this.allConnections.Add(other);
        }
    }

    private void BreakConnection(MapNode other)
    {
        // Removes the link from this node's list only; the other node's list is unchanged.
        this.allConnections.Remove(other);
    }

    private void OnDestroy()
    {
        this.Cleanup();
    }

    private bool GotClick(IList<TouchData> data)
    {
        // The node is projected to screen space once and compared with every touch.
        ScreenPosition screenPosition = Services.Camera.ToScreenPosition(base.transform.position);
        bool found = false;
        // The starting value of 1000000 acts as a ceiling, so touches whose squared distance is
        // not below it never count as found.
        float minDistanceSq = 1000000f;
        for (int i = 0; i < data.Count; i++)
        {
            // Only touches that just began are considered, and those over an NGUI object are
            // skipped so that UI taps do not select map nodes.
            if (data[i].Phase == TouchPhase.Began)
            {
                if (UICamera.IsObjectAtPosition(ScreenPosition.ToPixelPosition(data[i].Position)))
                {
                    continue;
                }
                ScreenPosition offset = screenPosition - data[i].Position;
                float distanceSq = offset.X * offset.X + offset.Y * offset.Y;
                if (distanceSq < minDistanceSq)
                {
                    minDistanceSq = distanceSq;
                    found = true;
                }
            }
        }
        if (!found)
        {
            return false;
        }
        // Only the nearest eligible touch is tested: with a radius of 0.05, an offset of
        // (0.03,0.03) is about 0.042 away and hits. A hit returns true even with no subscribers.
        if (Mathf.Sqrt(minDistanceSq) < this._clickRadius)
        {
            if (this.OnClick != null)
            {
                this.OnClick(this);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The heuristic is the X/Y Manhattan distance scaled by 10; a difference of (3,4) gives 70.
    /// </summary>
    private static float HFunction(MapNode a, MapNode b)
    {
        Vector3 difference = b.transform.position - a.transform.position;
        return 10f * (Mathf.Abs(difference.x) + Mathf.Abs(difference.y));
    }

    /// <summary>
    /// Edge cost is the 3D Euclidean distance; a difference of (3,4,0) gives 5.
    /// </summary>
    private static float GFunction(MapNode a, MapNode b)
    {
        return Vector3.Distance(a.transform.position, b.transform.position);
    }

    public static List<Vector3> GetPath(MapNode from, MapNode to)
    {
        List<MapNode.NodeData> closed = new List<MapNode.NodeData>();
        List<MapNode.NodeData> open = new List<MapNode.NodeData>();
        // The search starts with g of 0, so f equals the heuristic alone.
        open.Add(new MapNode.NodeData(from, null, MapNode.HFunction(from, to), 0f));
        for (;;)
        {
            // A linear scan picks the open entry with the lowest f; an entry that only ties with
            // open[0] does not replace it.
            MapNode.NodeData current = open[0];
            float f = current.f;
            for (int i = open.Count - 1; i >= 1; i--)
            {
                if (open[i].f < f)
                {
                    current = open[i];
                    f = current.f;
                }
            }
            open.Remove(current);
            closed.Add(current);
            // Closed neighbours are skipped. An open neighbour is re-parented when reaching it
            // through current is cheaper, and a new neighbour joins open with g = current g + edge
            // cost.
            foreach (MapNode mapNode in current.node.allConnections)
            {
                bool isClosed = false;
                foreach (MapNode.NodeData done in closed)
                {
                    if (done.node == mapNode)
                    {
                        isClosed = true;
                        break;
                    }
                }
                if (!isClosed)
                {
                    MapNode.NodeData known = null;
                    foreach (MapNode.NodeData openData in open)
                    {
                        if (openData.node == mapNode)
                        {
                            known = openData;
                            break;
                        }
                    }
                    if (known != null)
                    {
                        float g = current.g + MapNode.GFunction(current.node, mapNode);
                        if (g < known.g)
                        {
                            known.from = current;
                            known.g = g;
                            known.f = known.g + known.h;
                        }
                    }
                    else
                    {
                        open.Add(new MapNode.NodeData(mapNode, current, MapNode.HFunction(mapNode, to), current.g + MapNode.GFunction(current.node, mapNode)));
                    }
                }
            }
            // The goal test runs after expansion: once `to` is closed, the from links are followed
            // back and reversed, so the path runs from `from` to `to` inclusive. When from equals
            // to, the path is that single position.
            MapNode.NodeData goal = null;
            foreach (MapNode.NodeData closedData in closed)
            {
                if (closedData.node == to)
                {
                    goal = closedData;
                    break;
                }
            }
            if (goal != null)
            {
                List<Vector3> path = new List<Vector3>();
                MapNode.NodeData previous = goal.from;
                path.Add(goal.node.transform.position);
                while (previous != null)
                {
                    goal = previous;
                    path.Add(goal.node.transform.position);
                    previous = goal.from;
                }
                path.Reverse();
                return path;
            }
            // Open runs empty only when `to` cannot be reached through the neighbour lists, and
            // the result is then null.
            if (open.Count == 0)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A recursive depth-first flood; checking the set first keeps cycles from recursing forever.
    /// </summary>
    private void AddToSet(HashSet<MapNode> nodes)
    {
        nodes.Add(this);
        foreach (MapNode mapNode in this.allConnections)
        {
            if (!nodes.Contains(mapNode))
            {
                mapNode.AddToSet(nodes);
            }
        }
    }

    /// <summary>
    /// Only nodes reachable from startSet are considered, using full 3D squared distance. The
    /// strict comparison keeps the earlier node on a tie.
    /// </summary>
    public static MapNode GetClosest(MapNode startSet, Vector3 P)
    {
        HashSet<MapNode> hashSet = new HashSet<MapNode>();
        startSet.AddToSet(hashSet);
        MapNode result = startSet;
        float sqrMagnitude = (startSet.transform.position - P).sqrMagnitude;
        foreach (MapNode mapNode in hashSet)
        {
            float sqrMagnitude2 = (mapNode.transform.position - P).sqrMagnitude;
            if (sqrMagnitude2 < sqrMagnitude)
            {
                result = mapNode;
                sqrMagnitude = sqrMagnitude2;
            }
        }
        return result;
    }

    private void OnDrawGizmos()
    {
        Vector3 position = base.transform.position;
        // An unselected node is drawn gray when locked and red when unlocked, with blue lines to
        // its non-null serialized links.
        Gizmos.color = ((!this.Unlocked) ? Color.gray : Color.red);
        Gizmos.DrawSphere(position, 0.15f);
        if (this._connections != null)
        {
            MapNode[] array = this._connections;
            foreach (MapNode mapNode in array)
            {
                if (!(mapNode == null))
                {
                    Gizmos.color = Color.blue;
                    Gizmos.DrawLine(position, mapNode.transform.position);
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 position = base.transform.position;
        // A selected node is drawn as a slightly larger white or green sphere with green links.
        Gizmos.color = ((!this.Unlocked) ? Color.white : Color.green);
        Gizmos.DrawSphere(position, 0.17f);
        if (this._connections != null)
        {
            MapNode[] array = this._connections;
            foreach (MapNode mapNode in array)
            {
                if (!(mapNode == null))
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(position, mapNode.transform.position);
                }
            }
        }
    }

    public delegate void ClickFunc(MapNode node);

    /// <summary>
    /// Search bookkeeping per node: h is the heuristic to the goal, g is the cost from the start, f
    /// is g + h, and from is the parent used to rebuild the path.
    /// </summary>
    private class NodeData
    {
        public MapNode node;
        public MapNode.NodeData from;
        public float h;
        public float g;
        public float f;

        public NodeData(MapNode node, MapNode.NodeData from, float h, float g)
        {
            this.node = node;
            this.from = from;
            this.h = h;
            this.g = g;
            this.f = h + g;
        }
    }
}
