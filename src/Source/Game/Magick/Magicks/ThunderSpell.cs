using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a spell that emits a thunder stream, hitting things continuously for a certain ammount of time
/// </summary>
public class ThunderSpell : IMagic
{
    #region State struct
    private struct State
    {
        public float hitTimer;
        public List<IBaseEffect> effectObjects;
        public HitData hit;
        public float trueAngle;
        public float spellTimer;
        public float turnSpeedMod;
    }
    #endregion

    #region SpellInfo struct
    /// <summary>
    /// Describes the information that all spells of this kind must have
    /// </summary>
    [Serializable]
    public class SpellInfo
    {
        #region Variables
        [SerializeField]
        int _castMode;
        [SerializeField]
        float _baseDamage = 1.0f;
        [SerializeField]
        float _baseTime = 2.0f;
        [SerializeField]
        float _lineLength = 8.0f;
        [SerializeField]
        float _lineWidth = 0.25f;
        [SerializeField]
        float _turnSpeed = 90.0f;
        [SerializeField]
        float _hitTime = 0.25f;
        #endregion

        #region Properties

        /// <summary>
        /// The base damage (multiplied with elemental modifiers)
        /// </summary>
        public float BaseDamage
        {
            get { return _baseDamage; }
        }
        /// <summary>
        /// The base time for a single element
        /// </summary>
        public float BaseTime
        {
            get { return _baseTime; }
        }
        /// <summary>
        /// The length of the thunder line
        /// </summary>
        public float LineLength
        {
            get { return _lineLength; }
        }
        /// <summary>
        /// The width of the lightning line
        /// </summary>
        public float LineWidth
        {
            get { return _lineWidth; }
        }
        /// <summary>
        /// The turn speed of the lightning line
        /// </summary>
        public float TurnSpeed
        {
            get { return _turnSpeed; }
        }
        /// <summary>
        /// The cast type
        /// </summary>
        public int CastMode
        {
            get { return _castMode; }
        }
        /// <summary>
        /// The time between two hits
        /// </summary>
        public float HitTime
        {
            get { return _hitTime; }
        }
        #endregion
    }
    #endregion

    #region Variables
    SpellInfo spellInfo;
    IEntity ignoreEntity;
    MagicUtility.OnHitEntityFunc hitFunc;
    Dictionary<int, State> currentStates = new Dictionary<int, State>();
    #endregion
    public ThunderSpell(IMagicInfo magicInfo, SpellInfo info) : base(magicInfo)
    {
        spellInfo = info;

        this.hitFunc = HitEntityNotCaster;
    }

    #region Private/Public static methods
    /// <summary>
    /// Gets HitData suitable for stream based spells
    /// </summary>
    public static HitData GetStreamHitData(ILogicModifier modifier, Vector3 position, List<QuickElement> elements, int attackId)
    {
        HitData.HitOptions ho = new HitData.HitOptions(false, 0, false);
        ho.attackId = attackId;
        return new HitData(modifier, position, elements, HitData.HitMode.Normal, 0.0f, ho);
    }
    private static BaseEffect GetBaseEffect(Elements element)
    {
        var g = MagicUtility.GetEffectsForElement(element);
        return g != null ? g.Lightning : null;
    }
    private static List<IBaseEffect> CreateThunderEffect(List<QuickElement> elements, IEntity caster, Vector3 P, Vector3 D, SpellInfo spellInfo)
    {
        List<IBaseEffect> lst = new List<IBaseEffect>();
        foreach (var element in elements)
        {
            var be = GetBaseEffect(element.ElementType);
            if (be != null)
            {
                float size = 0.5f + element.Count * 0.5f;
                var ie = Services.Factory.CreateEffect(be, caster.EffectData, P, size, null);
                lst.Add(ie);
                ie.SetRange(P, P + D * (spellInfo.LineLength + spellInfo.LineWidth));
            }
        }
        return lst;
    }

    private bool HitEntityNotCaster(IEntity entity, HitData hit)
    {
        if ((object)entity != ignoreEntity)
        {
            entity.DoHit(ignoreEntity, hit);
            return true;
        }
        return false;
    }
    #endregion
    #region Properties
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return null; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gets the target position of the line given the provided target position and real current angle value
    /// </summary>
    /// <param name="startP">The start position of the line</param>
    /// <param name="dirP">The target position</param>
    /// <param name="trueAngle">The real current angle</param>
    /// <param name="D">The unit direction that the line should take from the startP</param>
    /// <param name="tD">The unit direction that we're aiming at</param>
    /// <returns>The final target position</returns>
    private Vector3 GetTargetPosition(Vector3 startP, Vector3 dirP, float trueAngle, out Vector3 D, out Vector3 tD)
    {
        D = Utility.AngleToVector3(Mathf.Deg2Rad * trueAngle);
        tD = (dirP - startP).normalized;
        float d = Vector3.Dot(tD, D);
        Vector3 targetP = startP + D * spellInfo.LineLength;
        targetP.z += (startP.z + tD.z * spellInfo.LineLength - targetP.z) * d;
        return targetP;
    }
    /// <summary>
    /// Called when the magick is invoked
    /// </summary>
    /// <returns>Invokation data</returns>
    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        State state = new State();

        ILogicModifier modifier = caster.LogicModifier;

        List<QuickElement> final = Element.Combine(spellInfo.BaseDamage * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Damage,
            elements), elements, caster.LogicModifier);
        state.hit = GetStreamHitData(modifier, position, final, SpawnerObject.AttackId);
        state.hit.AdditionalStatus = (StatusConditions)((int)state.hit.AdditionalStatus | (int)modifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, elements));

        state.spellTimer = spellInfo.BaseTime * Mathf.Sqrt(elements.Count) * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Duration,
            elements);
        state.turnSpeedMod = Mathf.Max(0.0f, (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Turnspeed, elements));
        ignoreEntity = null;

        Vector3 startP = caster.Caster.CastPosition;
        state.trueAngle = Utility.AngleBetween(startP, (Vector3)(WorldPosition)position);

        Vector3 D, tD;
        GetTargetPosition(startP, position, state.trueAngle, out D, out tD);

        state.effectObjects = CreateThunderEffect(final, caster, startP, tD, spellInfo);
        caster.Caster.StartCast(spellInfo.CastMode);

        int id = magicId;
        if (!network)
        {
            id = MagicUtility.GetFreeStateId(currentStates);
        }
        currentStates.Add(id, state);
        IMagic.InvokationData data = new IMagic.InvokationData();
        data.magicId = id;
        data.network = network;
        data.mode = MagicContinueMode.Continue;
        state.hitTimer = 0.0f;

        return data;
    }
    /// <summary>
    /// Called every frame while magick is active
    /// </summary>
    /// <returns>Return true if you should continue</returns>
    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];

        ICaster cast = caster.Caster;

        Vector3 startP = cast.CastPosition;
        float target = Utility.AngleBetween((Vector3)(WorldPosition)startP, (Vector3)(WorldPosition)position);
        state.trueAngle = Utility.RotateAngleTo(state.trueAngle, target,
            state.turnSpeedMod * spellInfo.TurnSpeed * data.dt);

        Vector3 D, tD;
        Vector3 targetP = GetTargetPosition(startP, position, state.trueAngle, out D, out tD);

        Vector3 face = D.normalized;

        face.z = tD.z;

        cast.TurnTo(D.x);
        foreach (var effectObject in state.effectObjects)
        {
            effectObject.SetRange(startP, targetP);
        }

        if (!data.network && state.hitTimer <= 0.0f)
        {
            state.hitTimer = spellInfo.HitTime;

            ignoreEntity = caster;

            state.hit.Position = startP;
            MagicUtility.TraceLine(startP + face * spellInfo.LineWidth,
                targetP, spellInfo.LineWidth, state.hit, hitFunc);

            ignoreEntity = null;
        }
        state.hitTimer -= data.dt;
        state.spellTimer -= data.dt;

        currentStates[data.magicId] = state;
        return state.spellTimer > 0.0f;
    }
    /// <summary>
    /// Called when a magick stops
    /// </summary>
    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];

        caster.Caster.StopCast();
        foreach (var effect in state.effectObjects)
        {
            effect.StopEffect();
        }
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
    /// <summary>
    /// Called when a magick is canceled
    /// </summary>
    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        this.DoStop(caster, data);
    }
    #endregion
}
