/*
 * Serves as the base for one equipped item, bundling the modifier and hook components on its
 * GameObject. Awake caches an array per component kind, and the query methods sum, multiply or OR
 * their answers into a per-item value that EquipableBase then combines across items; sums start at
 * 0 because the holder supplies the base of 1. Enable and Disable first fan out to every
 * ModifyingBase component and then call the subclass's DoEnable or DoDisable. Attach objects are
 * found among the children on the first AttachEquipObjects call and forgotten on Disable, and the
 * graphics methods handle them before calling the subclass's Do hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class EquipableItem : MonoBehaviour
{
    public enum ItemType : int
    {
        Staff = 0,
        Robe = 1,
        Item = 2,
        Color = 3,
        Familiar = 4,
        Dummy = 5
    }

    /// <summary>
    /// Maps an item type to a small byte by plain branching: Color and Robe both give 4, Staff 3,
    /// Familiar 5, Item 6, and Dummy or any other value falls through to 1.
    /// </summary>
    public static byte ItemTypeToAttackIdVar(ItemType type)
    {
        byte var = 1;

        if (type == ItemType.Color || type == ItemType.Robe)
        {
            var = 4;
        }
        else if (type == ItemType.Staff)
        {
            var = 3;
        }
        else if (type == ItemType.Familiar)
        {
            var = 5;
        }
        else if (type == ItemType.Item)
        {
            var = 6;
        }

        return var;
    }

    /// <summary>
    /// Component caches filled in Awake; each array holds every component of that kind on the
    /// item's GameObject.
    /// </summary>
    private ElementDamageModifying[] elementDamageMod;
    private ElementResistanceModifying[] elementResistanceMod;
    private MagicModifying[] magicMod;

    private StatusModifying[] statusMod;
    private MovespeedModifying[] movespeedMod;
    private PushbackModifying[] pushbackMod;

    private TotalDamageModifying[] totalDamageMod;
    private TotalResistanceModifying[] totalResistanceMod;

    private DamageDistanceModifying[] damageDistanceMod;

    private EntityTypeDamageModifying[] entityTypeDamageMod;

    private LoadElementHookable[] loadElementHookables;
    private CastMagicHookable[] castMagicHookables;
    private OnDamageHookable[] onDamageHookables;
    private OnDeathHookable[] onDeathHookables;
    private OnKilledEntityHookable[] onKilledEntityHookables;
    private OnMoveHookable[] onMoveHookables;

    private PreventElementDangerModifying[] preventDangerMod;

    private ItemPersistenceModifying[] itemPersistMod;

    private AttackStatusInflictModifying[] statusInflictMod;

    private LevelResultsModifying[] levelResultsMod;

    private WeaknessModifying[] weaknessMod;

    /// <summary>
    /// Null until AttachEquipObjects runs and again after Disable, which makes the next attach
    /// search the children afresh.
    /// </summary>
    private EquipAttachObject[] attachObjects;

    /// <summary>
    /// Subclass steps that run after the modifier components have been enabled or disabled.
    /// </summary>
    protected abstract void DoEnable(IEntity entity);
    protected abstract void DoDisable();

    public abstract ItemType Type { get; }
    public abstract int Priority { get; }

    void Awake()
    {
        // Looked up once here so the frequent queries below need no component searches; their null
        // checks matter only for a query made before Awake has run.
        elementDamageMod = GetComponents<ElementDamageModifying>();
        elementResistanceMod = GetComponents<ElementResistanceModifying>();
        magicMod = GetComponents<MagicModifying>();
        statusMod = GetComponents<StatusModifying>();
        movespeedMod = GetComponents<MovespeedModifying>();
        pushbackMod = GetComponents<PushbackModifying>();
        totalDamageMod = GetComponents<TotalDamageModifying>();
        totalResistanceMod = GetComponents<TotalResistanceModifying>();
        damageDistanceMod = GetComponents<DamageDistanceModifying>();
        entityTypeDamageMod = GetComponents<EntityTypeDamageModifying>();
        loadElementHookables = GetComponents<LoadElementHookable>();
        castMagicHookables = GetComponents<CastMagicHookable>();
        onDamageHookables = GetComponents<OnDamageHookable>();
        onDeathHookables = GetComponents<OnDeathHookable>();
        onKilledEntityHookables = GetComponents<OnKilledEntityHookable>();
        onMoveHookables = GetComponents<OnMoveHookable>();
        preventDangerMod = GetComponents<PreventElementDangerModifying>();
        itemPersistMod = GetComponents<ItemPersistenceModifying>();
        statusInflictMod = GetComponents<AttackStatusInflictModifying>();
        levelResultsMod = GetComponents<LevelResultsModifying>();
        weaknessMod = GetComponents<WeaknessModifying>();
    }

    protected void AttachEquipObjects(BaseGraphics graphics)
    {
        if(attachObjects == null)
        {
            // GetComponentsInChildren also includes this GameObject and by default skips inactive
            // objects, so anything inactive at the first attach is left out of the cache.
            attachObjects = GetComponentsInChildren<EquipAttachObject>();
        }

        foreach(EquipAttachObject obj in attachObjects)
        {
            // Every cached object attaches to the given graphics, on repeat calls as well.
            obj.DoAttach(graphics);
        }
    }

    private void ShowAttachObjects(bool show)
    {
        // Does nothing before the first attach; otherwise it sets the attach objects' whole
        // GameObjects active or inactive.
        if(attachObjects != null)
        {
            foreach (EquipAttachObject obj in attachObjects)
            {
                NGUITools.SetActive(obj.gameObject, show);
            }
        }
    }

    public virtual void EnableGraphics(BaseGraphics graphics)
    {
    }

    public virtual void DoDisableGraphics()
    {
    }

    public void DisableGraphics()
    {
        // Calls Reattach on each attach object, skipping destroyed ones, before the subclass
        // cleanup.
        if (attachObjects != null)
        {
            foreach (EquipAttachObject obj in attachObjects)
            {
                if(obj != null)
                    obj.Reattach();
            }
        }

        DoDisableGraphics();
    }

    public virtual void DoResetGraphics()
    {
    }

    public void ResetGraphics()
    {
        // Same reattach pass as DisableGraphics, then the subclass reset hook.
        if (attachObjects != null)
        {
            foreach (EquipAttachObject obj in attachObjects)
            {
                obj.Reattach();
            }
        }

        DoResetGraphics();
    }

    public virtual void DoShowGraphics(bool show)
    { 
    }

    public void ShowGraphics(bool show)
    {
        // Attach objects are toggled first, then the subclass shows or hides its own parts.
        ShowAttachObjects(show);
        DoShowGraphics(show);
    }

    public float Enable(IEntity entity, float multiplier)
    {
        // Fetched fresh on each call instead of from the cached arrays, so it covers every
        // ModifyingBase on the item.
        ModifyingBase[] modifiers = GetComponents<ModifyingBase>();

        foreach (var modifier in modifiers)
        {
            // Each modifier sees the running value and adds its return: starting at 1.0, returns
            // of 0.2 then 0.1 hand the second modifier 1.2 and end at 1.3, which goes back to
            // EquipableBase for the next item.
            multiplier += modifier.Enable(entity, multiplier);
        }

        // The subclass enable runs only after all modifiers.
        DoEnable(entity);

        return multiplier;
    }

    public void Disable()
    {
        ModifyingBase[] modifiers = GetComponents<ModifyingBase>();

        foreach (var modifier in modifiers)
        {
            modifier.Disable();
        }

        if (attachObjects != null)
        {
            foreach (EquipAttachObject obj in attachObjects)
            {
                // Destroyed entries are skipped.
                if(obj != null)
                    obj.Disable();
            }

            // Dropping the cache makes a later AttachEquipObjects collect the children again.
            attachObjects = null;
        }

        DoDisable();
    }

    /// <summary>
    /// No-op defaults for items with nothing to throw or reattach.
    /// </summary>
    public virtual void Throw(Vector3 dirScale)
    {
    }

    public virtual void Reattach()
    {
    }

    public object MagicModifier(IMagicInfo magic, MagicModifierType type, List<Element> elements)
    {
        // AddStatus returns a boxed StatusConditions union; every other type returns a boxed float
        // sum.
        if (type == MagicModifierType.AddStatus)
        {
            StatusConditions conditions = StatusConditions.None;

            if (magicMod != null)
            {
                foreach (var mod in magicMod)
                {
                    conditions |= (StatusConditions)mod.Modifier(magic, type, elements);
                }
            }

            return conditions;
        }
        else
        {
            // Starts at 0 because EquipableBase adds this to its own base of 1.
            float multiplier = 0.0f;

            if (magicMod != null)
            {
                foreach (var mod in magicMod)
                {
                    multiplier += (float)mod.Modifier(magic, type, elements);
                }
            }

            return multiplier;
        }
    }

    public float StatusModifier(StatusConditions status, StatusModifierType type)
    {
        float value = 0.0f;

        if (statusMod != null)
        {
            foreach (var mod in statusMod)
            {
                value += mod.Modifier(status, type);
            }
        }

        return value;
    }

    public float ElementDamageModifier(Elements element)
    {
        float value = 0.0f;

        if (elementDamageMod != null)
        {
            foreach (var mod in elementDamageMod)
            {
                value += mod.Modifier(element);
            }
        }
        return value;
    }

    public float ElementResistanceModifier(Elements element, float total)
    {
        if (elementResistanceMod != null)
        {
            foreach (var mod in elementResistanceMod)
            {
                // Each modifier removes a fraction of what remains: from 1, modifiers 0.25 then
                // 0.5 give 0.75 then 0.375, and a modifier of 1 drives the total to 0.
                total *= 1.0f - mod.Modifier(element);
            }
        }
        return total;
    }

    public float MoveSpeedModifier()
    {
        float value = 0.0f;

        if (movespeedMod != null)
        {
            foreach (var mod in movespeedMod)
            {
                value += mod.Modifier();
            }
        }

        return value;
    }

    public float PushbackModifier()
    {
        float value = 0.0f;

        if (pushbackMod != null)
        {
            foreach (var mod in pushbackMod)
            {
                value += mod.Modifier();
            }
        }

        return value;
    }

    public float TotalDamagePercentModifier()
    {
        float value = 0.0f;
        
        if (totalDamageMod != null)
        {
            foreach (var mod in totalDamageMod)
            {
                // Percent and absolute parts both come from the same total damage components
                // through different calls.
                value += mod.PercentModifier();
            }
        }

        return value;
    }

    public float TotalDamageAbsoluteModifier()
    {
        float value = 0.0f;

        if (totalDamageMod != null)
        {
            foreach (var mod in totalDamageMod)
            {
                value += mod.AbsoluteModifier();
            }
        }

        return value;
    }

    public float TotalResistanceModifier()
    {
        float value = 0.0f;
        
        if (totalResistanceMod != null)
        {
            foreach (var mod in totalResistanceMod)
            {
                value += mod.Modifier();
            }
        }
        return value;
    }

    public float DamageDistanceModifier(Vector3 P0, Vector3 P)
    {
        float value = 0.0f;

        if (damageDistanceMod != null)
        {
            foreach (var mod in damageDistanceMod)
            {
                // P0 comes from the holder's transform; P is passed through unchanged.
                value += mod.Modifier(P0, P);
            }
        }

        return value;
    }

    public float EntityTypeDamageModifier(IEntity entity)
    {
        float value = 0.0f;

        if (entityTypeDamageMod != null)
        {
            foreach (var mod in entityTypeDamageMod)
            {
                value += mod.Modifier(entity);
            }
        }
        return value;
    }

    public void LoadElementHook(Element element, ElementLoadMode mode, Elements opposing)
    {
        if(loadElementHookables != null)
        {
            foreach(var h in loadElementHookables)
            {
                h.Fire(element, mode, opposing);
            }
        }
    }

    public void CastMagicHook(IMagicInfo magic, List<Element> elements)
    {
        if(castMagicHookables != null)
        {
            foreach(var h in castMagicHookables)
            {
                h.Fire(magic, elements);
            }
        }
    }

    public void OnDamageHook(IEntity attacker, HitData hitData)
    {
        if (onDamageHookables != null)
        {
            foreach (var h in onDamageHookables)
            {
                h.Fire(attacker, hitData);
            }
        }
    }

    public OnDeathModifierResult OnDeathHook(IEntity attacker, HitData hitData)
    {
        // Each death hook's result is folded into one that starts as Normal.
        OnDeathModifierResult result = OnDeathModifierResult.Normal;

        if (onDamageHookables != null)
        {
            foreach (var h in onDeathHookables)
            {
               result.Add( h.Fire(attacker, hitData));
            }
        }

        return result;
    }

    public void OnKilledEntityHook(IEntity entity, KillableBase.DeathInfo deathInfo)
    {
        if (onDamageHookables != null)
        {
            foreach (var h in onKilledEntityHookables)
            {
                h.Fire(entity, deathInfo);
            }
        }
    }

    public bool OnMoveHook(WorldPosition target, bool priorityMove)
    {
        bool ret = false;

        if (onMoveHookables != null)
        {
            foreach (var h in onMoveHookables)
            {
                // Every hook fires even after one returns true; the result is true if any did.
                ret |= h.Fire(target, priorityMove);
            }
        }

        return ret;
    }

    public bool PreventElementDanger(Elements element)
    {
        if (preventDangerMod != null)
        {
            foreach (PreventElementDangerModifying mod in preventDangerMod)
            {
                // Stops at the first modifier that prevents the danger.
                if (mod.Modifier(element))
                    return true;
            }
        }

        return false;
    }

    public bool PreventStatus(StatusConditions status)
    {
        // Status prevention is asked of the total resistance components, stopping at the first
        // that prevents it.
        if (totalResistanceMod != null)
        {
            foreach (TotalResistanceModifying mod in totalResistanceMod)
            {
                if (mod.PreventStatus(status))
                    return true;
            }
        }

        return false;
    }

    public float ItemPersistenceChance()
    {
        float chance = 0f;

        if (itemPersistMod != null)
        {
            foreach (ItemPersistenceModifying mod in itemPersistMod)
            {
                // Chances add up; no cap is applied here.
                chance += mod.Modifier();
            }
        }

        return chance;
    }

    public StatusConditions InflictStatusOnAttack()
    {
        StatusConditions ret = StatusConditions.None;

        if (statusInflictMod != null)
        {
            foreach (AttackStatusInflictModifying mod in statusInflictMod)
            {
                // Status flags from all modifiers are merged by bitwise OR.
                ret |= mod.Modifier();
            }
        }

        return ret;
    }

    public ResultPreventionMode PreventLevelResults()
    {
        ResultPreventionMode ret = ResultPreventionMode.None;

        if (levelResultsMod != null)
        {
            foreach (LevelResultsModifying mod in levelResultsMod)
            {
                // Each modifier's prevention modes are merged into one set of flags.
                ret |= mod.TotalResultsPrevention();
            }
        }

        return ret;
    }

    public Elements WeaknessModifier(WeaknessModifierMode mode)
    {
        Elements ret = Elements.None;

        if (weaknessMod != null)
        {
            foreach (WeaknessModifying mod in weaknessMod)
            {
                // Element flags from all modifiers for the given mode are merged.
                ret |= mod.GetModifier(mode);
            }
        }

        return ret;
    }
}
