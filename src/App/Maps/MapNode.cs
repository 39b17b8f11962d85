using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNode : MonoBehaviour
{
    [SerializeField]
    private MapNode[] _connections;
    [SerializeField]
    private float _clickRadius = 0.05f;
    private List<MapNode> allConnections = new List<MapNode>();

    public event ClickFunc OnClick;

    protected virtual bool Clickable
    {
        get
        {
            return false;
        }
    }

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
        foreach (MapNode other in this._connections)
        {
            this.AddConnection(other);
            other.AddConnection(this);
        }
    }

    public void Cleanup()
    {
        this.DestroyUnlockGraphics();
        Services.InputManager.Unbind(new InputCallback(this.GotClick));
        this.OnClick = null;
        this.Unlocked = false;
    }

    public bool Unlock()
    {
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
        this.allConnections.Remove(other);
    }

    private void OnDestroy()
    {
        this.Cleanup();
    }

    private bool GotClick(IList<TouchData> data)
    {
        ScreenPosition screenPosition = Services.Camera.ToScreenPosition(base.transform.position);
        bool flag = false;
        float num = 1000000f;
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].Phase == TouchPhase.Began)
            {
                if (UICamera.IsObjectAtPosition(ScreenPosition.ToPixelPosition(data[i].Position)))
                {
                    continue;
                }
                ScreenPosition screenPosition2 = screenPosition - data[i].Position;
                float num2 = screenPosition2.X * screenPosition2.X + screenPosition2.Y * screenPosition2.Y;
                if (num2 < num)
                {
                    num = num2;
                    flag = true;
                }
            }
        }
        if (!flag)
        {
            return false;
        }
        if (Mathf.Sqrt(num) < this._clickRadius)
        {
            if (this.OnClick != null)
            {
                this.OnClick(this);
            }
            return true;
        }
        return false;
    }

    private static float HFunction(MapNode a, MapNode b)
    {
        Vector3 vector = b.transform.position - a.transform.position;
        return 10f * (Mathf.Abs(vector.x) + Mathf.Abs(vector.y));
    }

    private static float GFunction(MapNode a, MapNode b)
    {
        return Vector3.Distance(a.transform.position, b.transform.position);
    }

    public static List<Vector3> GetPath(MapNode from, MapNode to)
    {
        List<MapNode.NodeData> list = new List<MapNode.NodeData>();
        List<MapNode.NodeData> list2 = new List<MapNode.NodeData>();
        list2.Add(new MapNode.NodeData(from, null, MapNode.HFunction(from, to), 0f));
        for (;;)
        {
            MapNode.NodeData nodeData = list2[0];
            float f = nodeData.f;
            for (int i = list2.Count - 1; i >= 1; i--)
            {
                if (list2[i].f < f)
                {
                    nodeData = list2[i];
                    f = nodeData.f;
                }
            }
            list2.Remove(nodeData);
            list.Add(nodeData);
            foreach (MapNode mapNode in nodeData.node.allConnections)
            {
                bool flag = false;
                foreach (MapNode.NodeData nodeData2 in list)
                {
                    if (nodeData2.node == mapNode)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    MapNode.NodeData nodeData3 = null;
                    foreach (MapNode.NodeData nodeData4 in list2)
                    {
                        if (nodeData4.node == mapNode)
                        {
                            nodeData3 = nodeData4;
                            break;
                        }
                    }
                    if (nodeData3 != null)
                    {
                        float num = nodeData.g + MapNode.GFunction(nodeData.node, mapNode);
                        if (num < nodeData3.g)
                        {
                            nodeData3.from = nodeData;
                            nodeData3.g = num;
                            nodeData3.f = nodeData3.g + nodeData3.h;
                        }
                    }
                    else
                    {
                        list2.Add(new MapNode.NodeData(mapNode, nodeData, MapNode.HFunction(mapNode, to), nodeData.g + MapNode.GFunction(nodeData.node, mapNode)));
                    }
                }
            }
            MapNode.NodeData nodeData5 = null;
            foreach (MapNode.NodeData nodeData6 in list)
            {
                if (nodeData6.node == to)
                {
                    nodeData5 = nodeData6;
                    break;
                }
            }
            if (nodeData5 != null)
            {
                List<Vector3> list3 = new List<Vector3>();
                MapNode.NodeData nodeData7 = nodeData5.from;
                list3.Add(nodeData5.node.transform.position);
                while (nodeData7 != null)
                {
                    nodeData5 = nodeData7;
                    list3.Add(nodeData5.node.transform.position);
                    nodeData7 = nodeData5.from;
                }
                list3.Reverse();
                return list3;
            }
            if (list2.Count == 0)
            {
                return null;
            }
        }
    }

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
