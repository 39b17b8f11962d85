using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The neutral ILogicModifier, for hits and casts that no entity's equipment changes: what EquipableBase gives
/// with no items.
/// </summary>
public class DefaultLogicModifier : ILogicModifier
{
    private static readonly ILogicModifier global = new DefaultLogicModifier();

    public static ILogicModifier Global
    {
        get { return global; }
    }

    object ILogicModifier.MagicModifier(IMagicInfo magic, MagicModifierType type, List<Element> optionalElements)
    {
        if (type == MagicModifierType.AddStatus)
        {
            return StatusConditions.None;
        }
        return 1.0f;
    }

    float ILogicModifier.StatusModifier(StatusConditions status, StatusModifierType type)
    {
        return 1.0f;
    }

    float ILogicModifier.ElementDamageModifier(Elements element)
    {
        return 1.0f;
    }

    float ILogicModifier.ElementResistanceModifier(Elements element)
    {
        return 1.0f;
    }

    float ILogicModifier.MoveSpeedModifier()
    {
        return 1.0f;
    }

    float ILogicModifier.PushbackModifier()
    {
        return 1.0f;
    }

    float ILogicModifier.TotalDamagePercentModifier()
    {
        return 1.0f;
    }

    float ILogicModifier.TotalDamageAbsoluteModifier()
    {
        return 0.0f;
    }

    float ILogicModifier.TotalResistanceModifier()
    {
        return 1.0f;
    }

    float ILogicModifier.DamageDistanceModifier(Vector3 P)
    {
        return 1.0f;
    }

    Vector3 ILogicModifier.CurrentDamagePosition()
    {
        return Vector3.zero;
    }

    float ILogicModifier.EntityTypeDamageModifier(IEntity entity)
    {
        return 1.0f;
    }

    void ILogicModifier.LoadElementHook(Element element, ElementLoadMode mode, Elements opposing)
    {
    }

    void ILogicModifier.CastMagicHook(IMagicInfo magic, List<Element> elements)
    {
    }

    void ILogicModifier.OnDamageHook(IEntity attacker, HitData hitData)
    {
    }

    OnDeathModifierResult ILogicModifier.OnDeathHook(IEntity attacker, HitData hitData)
    {
        return OnDeathModifierResult.Normal;
    }

    void ILogicModifier.OnKilledEntityHook(IEntity entity, KillableBase.DeathInfo deathInfo)
    {
    }

    bool ILogicModifier.OnMoveHook(WorldPosition target, bool priorityMove)
    {
        return false;
    }

    bool ILogicModifier.PreventElementDanger(Elements element)
    {
        return false;
    }

    bool ILogicModifier.PreventStatus(StatusConditions status)
    {
        return false;
    }

    float ILogicModifier.ItemPersistenceChance()
    {
        return 0.0f;
    }

    StatusConditions ILogicModifier.InflictStatusOnAttack()
    {
        return StatusConditions.None;
    }

    ResultPreventionMode ILogicModifier.PreventLevelResults()
    {
        return ResultPreventionMode.None;
    }

    Elements ILogicModifier.WeaknessModifier(WeaknessModifierMode mode)
    {
        return Elements.None;
    }
}
