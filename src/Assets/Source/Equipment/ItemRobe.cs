using System;
using UnityEngine;

/// <summary>
/// Special item for focal point clothes such as robes which
/// changes the primary material of the character.
/// </summary>
[AddComponentMenu("iMagicka/Items/Types/Basic Robe")]
public class ItemRobe : EquipableItem
{
    [SerializeField]
    private Material _robeMaterial;

    public override int Priority
    {
        get { return 1; }
    }

    public override void EnableGraphics(BaseGraphics graphics)
    {
        //HAX: Resetting parenting due to a weird Unity bug
        // where OnTriggerEnter must be called before reparenting
        // our base representation!?
        Vector3 localPos = transform.localPosition;
        transform.parent = graphics.transform;
        transform.localPosition = localPos;

        graphics.MainMaterial = _robeMaterial;

        Utility.SetLayer(gameObject, (UnityLayer)graphics.gameObject.layer);
		AttachEquipObjects(graphics);
    }

    public override void DoDisableGraphics()
    {
        Destroy(gameObject);
    }

    protected override void DoEnable(IEntity entity)
    {
        BaseGraphics gfx = entity.Graphics; 
        EnableGraphics(gfx);
    }

    protected override void DoDisable()
    {
        DisableGraphics();
    }

    public override ItemType Type
    {
        get { return ItemType.Robe; }
    }
}
