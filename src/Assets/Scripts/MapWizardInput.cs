/*
 * Moves a wizard marker across a world map and slides one map out as another slides in. Prepare
 * shows the starting map before a wizard exists, and Initialize attaches the wizard and places it
 * at the remembered node. Node clicks start the wizard on a path from the previous node, and
 * SwitchToMap starts a timed slide; EnableMap hooks up the clicks on the server or in single play.
 * The component's enabled flag gates Update: it is turned on when a move or slide begins and off
 * again when the wizard arrives or the slide ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapWizardInput : MonoBehaviour
{
    [SerializeField]
    private SceneId _mainMenuId;
    /// <summary>
    /// Where an incoming map starts its slide; _mapRealPos is where the shown map rests, and
    /// _mapEndPos is where the outgoing map slides to.
    /// </summary>
    [SerializeField]
    private Vector3 _mapStartPos = Vector3.zero;
    [SerializeField]
    private Vector3 _mapEndPos = Vector3.zero;
    [SerializeField]
    private Vector3 _mapRealPos = Vector3.zero;
    private WorldMap owner;
    private List<Vector3> path;
    /// <summary>
    /// previousNode is where the next path starts from. targetNode is set only for level and town
    /// nodes, so Update knows whether to act on arrival.
    /// </summary>
    private MapNode previousNode, targetNode;
    /// <summary>
    /// nextMap is non-null only while a slide is running.
    /// </summary>
    private MapObject currentMap, nextMap;
    private Timer switchTimer;
    private MapWizard mapWizard;

    public void Prepare(WorldMap owner, MapObject startMap)
    {
        this.owner = owner;
        EnableMap(startMap);
        // Update stays off until a click or a map switch needs it.
        enabled = false;
    }

    public void Initialize(WorldMap owner, MapWizard mapWizard)
    {
        this.owner = owner;
        this.mapWizard = mapWizard;
        mapWizard.Visible = true;
        // previousNode comes from an earlier EnableMap call, such as the one in Prepare.
        if (previousNode != null)
        {
            mapWizard.transform.position = previousNode.transform.position;
        }
        if (currentMap != null)
        {
            currentMap.SetNodeTracker(mapWizard.transform);
        }
        enabled = false;
    }

    private void NodeClicked(MapNode node)
    {
        // Clients in a networked game ignore clicks, so input is handled only on the server or in
        // single play.
        if ((Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsClient) || 
            mapWizard == null)
        {
            return;
        }
        // While the wizard is still walking, the path starts from the node nearest its current
        // position instead of the node it was heading to.
        if (!mapWizard.IsAtTarget)
        {
            if (previousNode == null)
            {
                return;
            }
            MapNode closest = MapNode.GetClosest(previousNode, mapWizard.transform.position);
            // If the new node is the same as where we were heading to, then ignore it
            if (node == previousNode)
            {
                return;
            }
            previousNode = closest;
        }

        // Move to the node
        path = MapNode.GetPath(previousNode, node);
        if (path != null)
        {
            mapWizard.FollowPath(path);
        }
        else
        {
            Debug.LogError("Could not move to node", node);
            return;
        }

        previousNode = node;
        // Arriving at any other kind of node just stops Update.
        if (node is LevelMapNode || node is TownMapNode)
        {
            targetNode = node;
        }
        else
        {
            targetNode = null;
        }
        owner.HideLevelInfo();
        enabled = true;
    }

    private void GUI_BackClicked()
    {
        if (Services.NetworkManager.IsClient)
        {
            return;
        }
        Services.LoadScene(_mainMenuId, true);
    }

    private void Awake()
    {
    }

    private void OnDestroy()
    {
    }

    private void GUI_TravelClicked()
    {
        if (Services.NetworkManager.IsClient)
        {
            return;
        }
    }

    public void SwitchToMap(MapObject map)
    {
        // Switching to the shown map does nothing unless a slide to another map is running. In
        // that case the map being slid in becomes current, and this map slides in again from the
        // start position.
        if (map == currentMap)
        {
            if (nextMap == null || map == nextMap)
            {
                return;
            }
        }
        // A switch requested during a slide cuts the running slide short: the outgoing map is
        // hidden, and the incoming map becomes current wherever it had got to.
        if (nextMap != null)
        {
            currentMap.SetNodeTracker(null);
            currentMap.Cleanup();
            currentMap.Visible = false;
            currentMap = nextMap;
        }
        nextMap = map;
        nextMap.Visible = true;
        nextMap.transform.position = _mapStartPos;
        // The slide lasts a quarter second. The wizard stays stopped and hidden until EnableMap
        // shows it on the new map.
        switchTimer = new Timer(0.25f);
        mapWizard.StopMoving();
        mapWizard.Visible = false;
        enabled = true;
    }

    private void EnableMap(MapObject map)
    {
        if (currentMap != null)
        {
            currentMap.SetNodeTracker(null);
            currentMap.Cleanup();
            currentMap.Visible = false;
        }
        currentMap = map;
        currentMap.transform.position = _mapRealPos;
        currentMap.Visible = true;
        nextMap = null;

        currentMap.UnlockNodes();
        MapNode[] nodes = currentMap.GetMapNodes();

        // Register our node's click method
        previousNode = null;
        // If several nodes match the start level, the last one wins. With no match, the map's
        // StartNode is used.
        foreach (MapNode node in nodes)
        {
            if (node.SceneId == Services.ServerProfile.StartLevel && node.SceneId != null)
            {
                previousNode = node;
            }
            // Handlers are attached only where NodeClicked would accept input.
            if (Services.NetworkManager.IsServerOrSingle)
            {
                node.OnClick += NodeClicked;
            }
        }
        if (previousNode == null)
        {
            previousNode = map.StartNode;
        }
        if (mapWizard != null)
        {
            mapWizard.Visible = true;
            mapWizard.SetPosition(previousNode.transform.position);
            currentMap.SetNodeTracker(mapWizard.transform);
        }
    }

    private void Update()
    {
        if (switchTimer != null)
        {
            switchTimer.Update(Time.deltaTime);
            // SmoothStep eases the slide: at 25% of the timer p is 0.15625, and at 50% it is 0.5.
            // Both maps move by the same fraction, so the current map leaves _mapRealPos just as
            // the next one arrives there.
            float p = Mathf.SmoothStep(0f, 1f, switchTimer.Percent);
            Vector3 currentTarget = _mapRealPos + (_mapEndPos - _mapRealPos) * p;
            Vector3 nextTarget = _mapStartPos + (_mapRealPos - _mapStartPos) * p;
            currentMap.transform.position = currentTarget;
            nextMap.transform.position = nextTarget;
            if (switchTimer.Done)
            {
                EnableMap(nextMap);
                enabled = false;
                switchTimer = null;
            }
        }
        else if (mapWizard != null)
        {
            if (mapWizard.IsAtTarget)
            {
                if (targetNode != null)
                {
                    // Level info is shown only for level nodes and only when no other GUI is open,
                    // so a town node just ends the move.
                    if (!owner.IsGuiActive && targetNode is LevelMapNode)
                    {
                        owner.ShowLevelInfo(targetNode.SceneId);
                    }
                }
                enabled = false;
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (path != null)
        {
            // Count - 1 segments join consecutive points, so an empty or one-point path draws
            // nothing.
            for (int i = 0; i < path.Count - 1; i++)
            {
                Vector3 from = path[i];
                Vector3 to = path[i + 1];
                Gizmos.color = Color.red;
                Gizmos.DrawLine(from, to);
            }
        }
    }
}
