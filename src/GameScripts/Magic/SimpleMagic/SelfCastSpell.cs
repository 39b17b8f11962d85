/*
 * Lets an entity cast a one-shot spell on itself by clicking near its own position. CanInvoke and
 * DoInvoke trace a small circle around the click, shifted by ClickOffsetY, and accept only the
 * caster; on success the caster takes the combined element damage and per-element cast effects are
 * spawned. QuickInvoke applies the same hit directly, then serialises position and elements into a
 * raw event that ReceiveRawEvent decodes to replay the effects. The checkEntity and doDamage
 * fields carry context from the caller into the trace callbacks and only matter during those
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;


[Serializable]
public class SelfCastSpell : IMagic
{
    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        int _castMode;
        [SerializeField]
        float _clickRadius = 0.25f;
        /// <summary>
        /// Added to the click's y before tracing, so with the defaults the 0.25 radius circle sits
        /// 0.35 below where the player clicked.
        /// </summary>
        [SerializeField]
        float _clickOffsetY = -0.35f;
        [SerializeField]
        float _baseDamage = 1f;

        public float ClickRadius { get { return _clickRadius; } }
        public float ClickOffsetY { get { return _clickOffsetY; } }  
        public float BaseDamage { get { return _baseDamage; } }

        public int CastMode { get { return _castMode; } }
    }

    SpellInfo spellInfo;
    
    bool doDamage;
    IEntity checkEntity;
    
    public SelfCastSpell(IMagicInfo magicInfo, SpellInfo info)
        : base(magicInfo)
    {
        this.spellInfo = info;
    }

    /// <summary>
    /// Trace callback for DoInvoke: matches only checkEntity, and when doDamage is set it reports a
    /// match only if the hit was not ignored.
    /// </summary>
    bool HitOnlyCaster(IEntity entity, HitData hit)
    {
        if (entity == checkEntity)
        {
            if (doDamage)
            {
                return entity.DoHit(checkEntity, hit).Mode != HitResult.HitMode.Ignored;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Trace callback for CanInvoke: matches the caster without applying any hit.
    /// </summary>
    bool TryHitOnlyCaster(IEntity entity, HitData hit)
    {
        if (entity == checkEntity)
        {
            return true;
        }
        return false;
    }

    public static HitData GetClickHitData(IEntity entity, Vector3 position, List<QuickElement> elements, int attackId, byte attackIdVar)
    {
        HitData.HitOptions opts = new HitData.HitOptions(false, 0, false);
        opts.attackId = attackId;
        opts.attackIdVar = attackIdVar;
        // Uses the casting entity's own modifier rather than the global one used by the timed
        // spells.
        return new HitData(entity.LogicModifier, position, elements, HitData.HitMode.Spell, -1f, opts);
    }

    static BaseQuickEffect GetCastEffectForType(Elements type)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(type);
        if (group != null)
        {
            return group.Self;
        }
        return null;
    }

    static BaseQuickEffect GetShieldCastEffectForType(Elements type)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(type);
        if (group != null)
        {
            return group.PersonalBarrier;
        }
        return null;
    }

    #region IMagic Members

    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return null; }
    }

    void CreateEffects(Vector3 P, List<QuickElement> elements)
    {
        // If any element is Shield, every element switches to its personal-barrier effect;
        // otherwise each uses its self effect. Elements without an effect group or effect are
        // skipped.
        bool shield = false;
        foreach (QuickElement el in elements)
        {
            if (el.ElementType == Elements.Shield)
            {
                shield = true;
                break;
            }
        }

        foreach (QuickElement element in elements)
        {
            BaseQuickEffect baseEffect = shield ? GetShieldCastEffectForType(element.ElementType) : GetCastEffectForType(element.ElementType);

            if (baseEffect != null)
            {
                Services.Factory.CreateQuickEffect(baseEffect, P, 1f);
            }
        }
    }

    public override bool CanInvoke(IEntity caster, Vector3 position, List<Element> elements)
    {
        // position is a copy, so the offset below does not reach the caller.
        checkEntity = caster;
        position.y += spellInfo.ClickOffsetY;
        HitData h = new HitData();
        
        if (MagicUtility.TraceArea(spellInfo.ClickRadius, position, h, new MagicUtility.OnHitEntityFunc(TryHitOnlyCaster)))
        {
            return true;
        }
        return false;
    }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<global::Element> elements, bool network, int magicId)
    {
        if (caster.Caster != null)
        {
            caster.Caster.QuickCast(spellInfo.CastMode);
        }

        position.y += spellInfo.ClickOffsetY;
        IMagic.InvokationData result = new IMagic.InvokationData();
        result.network = network;

        ILogicModifier modifier = caster.LogicModifier;

        // Example: BaseDamage 1 and a damage modifier of 2 pass 2 to Element.Combine together with
        // the chosen elements.
        List<QuickElement> damage = Element.Combine(spellInfo.BaseDamage * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, elements), elements, caster.LogicModifier);
        HitData hit = GetClickHitData(caster, position, damage, (int)SpawnerObject.AttackId, 0);
        checkEntity = caster;

        // Networked replays still run the trace to decide success but apply no damage, so the hit
        // lands only on the originating side.
        doDamage = !network;

        if (MagicUtility.TraceArea(spellInfo.ClickRadius, position, hit, new MagicUtility.OnHitEntityFunc(HitOnlyCaster)))
        {
            checkEntity = null;
            CreateEffects(caster.Position, damage);

            // Succeeded reports a finished cast; None reports that the click missed the caster.
            result.mode = MagicContinueMode.Succeeded;
        }
        else
        {
            result.mode = MagicContinueMode.None;
        }

        return result;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);

        // No trace is done here: the hit goes straight to the caster, which is also passed as
        // attacker, so data.caster must not be null.
        ILogicModifier modifier = data.caster.LogicModifier;

        List<QuickElement> damage = Element.Combine(spellInfo.BaseDamage * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, data.elements), data.elements, data.caster.LogicModifier);
        HitData hit = GetClickHitData(data.caster, data.position, damage, (int)SpawnerObject.AttackId, data.attackIdVar);
        // The AddStatus modifier value is reinterpreted as status flags and ORed onto the hit.
        hit.AdditionalStatus |= (StatusConditions)modifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, data.elements);


        data.caster.DoHit(data.caster, hit);

        CreateEffects(data.caster.Position, damage);
        SendEffects(data.caster.Position, damage);
    }

    public override void ReceiveRawEvent(byte[] data)
    {
        // Reads x, y, z and then the element list in exactly the order SendEffects writes them;
        // changing one side without the other misreads the packet.
        using (var mem = new MemoryStream(data))
        {
            using (var reader = new BinaryReader(mem))
            {
                Vector3 position = Vector3.zero;
                position.x = reader.ReadSingle();
                position.y = reader.ReadSingle();
                position.z = reader.ReadSingle();

                List<QuickElement> damage = QuickElement.DeserializeList(reader);
                CreateEffects(position, damage);
            }
        }
    }

    void SendEffects(Vector3 position, List<QuickElement> elements)
    {
        using (var mem = new MemoryStream())
        {
            using (var writer = new BinaryWriter(mem))
            {
                // Each coordinate is a 4-byte float, so the element list starts at byte 12.
                writer.Write(position.x);
                writer.Write(position.y);
                writer.Write(position.z);
                QuickElement.SerializeList(writer, elements);

                SendRawEvent(mem.ToArray());
            }
        }
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        // There is no ongoing state, so returning false ends the cast on its first update.
        return false;
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        
    }
    #endregion
}
