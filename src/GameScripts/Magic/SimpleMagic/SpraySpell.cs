/*
 * Casts a continuous spray that grows from the caster's cast position toward the aim point and
 * damages whatever it touches at fixed intervals. DoInvoke builds the hit, the duration and one
 * visual effect per element, storing them per magic id. Each DoUpdate extends the spray, turns it
 * toward the aim at a capped rate, redraws the effects and, on local casts, traces a line to hit
 * entities. The spray ends when its timer runs out, and DoStop or DoCancel stop the effects and
 * drop the state. ignoreEntity is set only around the trace, so the callback can skip and credit
 * the caster.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class SpraySpell : IMagic
{
    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        int _castMode;
        [SerializeField]
        float _baseDamage = 1f;
        [SerializeField]
        float _baseTime = 3f;
        [SerializeField]
        float _sprayLength = 3f;
        [SerializeField]
        float _sprayWidth = 0.25f;
        [SerializeField]
        float _sprayGrowSpeed = 3f;
        [SerializeField]
        float _turnSpeed = 90f;
        /// <summary>
        /// Seconds between damage traces; 0.25 gives up to four hits per second.
        /// </summary>
        [SerializeField]
        float _hitTime = 0.25f;

        public float BaseDamage { get { return _baseDamage; } }
        public float BaseTime { get { return _baseTime; } }
        public float SprayLength { get { return _sprayLength; } }
        public float SprayWidth { get { return _sprayWidth; } }
        public float SprayGrowSpeed { get { return _sprayGrowSpeed; } }
        public float TurnSpeed { get { return _turnSpeed; } }

        public int CastMode { get { return _castMode; } }
        public float HitTime { get { return _hitTime; } }

    }

    /// <summary>
    /// Per-cast data; being a struct it is copied out of currentStates and must be stored back
    /// after each change.
    /// </summary>
    struct State
    {
        public List<IBaseEffect> effectObjects;
        public HitData hit;
        public float sprayTraceLength;
        /// <summary>
        /// Current spray direction in degrees, which moves toward the aim by at most the turn limit
        /// each update.
        /// </summary>
        public float trueAngle;
        public float turnSpeedMod;
        public float spellTimer;
        public float hitTimer;
    }

    SpellInfo spellInfo;
    IEntity ignoreEntity;
    MagicUtility.OnHitEntityFunc hitFunc;
    Dictionary<int, State> currentStates = new Dictionary<int, State>();

    /// <summary>
    /// Length the spray starts at before growing toward SprayLength.
    /// </summary>
    float sprayStartTraceLength = 0.1f;

    public SpraySpell(IMagicInfo magicInfo, SpellInfo info)
        : base(magicInfo)
    {
        this.spellInfo = info;

        // Created once so every trace reuses the same delegate.
        hitFunc = HitEntityNotCaster;
    }

    public static HitData GetStreamHitData(ILogicModifier modifier, Vector3 position, List<QuickElement> elements, int attackId)
    {
        HitData.HitOptions opts = new HitData.HitOptions(false, 0, false);
        opts.attackId = attackId;

        return new HitData(modifier, position, elements, HitData.HitMode.Normal, 0f, opts);
    }

    static BaseEffect GetBaseEffect(Elements element)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(element);
        if (group != null)
        {
            return group.Spray;
        }
        return null;
    }

    static List<IBaseEffect> CreateSprayEffect(List<QuickElement> elements, IEntity caster, Vector3 traceDir, float length)
    {
        List<IBaseEffect> spEff = new List<IBaseEffect>();
        Vector3 castPos = caster.Caster.CastPosition;

        foreach (QuickElement element in elements)
        {
            BaseEffect baseEffect = GetBaseEffect(element.ElementType);
            if (baseEffect != null)
            {
                IBaseEffect effect = Services.Factory.CreateEffect(baseEffect, caster.EffectData, castPos, 1f);
                spEff.Add(effect);

                // Each element that has a spray effect gets one effect; elements without one add
                // nothing.
                effect.SetRange(castPos, castPos + (Vector3)(WorldPosition)(traceDir * length));
            }
        }

        return spEff;
    }


    /// <summary>
    /// Skips ignoreEntity and applies the hit with it as attacker; returns true for any other
    /// entity.
    /// </summary>
    bool HitEntityNotCaster(IEntity entity, HitData hit)
    {
        if (entity != ignoreEntity)
        {
            entity.DoHit(ignoreEntity, hit);

            return true;
        }
        return false;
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

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<global::Element> elements, bool network, int magicId)
    {
        State state = new State();

        ILogicModifier modifier = caster.LogicModifier;

        List<QuickElement> damage = Element.Combine(spellInfo.BaseDamage * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, elements), elements, caster.LogicModifier);
        state.hit = SpraySpell.GetStreamHitData(modifier, position, damage, (int)SpawnerObject.AttackId);
        state.hit.AdditionalStatus |= (StatusConditions)modifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, elements);

        // Example: BaseTime 3 with four elements and a duration modifier of 1 gives 3 × 2 = 6
        // seconds; with no elements the timer is 0 and the first update ends the spray.
        state.spellTimer = spellInfo.BaseTime * Mathf.Sqrt(elements.Count) * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Duration, elements);

        // Negative turn-speed modifiers are clamped to 0, which freezes the direction.
        state.turnSpeedMod = Mathf.Max(0f, (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Turnspeed, elements));

        ignoreEntity = null;

        Vector3 castPos = caster.Caster.CastPosition;

        state.trueAngle = Utility.AngleBetween(castPos, (WorldPosition)position);
        Vector3 dir = Utility.AngleToVector3(state.trueAngle);
        state.sprayTraceLength = sprayStartTraceLength;
        state.effectObjects = CreateSprayEffect(damage, caster, dir, state.sprayTraceLength);
        caster.Caster.StartCast(spellInfo.CastMode);

        if (!network)
        {
            magicId = MagicUtility.GetFreeStateId(currentStates);
        }

        currentStates.Add(magicId, state);

        IMagic.InvokationData result = new IMagic.InvokationData();
        result.magicId = magicId;
        result.network = network;
        result.mode = MagicContinueMode.Continue;

        state.hitTimer = 0f;
        
        return result;
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];

        ICaster ch = caster.Caster;

        // Growth is capped at SprayLength: with the defaults 0.1 grows by 3 per second and reaches
        // 3 after about 0.97 seconds.
        state.sprayTraceLength = Mathf.Min(spellInfo.SprayLength, state.sprayTraceLength + spellInfo.SprayGrowSpeed * data.dt);
      
        Vector3 castPos = ch.CastPosition;

        float modAngle = Utility.AngleBetween(castPos, (WorldPosition)position);

        // The turn per update is limited to turnSpeedMod × TurnSpeed × dt; at 90 degrees per
        // second and a 0.02 second step that is 1.8 degrees.
        state.trueAngle = Utility.RotateAngleTo(state.trueAngle, modAngle, state.turnSpeedMod * spellInfo.TurnSpeed * data.dt);
        
        Vector3 traceDir = Utility.AngleToVector3(Mathf.Deg2Rad * state.trueAngle);
        Vector3 aimDir = (position - castPos).normalized;
        // Dot product of aim and spray directions: 1 when the spray points at the cursor, near 0
        // when it points sideways.
        float zToCursor = Vector3.Dot(aimDir, traceDir);

        Vector3 effDir = traceDir;
        effDir.z = aimDir.z;

        traceDir *= state.sprayTraceLength;
        Vector3 effEnd = castPos + traceDir;

        // Blends the end point's z toward the height along the aim by zToCursor: fully when aimed
        // at the cursor, not at all when perpendicular.
        effEnd.z = effEnd.z + (castPos.z + aimDir.z * state.sprayTraceLength - effEnd.z) * zToCursor;

        ch.TurnTo(traceDir.x);
        
        foreach (IBaseEffect effect in state.effectObjects)
        {
            effect.SetRange(castPos, effEnd);
        }

        // hitTimer starts at 0 in a new State, so the first local update traces at once; networked
        // casts only draw.
        if (!data.network && state.hitTimer <= 0f)
        {
            state.hitTimer = spellInfo.HitTime;

            ignoreEntity = caster;
            state.hit.Position = castPos;
            // The line starts SprayWidth along the spray direction from the cast position, so the
            // stretch before that point is not traced.
            MagicUtility.TraceLine(castPos + effDir * spellInfo.SprayWidth, effEnd, spellInfo.SprayWidth, state.hit, hitFunc);
            ignoreEntity = null;
        }

        state.hitTimer -= data.dt;
        // hitTimer may go negative; any value at or below 0 triggers the next trace.
        state.spellTimer -= data.dt;

        currentStates[data.magicId] = state;

        // Returning false once the duration is spent makes the caller stop the spell.
        return state.spellTimer > 0f;
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];

        caster.Caster.StopCast();

        foreach (IBaseEffect effect in state.effectObjects)
        {
            effect.StopEffect();
        }

        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        // Cancelling stops the effects and clears the state exactly as stopping does.
        DoStop(caster, data);
    }
    #endregion
}
