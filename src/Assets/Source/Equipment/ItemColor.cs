using System;
using UnityEngine;

/// <summary>
/// Special item which changes the color of a character.
/// </summary>
public class ItemColor : EquipableItem
{
    public override int Priority
    {
        get { return 0; }
    }

    [SerializeField]
    private Color _color = Color.white;

    private BaseGraphics graphics;

    private Color startingColor;

    public override void EnableGraphics(BaseGraphics graphics)
    {
        //HAX: Resetting parenting due to a weird Unity bug
        // where OnTriggerEnter must be called before reparenting
        // our base representation!?
        Vector3 localPos = transform.localPosition;
        transform.parent = graphics.transform;
        transform.localPosition = localPos;

        this.graphics = graphics;
        startingColor = graphics.BaseColor;
		graphics.BaseColor = _color;

        Utility.SetLayer(gameObject, (UnityLayer)graphics.gameObject.layer);
		AttachEquipObjects(graphics);
    }

    public override void DoDisableGraphics()
    {
        if (graphics != null)
            graphics.BaseColor = startingColor;

        Destroy(gameObject);
    }

    public override void DoResetGraphics()
    {
        graphics.BaseColor = startingColor;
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
        get { return ItemType.Color; }
    }
}
