/*
 * Implements a thunder spell that charges on a timer and then strikes once per configured bolt.
 * Each bolt first looks within the click radius of the cast point for the caster, or for an entity
 * struck by an earlier bolt of the same cast, and hits it if one is found. Otherwise it scans
 * around the caster for the best-scoring grounded non-person entity and hits that. If no entity is
 * chosen, the bolt lands on a random point near the caster. The landing point goes out over the
 * network as two floats, and ReceiveRawEvent decodes them to show the same effect. Per-cast timers
 * are kept in currentStates by magic id, while checkEntities, closestEntity, closestDist and
 * startP are scratch state shared by Fire, DoFire and the trace callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ThunderboltMagic : IMagic
{
    /// <summary>
    /// Serialized tuning values, including the rectangles used to pick the fallback strike point.
    /// </summary>
    [Serializable]
    public class MagicInfo
    {
        [SerializeField]
        private int _castMode;
        [SerializeField]
        private int _quickCastMode;
        [SerializeField]
        private float _damage = 700.0f;
        [SerializeField]
        private Elements _damageType = Elements.Thunder;
        [SerializeField]
        private float _castingTime = 1.0f;
        [SerializeField]
        private float _clickRadius = 0.125f;
        [SerializeField]
        private float _maxEffectRadius = 7.5f;
        [SerializeField]
        private float _distanceHeightScan = 0.25f;
        [SerializeField]
        private BaseQuickEffect _effect;
        [SerializeField]
        private InfoObject _nameInfo;
        /// <summary>
        /// RandomHitX is the full width of the fallback rectangle, centred on the caster's X, while
        /// the Y bounds are absolute and not relative to the caster.
        /// </summary>
        [SerializeField]
        private float _randomHitX = 14.0f;
        [SerializeField]
        private float _randomHitYMin;
        [SerializeField]
        private float _randomHitYMax;
        /// <summary>
        /// The ignore box is centred on the caster's X, and its Y bounds are offsets from the
        /// caster's Y.
        /// </summary>
        [SerializeField]
        private float _ignoreX = 2.0f;
        [SerializeField]
        private float _ignoreBottomY = -0.5f;
        [SerializeField]
        private float _ignoreTopY = 2.5f;
        [SerializeField]
        private int _numBolts = 1;

        public float Damage { get { return _damage; } }
        public Elements DamageType { get { return _damageType; } }
        public float CastingTime { get { return _castingTime; } }

        public int CastMode { get { return _castMode; } }
        public int QuickCastMode { get { return _quickCastMode; } }

        public float ClickRadius { get { return _clickRadius; } }
        public float MaxEffectRadius { get { return _maxEffectRadius; } }
        public float DistanceHeightScan { get { return _distanceHeightScan; } }

        public BaseQuickEffect Effect { get { return _effect; } }

        public InfoObject NameInfo { get { return _nameInfo; } }

        public float RandomHitX { get { return _randomHitX; } }
        public float RandomHitYMin { get { return _randomHitYMin; } }
        public float RandomHitYMax { get { return _randomHitYMax; } }
        public float IgnoreX { get { return _ignoreX; } }
        public float IgnoreBottomY { get { return _ignoreBottomY; } }
        public float IgnoreTopY { get { return _ignoreTopY; } }

        public int NumBolts { get { return _numBolts; } }
    }

    /// <summary>
    /// Per-cast charge countdown and the point where the cast began.
    /// </summary>
    private struct State
    {
        public float timer;
        public Vector3 castPosition;
    }

    private Dictionary<int, State> currentStates = new Dictionary<int, State>();
    /// <summary>
    /// Shared by every hit, so attackIdVar is changed only for the duration of a quick invoke.
    /// </summary>
    private HitData.HitOptions hitOptions = new HitData.HitOptions(false, 0, false);
    /// <summary>
    /// Entities that HitOnlyCaster may strike and HitNotCaster skips. These are the caster plus
    /// each entity struck by an earlier bolt of the same Fire call.
    /// </summary>
    private List<IEntity> checkEntities = new List<IEntity>();
    private MagicInfo info;
    private List<QuickElement> damage;
    private IEntity closestEntity;
    private WorldPosition startP;
    private float closestDist;

    public ThunderboltMagic(IMagicInfo magicInfo, MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;
        hitOptions.knockdown = true;
        hitOptions.attackId = magicInfo.AttackId;

        Element element = Services.LogicData.Elements.GetElementForType(info.DamageType);
        // Scales the element's base damage to the configured total. For example, a Damage of 700
        // with a BaseDamage of 100 gives a factor of 7.
        damage = Element.Combine(info.Damage / element.BaseDamage, element, DefaultLogicModifier.Global);
    }

    /// <summary>
    /// TraceArea callback that succeeds only for grounded entities in checkEntities whose hit is
    /// not ignored. Each such entity is passed as its own attacker.
    /// </summary>
    private bool HitOnlyCaster(IEntity entity, HitData hit)
    {
        if (!entity.IsOnGround || !checkEntities.Contains(entity))
            return false;

        return entity.DoHit(entity, hit).Mode != HitResult.HitMode.Ignored;
    }

    /// <summary>
    /// Scores candidates by blending the entity's thunderbolt variable toward closeness. For
    /// example, with a radius of 7.5 and a distance of 3, closeness is 0.6; with a variable of 0.2
    /// and a scan of 0.25, the score is 0.2 + 0.4 * 0.25 = 0.3. Only a score above the current best
    /// updates the choice and returns true.
    /// </summary>
    private bool HitNotCaster(IEntity entity, HitData hit)
    {
        if (entity.IsOnGround && !checkEntities.Contains(entity) && entity.Type != EntityType.Person)
        {
            WorldPosition pos = entity.Position;
            float currentDist = 1.0f - WorldPosition.Distance(pos, startP) / info.MaxEffectRadius;

            float currentVar = entity.VariableForMagic(MagicVariables.Thunderbolt);
            float heightVar = currentVar + (currentDist - currentVar) * info.DistanceHeightScan;
            if (heightVar > closestDist)
            {
                closestEntity = entity;
                closestDist = heightVar;
                return true;
            }
        }
        return false;
    }

    private void CreateEffect(Vector3 position)
    {
        Services.Factory.CreateQuickEffect(info.Effect, position, 1.0f, null);
    }

    /// <summary>
    /// Decodes the 8 bytes written by DoFire, x then y, so data must hold at least two floats.
    /// </summary>
    public override void ReceiveRawEvent(byte[] data)
    {
        float[] floats = new float[2];
        Buffer.BlockCopy(data, 0, floats, 0, 2 * sizeof(float));
        WorldPosition pos = new WorldPosition(floats[0], floats[1]);
        CreateEffect(pos);
    }

    private void DoFire(IEntity caster, Vector3 castPosition)
    {
        bool nothingHit = true;
        Vector3 finalPosition = castPosition;
        // Built from the cast point, using the caster's modifier or the global one when there is
        // no caster.
        HitData hit = new HitData(caster != null ? caster.LogicModifier : DefaultLogicModifier.Global, castPosition, damage, HitData.HitMode.Normal, 0, hitOptions);

        if (caster != null)
        {
            checkEntities.Add(caster);
            if (MagicUtility.TraceArea(info.ClickRadius, castPosition, hit, HitOnlyCaster))
            {
                finalPosition = caster.Position;
                nothingHit = false;
            }
            // Whether or not the caster was hit, the scan and the fallback are centred on the
            // caster rather than on the click point.
            finalPosition = caster.Position;
        }

        if (nothingHit)
        {
            // Reset so that only a positive score can select a target.
            closestDist = 0.0f;
            closestEntity = null;

            WorldPosition startPos = finalPosition;
            startP = startPos;

            if (!MagicUtility.TraceArea(info.MaxEffectRadius, startPos, hit, HitNotCaster))
            {
                if (caster != null)
                {
                    // Redraws up to 20 times while the point lies in a hole. If every try fails,
                    // the last point is used anyway.
                    const int TRIES = 20;
                    float casterX = caster.Position.X;
                    float casterY = caster.Position.Y;
                    // For example, with a caster X of 10 and a RandomHitX of 14, points span X 3
                    // to 17.
                    Rect random = new Rect(casterX - info.RandomHitX / 2.0f, info.RandomHitYMin, info.RandomHitX, info.RandomHitYMax - info.RandomHitYMin);
                    Rect ignore = new Rect(casterX - info.IgnoreX / 2.0f, casterY + info.IgnoreBottomY, info.IgnoreX,
                                            info.IgnoreTopY - info.IgnoreBottomY);
                    WorldPosition randomPos = random.GetRandomPoint(ignore);
                    int triesLeft = TRIES;
                    while (LevelHole.IsInHole(randomPos) && triesLeft-- > 0)
                        randomPos = random.GetRandomPoint(ignore);
                    finalPosition = randomPos;
                }
                else
                    finalPosition = castPosition;
            }
            else
            {
                closestEntity.DoHit(caster, hit);
                finalPosition = closestEntity.Position;
            }
        }

        // Added so later bolts skip this entity in the scan. The field may still hold a target
        // from an earlier bolt.
        if (closestEntity != null)
            checkEntities.Add(closestEntity);

        // The layout must match ReceiveRawEvent.
        byte[] netData = new byte[2 * sizeof(float)];
        float[] posFloats = new float[] { finalPosition.x, finalPosition.y };
        Buffer.BlockCopy(posFloats, 0, netData, 0, 2 * sizeof(float));
        SendRawEvent(netData);

        CreateEffect(finalPosition);
    }

    /// <summary>
    /// checkEntities is cleared before and after so that bolts share exclusions only within one
    /// cast. A NumBolts of 0 or less fires nothing.
    /// </summary>
    private void Fire(IEntity caster, Vector3 position)
    {
        checkEntities.Clear();
        for (int n = 0; n < info.NumBolts; n++)
        {
            DoFire(caster, position);
        }
        checkEntities.Clear();
    }

    public override bool CanSwitchElements { get { return false; } }
    public override InfoObject NameInfo { get { return info.NameInfo; } }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        hitOptions.attackIdVar = data.attackIdVar;
        Fire(data.caster, data.position);
        hitOptions.attackIdVar = 0;
    }
    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        State state = new State();
        ILogicModifier modifier = caster.LogicModifier;

        state.castPosition = position;
        caster.Caster.StartCast(info.CastMode);

        // For example, a CastingTime of 1.0 with a charge modifier of 0.5 gives 0.5 s. A negative
        // modifier is clamped to 0, which fires on the next update.
        state.timer = info.CastingTime * Mathf.Max(0, (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, elements));

        int id = magicId;
        // Local casts pick a free id, while network casts reuse the given id. Add throws if that
        // id is already present.
        if (!network)
            id = MagicUtility.GetFreeStateId<State>(currentStates);

        currentStates.Add(id, state);

        return new IMagic.InvokationData() { magicId = id, network = network, mode = MagicContinueMode.AlwaysContinue };
    }

    /// <summary>
    /// State is a struct, so the decremented copy must be written back. Network casts never fire
    /// here and keep returning true until they are stopped.
    /// </summary>
    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        state.timer -= data.dt;
        if (state.timer <= 0.0f && !data.network)
        {
            Fire(caster, state.castPosition);
            return false;
        }
        currentStates[data.magicId] = state;
        return true;
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
    /// <summary>
    /// Cancelling behaves exactly like stopping: the cast animation ends and the state is removed.
    /// </summary>
    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        DoStop(caster, data);
    }
}
