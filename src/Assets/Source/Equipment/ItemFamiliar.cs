/*
 * Equipment that spawns a familiar from a prefab and attaches it to the wearer's graphics. The
 * spawned familiar is kept in a field, so enabling the graphics again does nothing while one
 * exists. Showing the graphics toggles the familiar, and disabling the graphics or destroying the
 * item destroys it. In a networked game, enabling the item spawns nothing here.
 */
using System;
using UnityEngine;

/// <summary>
/// Special equipment item for familairs.
/// </summary>
public class ItemFamiliar : EquipableItem
{
    [SerializeField]
    private FamiliarBase _familiarPrefab;

    private FamiliarBase familiar;

    public override int Priority
    {
        get { return -1; }
    }

    public override void EnableGraphics(BaseGraphics graphics)
    {
        // This guard keeps repeated calls from spawning a second familiar.
        if (familiar != null)
            return;
        
        familiar = (FamiliarBase) Instantiate(_familiarPrefab);
        familiar.Attach(graphics.transform);

        Utility.SetLayer(familiar.gameObject, (UnityLayer)graphics.gameObject.layer);
        // Turns off this component's own updates once the familiar has been spawned.
        enabled = false;
    }

    public override void DoDisableGraphics()
    {
        if (familiar != null)
        {
            Destroy(familiar.gameObject);
            familiar = null;
        }

        Destroy(gameObject);
    }

    public override void DoShowGraphics(bool show)
    {
        if (familiar != null)
        {
            familiar.Activate(show);
        }
    }

    /// <summary>
    /// Also removes the familiar when the item is destroyed by any path other than
    /// DoDisableGraphics.
    /// </summary>
    private void OnDestroy()
    {
        if (familiar != null)
        {
            Destroy(familiar.gameObject);
        }
    }

    protected override void DoEnable(IEntity entity)
    {
        // This is done for Familiars because the Familair is
        // simulated on each client individually in a multiplayer game
        if (!Services.NetworkManager.NetworkInUse)
        {
            BaseGraphics gfx = entity.Graphics;
            EnableGraphics(gfx);
            familiar.Enable(entity);
        }
    }

    protected override void DoDisable()
    {
        DisableGraphics();
    }

    public override ItemType Type
    {
        get { return ItemType.Familiar; }
    }
}
