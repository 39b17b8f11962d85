/*
 * Shows a town node on the map with a visited or not-visited dot once the local profile has
 * unlocked the town, plus an unlock effect the first time. RecreateUnlockGraphics clears both
 * objects before rebuilding, so no copies pile up.
 */
using UnityEngine;

public class TownMapNode : MapNode
{
    [SerializeField]
    private TownId _town;
    [SerializeField]
    private GameObject _notVisitedDot;
    [SerializeField]
    private GameObject _visitedDot;
    [SerializeField]
    private GameObject _unlockEffect;
    private GameObject effect;
    private GameObject dot;

    public override TownId TownId
    {
        get
        {
            return _town;
        }
    }

    protected override bool Clickable
    {
        get { return true; }
    }

    public void RecreateUnlockGraphics()
    {
        DestroyUnlockGraphics();
        if (Services.LocalProfile.IsUnlocked(_town))
        {
            CreateUnlockGraphics();
        }
    }

    protected override bool CreateUnlockGraphics()
    {
        if ((_town.State & TownId.ItemState.Visited) != 0)
        {
            CreateDot(out dot, _visitedDot);
        }
        else
        {
            CreateDot(out dot, _notVisitedDot);
        }
        // NotRecent is set right after the effect spawns, so the effect plays only the first time
        // the graphics are built. The return value reports whether it played.
        if ((_town.State & TownId.ItemState.NotRecent) == 0)
        {
            CreateDot(out effect, _unlockEffect);
            _town.State |= TownId.ItemState.NotRecent;
            return true;
        }
        return false;
    }

    protected override void DestroyUnlockGraphics()
    {
        Destroy(effect);
        Destroy(dot);
        effect = null;
        dot = null;
    }

    private void CreateDot(out GameObject target, GameObject prefab)
    {
        // The copy is parented to the node's parent rather than the node itself, and it is lifted
        // 0.25 on z from the node's position.
        target = (GameObject)Instantiate(prefab, transform.position, prefab.transform.rotation);
        target.transform.parent = transform.parent;
        Vector3 pos = transform.position;
        pos.z += 0.25f;
        target.transform.position = pos;
    }
}
