/*
 * Charges a single projectile while the cast is held and, on release, launches one MagicBall at
 * the last aim point; when that ball explodes, it triggers an explosion spell. DoInvoke stores a
 * per-cast State and starts charge effects, and DoUpdate counts the timer down and tracks the aim.
 * DoStop then fires, or DoCancel aborts, and both remove the state. The explosion comes from an
 * ExplosionSpell resolved once in the constructor and is scaled by charge, the radius modifier and
 * the projectile's damage.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileSpell : IMagic
{
    /// <summary>
    /// Power rises from StartPower to MaxPower as charge builds. Explosion identifies the spell
    /// that runs when the ball explodes.
    /// </summary>
    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        private int _castMode;

        [SerializeField]
        private float _baseDamage = 1f;

        [SerializeField]
        private float _startPower = 0.25f;

        [SerializeField]
        private float _maxPower = 2.5f;

        [SerializeField]
        private float _chargeTime = 3f;

        [SerializeField]
        private MagicBall _ballObject;

        [SerializeField]
        private ExplosionSpellInfo _explosion;

        public float BaseDamage { get { return _baseDamage; } }
        public float StartPower { get { return _startPower; } }
        public float MaxPower { get { return _maxPower; } }
        public float ChargeTime { get { return _chargeTime; } }
        public int CastMode { get { return _castMode; } }
        public MagicBall BallObject { get { return _ballObject; } }
        public ExplosionSpellInfo Explosion { get { return _explosion; } }
    }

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
    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    private ExplosionSpell explosionSpell;

    public ProjectileSpell(IMagicInfo magicInfo, SpellInfo info)
        : base(magicInfo)
    {
        spellInfo = info;
        // The spell is resolved once here. The cast throws if the magic registered for Explosion
        // is not an ExplosionSpell.
        explosionSpell = (ExplosionSpell)Services.LogicData.Magics.GetMagicForInfo(spellInfo.Explosion);
    }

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
                // Each unit of count adds a quarter to the effect scale, so a count of 2 gives
                // 1.5.
                float scale = 1f + element.Count * 0.25f;
                IBaseEffect effect = Services.Factory.CreateEffect(eff, caster.EffectData, scale, null);
                result.Add(effect);
            }
        }
        return result;
    }

    private static void DoExplode(GameObject owner, IEntity caster, MagicBall ball, float charge, float damageScale, ExplosionSpell explosion, List<Element> elements)
    {
        // A null owner, which in Unity includes a destroyed GameObject, means the caster is gone,
        // so the explosion runs without a caster.
        if (owner == null)
        {
            caster = null;
        }

        // Explosion scale is 1 plus the radius-adjusted charge. For example, a charge of 0.5 with
        // a radius modifier of 2 gives a scale of 2.
        explosion.ScaledInvoke(caster, (Vector3)ball.Position, elements, 1f + charge, damageScale);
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
        // The charge time is floored at zero. A total of zero makes DoStop treat the cast as fully
        // charged.
        state.chargeTotal = spellInfo.ChargeTime * Mathf.Max(0f, (float)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, elements));
        state.chargeTimer = state.chargeTotal;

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
            magicId = id,
            network = network,
            mode = MagicContinueMode.Continue,
        };
        return data;
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        Vector3 dir = position - state.startPos;
        dir.Normalize();
        caster.Caster.TurnTo(dir.x);
        state.chargeTimer -= data.dt;
        state.lastPos = position;
        // State is a struct, so this write-back is what keeps the timer and the aim point between
        // updates.
        currentStates[data.magicId] = state;
        return state.chargeTimer > 0f;
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        State state= currentStates[data.magicId];

        foreach (IBaseEffect effect in state.chargeEffect)
        {
            effect.StopEffect();
        }

        if (!data.network)
        {
            ILogicModifier logicModifier = caster.LogicModifier;
            // Gives the charged fraction. A total of 3 with a timer of 0.75 gives 0.75, and a
            // total of zero counts as full charge.
            float mu = state.chargeTotal > 0f ? Mathf.Clamp01((state.chargeTotal - state.chargeTimer) / state.chargeTotal) : 1f;
            // With StartPower 0.25, MaxPower 2.5 and mu 0.5, power is 1.375, which is then kept
            // within the configured range.
            float power = Mathf.Clamp(spellInfo.StartPower + (spellInfo.MaxPower - spellInfo.StartPower) * mu,
                spellInfo.StartPower, spellInfo.MaxPower);

            power *= (float)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.Damage, state.elements);

            List<QuickElement> qckElements = Element.Combine(spellInfo.BaseDamage * power, state.elements, caster.LogicModifier);
            // The ball launches from the caster's current cast position toward the last recorded
            // aim point.
            MagicBall magicBall = MagicBall.MakeBall(spellInfo.BallObject, logicModifier, caster.Caster.CastPosition, qckElements, state.lastPos, mu, false);
            magicBall.SetHitData(logicModifier, qckElements, SpawnerObject.AttackId, (StatusConditions)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, state.elements));
            // The radius modifier is folded into mu only after the ball is made, so it changes the
            // explosion size but not the value given to MakeBall.
            mu *= (float)logicModifier.MagicModifier(SpawnerObject, MagicModifierType.Radius, state.elements);
            // Captured now so that the callback can check later whether the caster's object still
            // exists.
            GameObject saveGameobject = caster.GameObject;
            magicBall.OnExplode = delegate(MagicBall ball)
            {
                // The damage scale is BaseDamage times power, and power already includes the
                // damage modifier.
                DoExplode(saveGameobject, caster, ball, mu, spellInfo.BaseDamage * power, explosionSpell, state.elements);
            };
            magicBall.IgnoreEntity = caster;
        }

        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        // Ends the cast and its effects and drops the state without launching a ball.
        caster.Caster.StopCast();
        State state = currentStates[data.magicId];
        foreach (IBaseEffect effect in state.chargeEffect)
        {
            effect.StopEffect();
        }
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
}
