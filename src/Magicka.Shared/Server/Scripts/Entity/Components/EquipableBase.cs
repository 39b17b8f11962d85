/*
 * Combines the effects of every equipped item into the single ILogicModifier an entity consults.
 * Each query loops over the item instances in the list: most float queries start at 1 and add each
 * item's 0-based delta, so an entity with nothing equipped gets the neutral 1; absolute damage and
 * persistence chance start at 0; resistance is multiplied through each item; flag queries OR
 * results together; and prevention queries stop at the first item that says yes. AddItem clones a
 * prefab and enables it, chaining a running multiplier from one item to the next, while SetItems
 * resets that chain and replaces the whole set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Equipable")]
public class EquipableBase : MonoBehaviour, ILogicModifier
{
    /// <summary>
    /// Read in Awake; AddItem needs it, so items must be added after Awake.
    /// </summary>
    private BaseEntity entity;

    private List<EquipableItem> items = new List<EquipableItem>();
    /// <summary>
    /// Running value handed to each newly enabled item and replaced by what it returns; SetItems
    /// resets it to 1.
    /// </summary>
    private float previousMultiplier = 1.0f;

    object ILogicModifier.MagicModifier(IMagicInfo magic, MagicModifierType type, List<Element> elements)
    {
        // For AddStatus the result is a boxed StatusConditions union of all items; for any other
        // type it is a boxed float, so callers must unbox according to the type they passed.
        if (type == MagicModifierType.AddStatus)
        {
            StatusConditions conditions = StatusConditions.None;

            foreach (EquipableItem item in items)
            {
                conditions |= (StatusConditions)item.MagicModifier(magic, type, elements);
            }

            return conditions;
        }
        else
        {
            float multiplier = 1.0f;

            foreach (EquipableItem item in items)
            {
                // Items returning 0.2 and 0.1 give 1 + 0.2 + 0.1 = 1.3.
                multiplier += (float)item.MagicModifier(magic, type, elements);
            }

            return multiplier;
        }
    }

    float ILogicModifier.StatusModifier(StatusConditions status, StatusModifierType type)
    {
        float value = 1.0f;

        foreach (EquipableItem item in items)
        {
            value += item.StatusModifier(status, type);
        }

        return value;
    }

    float ILogicModifier.ElementDamageModifier(Elements element)
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.ElementDamageModifier(element);
        }

        return total;
    }

    float ILogicModifier.ElementResistanceModifier(Elements element)
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            // Each item receives the running total and returns it scaled, so effects multiply:
            // modifiers of 0.5 and 0.2 give 1 × 0.5 × 0.8 = 0.4.
            total = item.ElementResistanceModifier(element, total);
        }

        return total;
    }
    
    float ILogicModifier.MoveSpeedModifier()
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.MoveSpeedModifier();
        }

        return total;
    }

    float ILogicModifier.PushbackModifier()
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.PushbackModifier();
        }

        return total;
    }

    float ILogicModifier.TotalDamagePercentModifier()
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.TotalDamagePercentModifier();
        }

        return total;
    }

    float ILogicModifier.TotalDamageAbsoluteModifier()
    {
        // A flat bonus, so the neutral start is 0 rather than 1.
        float total = 0.0f;

        foreach (EquipableItem item in items)
        {
            total += item.TotalDamageAbsoluteModifier();
        }

        return total;
    }

    float ILogicModifier.TotalResistanceModifier()
    {
        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.TotalResistanceModifier();
        }

        return total;
    }

    float ILogicModifier.DamageDistanceModifier(Vector3 P)
    {
        // This component's own position is the origin the item modifiers measure from.
        Vector3 P0 = transform.position;

        float total = 1.0f;

        foreach (EquipableItem item in items)
        {
            total += item.DamageDistanceModifier(P0, P);
        }

        return total;
    }

    Vector3 ILogicModifier.CurrentDamagePosition()
    {
        return transform.position;
    }

    float ILogicModifier.EntityTypeDamageModifier(IEntity entity)
    {
       float total = 1.0f;

       foreach (EquipableItem item in items)
       {
           total += item.EntityTypeDamageModifier(entity);
       }
       return total;
    }

    void ILogicModifier.LoadElementHook(Element element, ElementLoadMode mode, Elements opposing)
    {
        foreach (EquipableItem item in items)
        {
            item.LoadElementHook(element, mode, opposing);
        }
    }

    void ILogicModifier.CastMagicHook(IMagicInfo magic, List<Element> elements)
    {
        foreach (EquipableItem item in items)
        {
            item.CastMagicHook(magic, elements);
        }
    }

    void ILogicModifier.OnDamageHook(IEntity attacker, HitData hitData)
    {
        foreach (EquipableItem item in items)
        {
            item.OnDamageHook(attacker, hitData);
        }
    }

    OnDeathModifierResult ILogicModifier.OnDeathHook(IEntity attacker, HitData hitData)
    {
        // Each item's result is folded into one that starts as Normal.
        OnDeathModifierResult result = OnDeathModifierResult.Normal;

        foreach (EquipableItem item in items)
        {
            result.Add(item.OnDeathHook(attacker, hitData));
        }

        return result;
    }

    void ILogicModifier.OnKilledEntityHook(IEntity entity, KillableBase.DeathInfo deathInfo)
    {
        foreach (EquipableItem item in items)
        {
            item.OnKilledEntityHook(entity, deathInfo);
        }
    }

    bool ILogicModifier.OnMoveHook(WorldPosition target, bool priorityMove)
    {
        bool ret = false;

        foreach (EquipableItem item in items)
        {
            // Non-short-circuit OR: every item's hook runs even after one returns true.
            ret |= item.OnMoveHook(target, priorityMove);
        }

        return ret;
    }

    bool ILogicModifier.PreventElementDanger(Elements element)
    {
        foreach (EquipableItem item in items)
        {
            // Stops at the first item that prevents it, so later items are not asked.
            if (item.PreventElementDanger(element))
                return true;
        }

        return false;
    }

    bool ILogicModifier.PreventStatus(StatusConditions status)
    {
        foreach (EquipableItem item in items)
        {
            if (item.PreventStatus(status))
                return true;
        }

        return false;
    }

    float ILogicModifier.ItemPersistenceChance()
    {
        // A sum of chances; nothing here caps it at 1.
        float total = 0.0f;

        foreach (EquipableItem item in items)
        {
            total += item.ItemPersistenceChance();
        }

        return total;
    }

    StatusConditions ILogicModifier.InflictStatusOnAttack()
    {
        StatusConditions total = StatusConditions.None;

        foreach (EquipableItem item in items)
        {
            // Flags from all items are merged by bitwise OR.
            total |= item.InflictStatusOnAttack();
        }

        return total;
    }

    ResultPreventionMode ILogicModifier.PreventLevelResults()
    {
        ResultPreventionMode total = ResultPreventionMode.None;

        foreach (EquipableItem item in items)
        {
            total |= item.PreventLevelResults();
        }

        return total;
    }

    Elements ILogicModifier.WeaknessModifier(WeaknessModifierMode mode)
    {
        Elements total = Elements.None;

        foreach (EquipableItem item in items)
        {
            total |= item.WeaknessModifier(mode);
        }

        return total;
    }

    protected virtual void Awake()
    {
        entity = GetComponent<BaseEntity>();
    }

    protected virtual void OnDestroy()
    {
        // Skips entries Unity has already destroyed, then removes each item's graphics before
        // destroying its object.
        foreach (EquipableItem item in items)
        {
            if (item != null)
            {
                item.DisableGraphics();
                Destroy(item.gameObject);
            }
        }

        items.Clear();
    }

    public void AddItem(EquipableItem itemPrefab)
    {
        // Works on a clone, so enabling changes the copy rather than the prefab.
        EquipableItem item = (EquipableItem)Instantiate(itemPrefab);

        // The value Enable returns becomes the start for the next item, so the order in which
        // items are added changes their multipliers.
        previousMultiplier = item.Enable(entity.Entity, previousMultiplier);
        
        items.Add(item);
    }

    public void RemoveItem(EquipableItem.ItemType type)
    {
        foreach (EquipableItem item in items)
        {
            // Only the first item of the given type is removed; returning right after Remove keeps
            // the foreach from advancing over the changed list, which would throw.
            if (item.Type == type)
            {
                item.Disable();
                items.Remove(item);
                return;
            }
        }
    }

    public void SetItems(List<EquipableItem> newItems)
    {
        // Restarts the multiplier chain so the new set is enabled from 1, as if freshly equipped.
        previousMultiplier = 1.0f;

        // Disables the current items from last to first before the list is emptied.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            items[i].Disable();
        }

        items.Clear();

        foreach (EquipableItem item in newItems)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// Forwards to each item's Throw; the base item does nothing unless a subclass overrides it.
    /// </summary>
    public void SendThrow(Vector3 dirScale)
    {
        foreach (EquipableItem item in items)
        {
            item.Throw(dirScale);
        }
    }

    public void SendReattach()
    {
        foreach (EquipableItem item in items)
        {
            item.Reattach();
        }
    }
}
