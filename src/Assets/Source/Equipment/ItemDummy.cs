/*
 * Equipable placeholder with no graphics of its own. Enabling it activates the object and parents
 * it at the origin of the entity's graphics. Disabling its graphics unparents and deactivates it,
 * while disabling the item destroys its GameObject. Its priority is 1.
 */
using System;
using UnityEngine;

/// <summary>
/// Basic empty equipable item for clothes that
/// contains no logic or graphics.
/// </summary>
[AddComponentMenu("iMagicka/Items/Types/Dummy equip")]
public class ItemDummy : EquipableItem
{
    public override int Priority
    {
        get { return 1; }
    }

    public override void EnableGraphics(BaseGraphics graphics)
    {
        NGUITools.SetActive(gameObject, true);
        transform.parent = graphics.transform;
        transform.localPosition = Vector3.zero;
    }

    public override void DoDisableGraphics()
    {
        transform.parent = null;
        NGUITools.SetActive(gameObject, false);
    }

    protected override void DoEnable(IEntity entity)
    {
        EnableGraphics(entity.Graphics);
    }

    protected override void DoDisable()
    {
        Destroy(gameObject);
    }

    public override ItemType Type
    {
        get { return ItemType.Dummy; }
    }
}
