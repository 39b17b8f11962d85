/*
 * A continuous beam that turns toward the aim point at a limited rate and stops at the first
 * entity in its path. DoInvoke turns the caster's modifiers into damage, status, duration and turn
 * rate, creates the beam effects, and stores them in currentStates under a magic ID. DoUpdate is
 * called each step with that ID: it turns and traces the beam, trims the effects to the hit point,
 * and counts down the timers. DoStop, also used for cancel, ends the cast and effects and frees
 * the ID. The hit callback reads ignoreEntity and doDamage, which DoUpdate sets just before each
 * trace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class BeamSpell : IMagic
{
    #region Serialized Data

    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        int _castMode;
        public int CastMode
        {
            get { return _castMode; }
        }
        [SerializeField]
        float _baseDamage = 1;

        public float BaseDamage
        {
            get { return _baseDamage; }
        }

        [SerializeField]
        float _baseTime = 3;
        public float BaseTime
        {
            get { return _baseTime; }
        }

        [SerializeField]
        float _turnSpeed = 90;
        public float TurnSpeed
        {
            get { return _turnSpeed; }
        }

        [SerializeField]
        float _lineLength = 16;

        public float LineLength
        {
            get { return _lineLength; }
        }

        [SerializeField]
        float _lineWidth = 0.25f;
        public float LineWidth
        {
            get { return _lineWidth; }
        }

        [SerializeField]
        float _hitTime = 0.25f;
        public float HitTime
        {
            get { return _hitTime; }
        }
    }

    #endregion Serialized Data

    #region Private data

    private SpellInfo spellInfo;

    /// <summary>
    /// Per-cast data held by value in currentStates, so every change has to be written back into
    /// the dictionary.
    /// </summary>
    struct State
    {
        public List<IBaseEffect> effectObjects;
        public HitData hit;
        public float trueAngle;
        public float turnSpeedMod;
        public float spellTimer;
        public float hitTimer;
    }

    private Dictionary<int, State> currentStates = new Dictionary<int, State>();
    private HitData.HitOptions hitOpts = new HitData.HitOptions(false, 0, false);
    #endregion Private data

    #region Constructor

    /// <summary>
    /// Every hit forces gibbing and carries the info's attack ID; hitFunc is created once so each
    /// trace reuses the same delegate.
    /// </summary>
    public BeamSpell(IMagicInfo magicInfo, SpellInfo info)
        : base(magicInfo)
    {
        spellInfo = info;
        hitOpts.forceGib = true;
        hitOpts.attackId = magicInfo.AttackId;
        hitFunc = HitEntityNotCaster;
    }
    #endregion Constructor

    #region Magic data
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return null; }
    }

    #region Hit helper

    public HitData GetStreamHitData(IEntity entity, Vector3 position, List<QuickElement> elements)
    {
        return new HitData(entity.LogicModifier, position, elements, HitData.HitMode.Normal, 0, hitOpts);
    }

    #endregion Hit helper

    #region Implementation
    private IEntity ignoreEntity;

    /// <summary>
    /// Life gets no beam of its own; other elements use their group's Beam prefab, or null when the
    /// element has no group.
    /// </summary>
    private static BaseEffect GetBaseEffect(Elements element)
    {
        if (element == Elements.Life)
            return null;
        var group = MagicUtility.GetEffectsForElement(element);
        if (group != null)
            return group.Beam;
        return null;
    }
    /// <summary>
    /// Creates one effect per element at the cast point, scaled 0.75 plus 0.25 per count: a count
    /// of 1 gives 1.0 and 3 gives 1.5. If no element produced one, as with Life alone, a single
    /// Life beam is added so at least one effect exists.
    /// </summary>
    private List<IBaseEffect> CreateBeamEffect(List<QuickElement> elements, IEntity caster)
    {
        Vector3 castPosition = caster.Position;
        // Uses the caster's cast point when it has a Caster, otherwise its position.
        if (caster.Caster != null)
            castPosition = caster.Caster.CastPosition;

        var data = new List<IBaseEffect>();
        foreach (var element in elements)
        {
            var effect = GetBaseEffect(element.ElementType);
            if (effect != null)
            {
                float scale = 0.75f + element.Count*0.25f;
                var obj = Services.Factory.CreateEffect(effect, caster.EffectData, castPosition, scale);
                data.Add(obj);
            }
        }
        if (data.Count == 0)
        {
            data.Add(Services.Factory.CreateEffect(Services.PrefabManager.LifeEffects.Beam, caster.EffectData,
                                                   castPosition));
        }

        return data;
    }

    /// <summary>
    /// Set by DoUpdate before each trace; true only on steps that should deal damage.
    /// </summary>
    bool doDamage;

    MagicUtility.OnHitEntityFunc hitFunc;

    /// <summary>
    /// Skips the caster. When doDamage is set it applies the hit; otherwise it only tests it, so
    /// the beam still stops at entities on steps that deal no damage. An Ignored result lets the
    /// beam pass through.
    /// </summary>
    private bool HitEntityNotCaster(IEntity entity, HitData hit)
    {
        if (entity != ignoreEntity)
        {
            if (doDamage)
            {
                var res = entity.DoHit(ignoreEntity, hit);
                return res.Mode != HitResult.HitMode.Ignored;
            }
            var test = entity.TestHit(ignoreEntity, hit);
            return test.Mode != HitResult.HitMode.Ignored;
        }
        return false;
    }
    public override InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        var data = new State();

        ILogicModifier modifier = caster.LogicModifier;
        // Damage is the base damage times the caster's Damage modifier, then combined with the
        // elements.
        var combined =
            Element.Combine(
                spellInfo.BaseDamage*
                (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, elements),
                elements, caster.LogicModifier);
        data.hit = GetStreamHitData(caster, position, combined);

        // ORs any status flags from the AddStatus modifier into those already on the hit.
        data.hit.AdditionalStatus = (StatusConditions)((int)data.hit.AdditionalStatus | (int)modifier.MagicModifier(
            SpawnerObject, MagicModifierType.AddStatus, elements));

        // Duration grows with the square root of the element count: base 3, modifier 1 and four
        // elements give 3 × 2 = 6 seconds.
        data.spellTimer = spellInfo.BaseTime*
                          Mathf.Sqrt(elements.Count)*
                          (float)modifier.MagicModifier(SpawnerObject,
                                                 MagicModifierType.Duration, elements);
        // Clamped at zero so a negative modifier cannot turn the beam away from the aim.
        data.turnSpeedMod =
            Mathf.Max(0, (float)modifier.MagicModifier(
                            SpawnerObject, MagicModifierType.Turnspeed, elements));

        ignoreEntity = null;

        Vector3 casterPos = caster.Caster.CastPosition;

        // Starts aimed straight at the target at full LineLength; the first update traces it and
        // trims it.
        data.trueAngle = Utility.AngleBetween(casterPos, position);
        Vector3 delta = Utility.AngleToVector3(Mathf.Deg2Rad*data.trueAngle)*spellInfo.LineLength;

        data.effectObjects = CreateBeamEffect(combined, caster);

        for (int i = data.effectObjects.Count - 1; i >= 0; --i)
            data.effectObjects[i].SetRange(casterPos, casterPos + (WorldPosition) delta);
        caster.Caster.StartCast(spellInfo.CastMode);

        int id = magicId;
        // Network casts use the supplied ID so both sides address the same state; local casts take
        // a free ID from the local user's block. Dictionary.Add throws if the ID is already
        // present.
        if (!network)
        {
            id = MagicUtility.GetFreeStateId(currentStates);
        }
        currentStates.Add(id, data);
        var inf = new InvokationData();
        inf.magicId = id;
        inf.mode = MagicContinueMode.Continue;
        inf.network = network;

        data.hitTimer = 0;

        return inf;
    }

    /// <summary>
    /// Returns false once the duration is used up, which ends the cast; data.magicId must be a key
    /// that DoInvoke added.
    /// </summary>
    public override bool DoUpdate(IEntity caster, Vector3 position, InvokationData data)
    {
        State dat = currentStates[data.magicId];
        
        ICaster c = caster.Caster;
        Vector3 casterPos = c.CastPosition;

        float wantAngle = Utility.AngleBetween((Vector3)(WorldPosition)casterPos, (Vector3)(WorldPosition)position);
        // Largest turn allowed this step: TurnSpeed 90, dt 0.1 and modifier 1 give 9 degrees
        // toward wantAngle.
        var turnAngleMore = spellInfo.TurnSpeed*data.dt*dat.turnSpeedMod;
        dat.trueAngle = Utility.RotateAngleTo(dat.trueAngle, wantAngle, turnAngleMore);
        Vector3 direction = Utility.AngleToVector3(Mathf.Deg2Rad*dat.trueAngle);
        Vector3 normDelta = (position - casterPos).normalized;
        // Cosine between the beam and the true aim direction, used below to blend the end point's
        // z.
        float similar = Vector3.Dot(normDelta, direction);
        Vector3 delta2 = direction;
        delta2.z = normDelta.z;
        direction *= spellInfo.LineLength;
        Vector3 casterDelta = casterPos + direction;
        // Moves the end's z toward the aim's z in proportion to similar: fully when the beam
        // points at the target, not at all at 90 degrees.
        casterDelta.z = casterDelta.z + ((casterPos.z + normDelta.z * spellInfo.LineLength) - casterDelta.z)*similar;
        c.TurnTo(direction.x);

        // The callback reads ignoreEntity and doDamage, so both must be set before the trace runs.
        ignoreEntity = caster;
        // Damage only on the local side and only when the hit timer has run out; on other steps
        // hits are merely tested to find where the beam stops.
        doDamage = !data.network && dat.hitTimer <= 0;
        dat.hit.Position = casterPos;
        // Starts one LineWidth out along the beam and shortens casterDelta to the first entity the
        // callback accepts; the end point carries the result, so the return value goes unused.
        if (MagicUtility.TraceLineSingle(casterPos + (delta2)*spellInfo.LineWidth, ref casterDelta, spellInfo.LineWidth,
                                         dat.hit,
                                         hitFunc))
        {
        }

        ignoreEntity = null;

        // Restarts the interval after a damaging step. With HitTime 0.25 and dt 0.1 the timer runs
        // 0.15, 0.05, −0.05, so damage lands every third step.
        if (dat.hitTimer <= 0)
        {
            dat.hitTimer = spellInfo.HitTime;
        }
        
        foreach (IBaseEffect eff in dat.effectObjects)
            eff.SetRange(casterPos, casterDelta);

        dat.spellTimer -= data.dt;
        dat.hitTimer -= data.dt;
        // Stores the modified struct copy; without this the angle and timers would never advance.
        currentStates[data.magicId] = dat;
        return dat.spellTimer > 0;
    }

    /// <summary>
    /// Ends the caster's cast, stops every effect of this cast and frees its ID; throws if the ID
    /// has no state.
    /// </summary>
    public override void DoStop(IEntity caster, InvokationData data)
    {

        var dat = currentStates[data.magicId];
        caster.Caster.StopCast();

        foreach (IBaseEffect eff in dat.effectObjects)
            eff.StopEffect();

        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    /// <summary>
    /// Cancelling cleans up exactly as stopping does.
    /// </summary>
    public override void DoCancel(IEntity caster, InvokationData data)
    {
        DoStop(caster, data);
    }

    #endregion Implementation
}
#endregion Magic data
