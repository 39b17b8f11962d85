/*
 * When the move hook fires, this modifier casts a configured magic from the entity, limited by a
 * minimum interval and a random chance, and then fires the extra move hooks. Enable resolves the
 * invocation elements, stores the entity, lets only the network owner cast, takes the attack id
 * from a sibling EquipableItem and enables the extra hooks with the same multiplier. Fire returns
 * the cancel-move flag whether or not a cast happened.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Move autocast")]
public class MoveAutocastModifying : OnMoveHookable
{
    public enum TargetMode
    {
        OnMoveTarget,
        Random,
        InFront,
    }

    [SerializeField]
    private IMagicInfo _magic;
    [SerializeField]
    private Elements[] _invokationElements;
    [SerializeField]
    private MoveAutocastModifying.TargetMode _targetMode;
    [SerializeField]
    private float _secondsPerCast;
    [SerializeField]
    private bool _cancelMove = true;
    [SerializeField]
    private float _castingChance = 1f;
    [SerializeField]
    private OnMoveHookable[] _additionalHooks;
    private List<Element> elements;
    private IEntity entity;
    private byte attackIdVar;
    private float lastCastTime;
    private bool doCast = true;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.elements = Services.LogicData.Elements.GetElementsForTypes(this._invokationElements);
        this.entity = entity;
        // On instances that are not the owner, Fire never casts but still returns _cancelMove.
        this.doCast = entity.NetworkEntity.IsOwner;
        EquipableItem component = this.GetComponent<EquipableItem>();
        if ((UnityEngine.Object)component != (UnityEngine.Object)null)
            this.attackIdVar = EquipableItem.ItemTypeToAttackIdVar(component.Type);
        foreach (OnMoveHookable additionalHook in this._additionalHooks)
            additionalHook.Enable(entity, multiplier);
        return 0.0f;
    }

    private void DoCast(UnityEngine.Vector3 target)
    {
        if (this._targetMode == MoveAutocastModifying.TargetMode.Random)
        {
            Camera2D camera = Services.Camera;
            WorldPosition position = Services.Camera.Position;
            // Random mode picks an x within half the visible width on either side of the camera
            // and a y anywhere in the level's vertical bounds. For example, a visible width of 20
            // allows an x offset from −10 to 10.
            position.X += (float)((double)UnityEngine.Random.Range(-0.5f, 0.5f) * (double)camera.VisibleWidth);
            UnityEngine.Rect levelBounds = Services.LevelManager.LevelBounds;
            position.Y = UnityEngine.Random.Range(levelBounds.yMin, levelBounds.yMax);
            target = (UnityEngine.Vector3)position;
        }
        else if (this._targetMode == MoveAutocastModifying.TargetMode.InFront)
        {
            WorldPosition position = this.entity.Position;
            // The target's side depends on the sign of the graphics x scale. For example, a scale
            // of −1 puts the target 3 units to the right.
            position.X -= this.entity.Graphics.transform.localScale.x * 3f;
            target = (UnityEngine.Vector3)position;
        }
        IMagic magicForInfo = Services.LogicData.Magics.GetMagicForInfo(this._magic);
        IMagic.QuickInvokationData invokationData = IMagic.MakeQuickInvokation(this.entity, target, this.elements);
        invokationData.attackIdVar = this.attackIdVar;
        magicForInfo.QuickInvoke(invokationData);
        magicForInfo.ShowInfo(null, (UnityEngine.Vector3)this.entity.Position, false);
    }

    public override bool Fire(WorldPosition target, bool priority)
    {
        // A priority call skips the interval check but still rolls the casting chance.
        // lastCastTime starts at 0, so a non-priority cast needs timeSinceLevelLoad to be at least
        // _secondsPerCast.
        if (this.doCast && (priority || UnityEngine.Time.timeSinceLevelLoad - this.lastCastTime >= this._secondsPerCast) && UnityEngine.Random.value <= this._castingChance)
        {
            this.lastCastTime = UnityEngine.Time.timeSinceLevelLoad;
            this.DoCast((UnityEngine.Vector3)target);
            // The extra hooks fire only after a cast, and their return values are ignored.
            foreach (OnMoveHookable additionalHook in this._additionalHooks)
                additionalHook.Fire(target, priority);
        }
        return this._cancelMove;
    }
}
