/*
 * Charges a spell while the cast is held and, on release, fires a fan of projectiles whose power
 * grows and whose spread narrows as charge builds. DoInvoke creates a per-cast State in
 * currentStates and starts charge effects. DoUpdate is called repeatedly; it turns the caster
 * toward the aim point, counts the timer down and stores the latest aim. DoStop or DoCancel ends
 * the cast, stops the effects and removes the state. Only DoStop on a non-network cast, and
 * QuickInvoke, reach DoFire, which spawns the MagicBall instances.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiProjectileSpell : IMagic
{
    /// <summary>
    /// Settings set in the inspector. As charge goes from 0 to 1, power runs from StartPower to
    /// EndPower and spread runs from MaxSpread down to MinSpread.
    /// </summary>
    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        private float _baseDamage = 1f;

        [SerializeField]
        private float _startPower = 1f;

        [SerializeField]
        private float _endPower = 2.5f;

        [SerializeField]
        private float _chargeTime = 3f;

        [SerializeField]
        private int _numProjectiles = 4;

        [SerializeField]
        private float _maxSpread = 90f;

        [SerializeField]
        private float _minSpread = 5f;

        [SerializeField]
        private float _castDist = 0.25f;

        [SerializeField]
        private MagicBall _ballObject;

        [SerializeField]
        private int _castMode;

        public float BaseDamage { get { return _baseDamage; } }
        public float StartPower { get { return _startPower; } }
        public float EndPower { get { return _endPower; } }
        public float ChargeTime { get { return _chargeTime; } }
        public int NumProjectiles { get { return _numProjectiles; } }
        public float MaxSpread { get { return _maxSpread; } }
        public float MinSpread { get { return _minSpread; } }
        public float CastDist { get { return _castDist; } }
        public MagicBall BallObject { get { return _ballObject; } }
        public int CastMode { get { return _castMode; } }
    }

    /// <summary>
    /// State is stored by value in currentStates, so every change has to be written back into the
    /// dictionary to persist.
    /// </summary>
    private struct State
    {
        public float chargeTimer;
        public float chargeTotal;
        public Vector3 lastPos;
        public Vector3 startPos;
        public List<Element> elements;
        public List<IBaseEffect> chargeEffect;
    }

    private SpellInfo spellInfo;
    /// <summary>
    /// Holds one entry per active cast. Local casts get a free id, and network casts reuse the id
    /// they are given.
    /// </summary>
    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    public MultiProjectileSpell(IMagicInfo magicInfo, SpellInfo info)
        : base(magicInfo)
    {
        spellInfo = info;
    }

    /// <summary>
    /// Returns the element's charge-up effect, or null when the element has no effect group.
    /// </summary>
    private static BaseEffect GetBaseEffect(Elements element)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(element);
        if (group != null)
        {
            return group.ChargeEffect;
        }
        return null;
    }

    private List<IBaseEffect> CreateChargeEffect(List<QuickElement> elements, IEntity caster)
    {
        var result = new List<IBaseEffect>();
        foreach (QuickElement element in elements)
        {
            BaseEffect eff = GetBaseEffect(element.ElementType);
            if (eff != null)
            {
                // Each unit of an element's count enlarges its effect by a quarter, so a count of
                // 2 gives a scale of 1.5.
                float scale = 1f + element.Count * 0.25f;
                IBaseEffect effect = Services.Factory.CreateEffect(eff, caster.EffectData, scale, null);
                result.Add(effect);
            }
        }
        return result;
    }

    /// <summary>
    /// Unlike the private overload, this returns the element's mini-projectile effect rather than
    /// its charge effect.
    /// </summary>
    public static BaseEffect GetBaseEffect(QuickElement element)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(element.ElementType);
        if (group != null)
        {
            return group.MiniProjectile;
        }
        return null;
    }

    /// <summary>
    /// Collects mini-projectile effects in element order and skips elements that have no effect
    /// group.
    /// </summary>
    public static List<BaseEffect> GetEffects(List<QuickElement> elements)
    {
        var list = new List<BaseEffect>();
        foreach (QuickElement element in elements)
        {
            BaseEffect eff = GetBaseEffect(element);
            if (eff != null)
            {
                list.Add(eff);
            }
        }
        return list;
    }

    public override bool CanSwitchElements
    {
        get { return true; }
    }

    public override InfoObject NameInfo
    {
        get { return null; }
    }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        var state = new State();
            
        ILogicModifier logicModifier = caster.LogicModifier;
        state.startPos = caster.Caster.CastPosition;
        caster.Caster.StartCast(spellInfo.CastMode);
        state.elements = elements;
        state.lastPos = position;
        // The caster's modifier scales the charge time, floored at zero. For example, 3 s with a
        // modifier of 0.5 gives 1.5 s. A total of zero makes DoStop fire at full charge.
        state.chargeTotal = spellInfo.ChargeTime * Mathf.Max(0f, (float)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, elements));
        state.chargeTimer = state.chargeTotal;

        // Charge visuals combine elements with weight 1 and the global modifier, so they do not
        // depend on the caster's damage.
        List<QuickElement> qckElements = Element.Combine(1f, elements, DefaultLogicModifier.Global);
        state.chargeEffect = CreateChargeEffect(qckElements, caster);

        int id = magicId;
        if (!network)
        {
            id = MagicUtility.GetFreeStateId(currentStates);
        }

        // Dictionary.Add throws if this id is already present.
        currentStates.Add(id, state);
        IMagic.InvokationData data = new IMagic.InvokationData
        {
            mode = MagicContinueMode.Continue,
            magicId = id,
            network = network,
        };
        return data;
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        Vector3 dir = position - state.startPos;
        dir.Normalize();
        // Only the x part of the normalized aim direction is passed to TurnTo.
        caster.Caster.TurnTo(dir.x);
        state.chargeTimer -= data.dt;
        state.lastPos = position;
        // State is a struct, so without this write-back the timer and the aim point would be lost
        // between updates.
        currentStates[data.magicId] = state;
        // Returns false once the timer reaches zero, which marks charging as complete.
        return state.chargeTimer > 0f;
    }

    private void DoFire(IEntity caster, float chargeMu, List<Element> elements, Vector3 lastPos)
    {
        ILogicModifier logicModifier = caster.LogicModifier;
        float mu = chargeMu;
        // With mu 0.5, StartPower 1 and EndPower 2.5, power is 1.75. The spread angle below is
        // then 90 + (5 - 90) * 0.5 = 47.5 degrees.
        float power = spellInfo.StartPower + (spellInfo.EndPower - spellInfo.StartPower) * mu;
        // Damage is divided by the projectile count, so the whole fan carries the charged total
        // between its balls.
        float damage = (float)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, elements) * spellInfo.BaseDamage * power / spellInfo.NumProjectiles;
        List<QuickElement> qckElements = Element.Combine(damage, elements, caster.LogicModifier);
        float angle = spellInfo.MaxSpread + (spellInfo.MinSpread - spellInfo.MaxSpread) * mu;

        Vector3 startPos = caster.Caster.CastPosition;
        Vector3 dir = lastPos - startPos;
        dir.z = 0f;
        dir.Normalize();

        // This vector is perpendicular to dir in the XY plane and is used to swing each projectile
        // sideways.
        Vector3 cp = new Vector3(dir.y, -dir.x, 0f);

        Vector3 sight = lastPos - startPos;
        sight.Normalize();

        Vector3 target = startPos + sight * (spellInfo.CastDist + 10f);
        // Only the z part of the offset between this point and its conversion through
        // WorldPosition is used later, where it is added to every end point.
        Vector3 targetBase = (Vector3)(WorldPosition)target;
        target -= targetBase;

        
        var radAngle = (float)Math.PI / 180f * angle;
        float inc = 1f / (spellInfo.NumProjectiles - 1);

        for (int i = 0; i < spellInfo.NumProjectiles; i++)
        {
            // Angles are spaced evenly from -angle/2 to +angle/2. With 4 projectiles, i = 0..3
            // gives -0.5, -1/6, 1/6 and 0.5 of the spread.
            float curAngle = (inc * i - 0.5f) * radAngle;

            Vector3 rDir = dir * Mathf.Cos(curAngle) + cp * Mathf.Sin(curAngle);
            // Halving the y part of each direction flattens the fan vertically.
            rDir.y *= 0.5f;

            Vector3 rStartPos = startPos + rDir * spellInfo.CastDist;
            // Each ball starts CastDist along its own direction and aims 10 units beyond that
            // start.
            Vector3 endPos = (Vector3)(WorldPosition)(rStartPos + rDir * 10f);
            endPos.z += target.z;

            MagicBall magicBall = MagicBall.MakeBall(spellInfo.BallObject, logicModifier, rStartPos, qckElements, endPos, mu, true);
            magicBall.SetHitData(logicModifier, qckElements, SpawnerObject.AttackId, (StatusConditions)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, elements));
            // Keeps the projectiles from hitting the caster.
            magicBall.IgnoreEntity = caster;
        }
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];

        // Charge effects are stopped whether or not the cast fires.
        foreach (IBaseEffect effect in state.chargeEffect)
        {
            effect.StopEffect();
        }

        // Casts marked as network do not fire here.
        if (!data.network)
        {
            // Gives the fraction of charge used. A total of 3 with a timer of 1 gives 0.667, and a
            // timer that has run below zero clamps to 1.
            float chargeMu = Mathf.Clamp(
                state.chargeTotal > 0f ? (state.chargeTotal - state.chargeTimer) / state.chargeTotal : 1f,
                0f,
                1f);

            DoFire(caster, chargeMu, state.elements, state.lastPos);
        }

        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        // Ends the cast and its effects and drops the state without firing.
        caster.Caster.StopCast();
        State state = currentStates[data.magicId];
        foreach (IBaseEffect effect in state.chargeEffect)
        {
            effect.StopEffect();
        }
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        if (data.caster != null)
        {
            // Quick casts fire at full charge toward data.position, and only when a caster is
            // given.
            DoFire(data.caster, 1f, data.elements, data.position);
        }
    }
}
