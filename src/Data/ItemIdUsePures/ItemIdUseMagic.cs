/*
 * Usable item that casts a configured spell at a position adjusted by the chosen mode, adding
 * optional extra elements resolved from their types. The return value is a random roll against the
 * user's item persistence chance.
 */
using System;
using UnityEngine;

/// <summary>
/// Special item which invokes a spell.
/// </summary>
[PersistentScriptableObject]
public class ItemIdUseMagic : ItemIdUse
{
    public enum PositionMode
    {
        None,
        InFront,
        Random
    }

    [SerializeField]
    private IMagicInfo _magic;

    [SerializeField]
    private Elements[] _optionalElements;

    [SerializeField]
    private PositionMode _positionMode = PositionMode.InFront;

    [SerializeField]
    private float _positionVar = 1.5f;

    public override bool Invoke(IEntity entity, Vector3 position)
    {
        IMagic magic = Services.LogicData.Magics.GetMagicForInfo(_magic);

        System.Collections.Generic.List<Element> optional = new System.Collections.Generic.List<Element>();

        foreach (var elem in _optionalElements)
        {
            optional.Add(Services.LogicData.Elements.GetElementForType(elem));
        }

        if (_positionMode == PositionMode.InFront)
        {
            // Offsets x by the entity's x scale times _positionVar; for example, a scale of -1
            // with the default of 1.5 moves the position 1.5 toward negative x.
            position.x += entity.GameObject.transform.localScale.x*_positionVar;
        }
        else if (_positionMode == PositionMode.Random)
        {
            // Random mode replaces x and y with a point inside the level bounds, but keeps z.
            Rect bounds = Services.LevelManager.LevelBounds;

            position.x = UnityEngine.Random.Range(bounds.xMin, bounds.xMax);
            position.y = UnityEngine.Random.Range(bounds.yMin, bounds.yMax);
        }

        IMagic.QuickInvokationData invokeData = IMagic.MakeQuickInvokation(entity, position, optional);
        invokeData.attackIdVar = 6;

        magic.QuickInvoke(invokeData);

        // True with a probability equal to the chance; for example, 0.25 gives true about one use
        // in four.
        return UnityEngine.Random.value <= entity.LogicModifier.ItemPersistenceChance();
    }
}
