/*
 * Runs bulk operations over every MapNode found under the parent of _startNode: unlocking the
 * nodes the server profile reports as unlocked, setting a shared track target, and cleanup.
 * Visible toggles the whole object through NGUITools.
 */
using UnityEngine;

public class MapObject : MonoBehaviour
{
    [SerializeField]
    private MapNode _startNode;
    private bool visible = true;

    public MapNode StartNode
    {
        get
        {
            return this._startNode;
        }
    }

    public bool Visible
    {
        get
        {
            return this.visible;
        }
        set
        {
            NGUITools.SetActive(base.gameObject, value);
            this.visible = value;
        }
    }

    public void UnlockNodes()
    {
        MapNode[] mapNodes = this.GetMapNodes();
        // Each Unlock result is ORed in, so the local profile is saved once if any node spawned a
        // new unlock effect.
        bool anyUnlocked = false;
        foreach (MapNode mapNode in mapNodes)
        {
            if (Services.ServerProfile.IsUnlocked(mapNode.SceneId) || Services.ServerProfile.IsUnlocked(mapNode.TownId))
            {
                anyUnlocked |= mapNode.Unlock();
            }
        }
        if (anyUnlocked)
        {
            Services.LocalProfile.Save();
        }
    }

    public void SetNodeTracker(Transform trackTarget)
    {
        MapNode[] mapNodes = this.GetMapNodes();
        foreach (MapNode mapNode in mapNodes)
        {
            mapNode.SetTrackTarget(trackTarget);
        }
    }

    public void Cleanup()
    {
        // Skipped without a start node, because GetMapNodes reaches the nodes through its parent.
        if (this._startNode != null)
        {
            MapNode[] mapNodes = this.GetMapNodes();
            foreach (MapNode mapNode in mapNodes)
            {
                mapNode.Cleanup();
            }
        }
    }

    public MapNode[] GetMapNodes()
    {
        // Returns the start node, its siblings and their descendants; the start node must have a
        // parent.
        return this._startNode.transform.parent.GetComponentsInChildren<MapNode>();
    }
}
