/*
 * Implements a charged revive spell that sends a Reviving hit to entities chosen by ReviveType and
 * shows a success or fail effect. DoInvoke stores a per-cast timer, which is zero for casts
 * without a caster. DoUpdate counts it down and, on the local instance only, calls FireAll when
 * ReviveAll is set or Fire otherwise; QuickInvoke calls them directly. Fire tries candidates
 * nearest first and stops at the first that does not ignore the hit, while FireAll hits every
 * match except the caster. Each explosion is broadcast as a 9-byte raw event carrying a fail flag
 * plus x and y, which peers replay in ReceiveRawEvent.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReviveMagic : IMagic
{
    /// <summary>
    /// Selects targets by type: Same matches the caster's type, Different matches any other type,
    /// and Familiar matches familiars.
    /// </summary>
    public enum ReviveType
    {
        Same,
        Different,
        Familiar,
    }

    [Serializable]
    public class MagicInfo
    {
        [SerializeField]
        private float _lifePercent = 0.3f;

        [SerializeField]
        private float _invincibleTime;

        [SerializeField]
        private float _castingTime = 1f;

        [SerializeField]
        private int _castMode;

        [SerializeField]
        private InfoObject _nameInfo;

        [SerializeField]
        private BaseQuickEffect _successEffect;

        [SerializeField]
        private BaseQuickEffect _failEffect;

        [SerializeField]
        private bool _reviveAll;

        [SerializeField]
        private ReviveType _reviveType;

        public float LifePercent { get { return _lifePercent; } }
        public float InvincibleTime { get { return _invincibleTime; } }
        public float CastingTime { get { return _castingTime; } }
        public int CastMode { get { return _castMode; } }
        public InfoObject NameInfo { get { return _nameInfo; } }
        public BaseQuickEffect SuccessEffect { get { return _successEffect; } }
        public BaseQuickEffect FailEffect { get { return _failEffect; } }
        public bool ReviveAll { get { return _reviveAll; } }
        public ReviveType ReviveType { get { return _reviveType; } }
    }

    private struct State
    {
        public float timer;
    }

    private HitData.HitOptions hitOptions = new HitData.HitOptions(false, 0, false);

    private MagicInfo info;
    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    private List<QuickElement> damage;
    /// <summary>
    /// This is the reference point read by CompareEntities, and Fire sets it right before sorting.
    /// </summary>
    private WorldPosition checkPosition;

    public ReviveMagic(IMagicInfo magicInfo, MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;
        hitOptions.attackId = magicInfo.AttackId;

        Element elementPiercing = Services.LogicData.Elements.GetElementForType(Elements.Piercing);
        Element elementPhysical = Services.LogicData.Elements.GetElementForType(Elements.Physical);

        List<Element> elements = new List<Element> { elementPiercing, elementPhysical };
        // Each configured value is divided by its element's BaseDamage before Combine, so
        // LifePercent 0.3 with a piercing BaseDamage of 10 gives 0.03. LifePercent rides on
        // Piercing and InvincibleTime on Physical.
        List<float> damageList = new List<float>()
        {
            info.LifePercent / elementPiercing.BaseDamage,
            info.InvincibleTime / elementPhysical.BaseDamage
        };

        damage = Element.Combine(damageList, elements, DefaultLogicModifier.Global);
    }

    private void CreateExplosion(Vector3 exploPos, bool fail)
    {
        if (fail)
        {
            Services.Factory.CreateQuickEffect(info.FailEffect, exploPos, 1f, null);
        }
        else
        {
            Services.Factory.CreateQuickEffect(info.SuccessEffect, exploPos, 1f, null);
        }
    }

    /// <summary>
    /// Orders entities by ascending squared distance to checkPosition; squared distances keep the
    /// same order as true distances without needing a square root.
    /// </summary>
    private int CompareEntities(IEntity a, IEntity b)
    {
        float diff = WorldPosition.DistanceSquared(a.Position, checkPosition) - WorldPosition.DistanceSquared(b.Position, checkPosition);

        if (diff < 0f)
        {
            return -1;
        }
        else if (diff > 0f)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private void CreateAndSendExplosion(Vector3 pos, bool failsplode)
    {
        var data = new byte[1 + sizeof(float) * 2];
        // Byte 0 is the outcome flag, 0 for a failed revive and 1 for success, and ReceiveRawEvent
        // reads it back.
        data[0] = (byte)(failsplode ? 0 : 1);
        var temp = new float[2];
        temp[0] = pos.x;
        temp[1] = pos.y;
        Buffer.BlockCopy(temp, 0, data, 1, sizeof(float) * 2);
        SendRawEvent(data);
        CreateExplosion(pos, failsplode);
    }

    private void Fire(IEntity caster, Vector3 pos)
    {
        Vector3 finalPos = pos;
        IEntity hitEntity = null;

        // Find the closest entity
        IEnumerable<BaseEntity> entities = BaseEntity.AllEntities();
        // Without a caster, the base type is Player. Different keeps this type but sets
        // opposingCheck, while Familiar replaces it.
        EntityType type = caster == null ? EntityType.Player : caster.Type;
        bool opposingCheck = false;
        if (info.ReviveType != ReviveType.Same)
        {
            if (info.ReviveType == ReviveType.Different)
            {
                opposingCheck = true;
            }
            else if (info.ReviveType == ReviveType.Familiar)
            {
                type = EntityType.Familiar;
            }
        }

        List<IEntity> targets = new List<IEntity>();

        foreach (BaseEntity entity in entities)
        {
            IEntity ent = entity.Entity;
            // This parses as (ent.Type == type) ^ opposingCheck, because == binds tighter than ^.
            // With opposingCheck false only matching types pass, and with it true only
            // non-matching ones pass; the caster is not excluded here.
            if (ent.Type == type ^ opposingCheck)
            {
                targets.Add(ent);
            }
        }

        // The sort center is the caster's position when there is one, otherwise the given
        // position. It must be set before Sort because CompareEntities reads the field.
        checkPosition = (WorldPosition)pos;
        if (caster != null)
        {
            checkPosition = caster.Position;
        }
        targets.Sort(CompareEntities);

        if (targets.Count > 0)
        {
            var hitData = new HitData(DefaultLogicModifier.Global, pos, damage, HitData.HitMode.Reviving, 0f, hitOptions);

            foreach (IEntity target in targets)
            {
                // Candidates are tried nearest first, and the first hit that is not Ignored wins
                // and stops the loop, so at most one entity is revived.
                HitResult result = target.DoHit(caster, hitData);
                if (result.Mode != HitResult.HitMode.Ignored)
                {
                    hitEntity = target;
                    finalPos = (Vector3)hitEntity.Position;
                    break;
                }
            }
        }

        if (hitEntity == null)
        {
            // On failure, the fail effect appears at the sort center rather than at the given
            // position.
            finalPos = (Vector3)checkPosition;
        }

        CreateAndSendExplosion(finalPos, hitEntity == null);
    }

    private void FireAll(IEntity caster, Vector3 pos)
    {
        IEnumerable<BaseEntity> entities = BaseEntity.AllEntities();
        EntityType type = caster == null ? EntityType.Player : caster.Type;
        bool opposingCheck = info.ReviveType == ReviveType.Different;
        if (info.ReviveType == ReviveType.Familiar)
        {
            type = EntityType.Familiar;
        }

        var hitData = new HitData(DefaultLogicModifier.Global, pos, damage, HitData.HitMode.Reviving, 0f, hitOptions);

        bool foundTarget = false;
        foreach (BaseEntity entity in entities)
        {
            IEntity ent = entity.Entity;
            // Unlike Fire, this skips the caster and hits every matching entity, sending one
            // success explosion per accepted hit.
            if (ent != caster)
            {
                if (ent.Type == type ^ opposingCheck)
                {
                    HitResult result = ent.DoHit(caster, hitData);
                    if (result.Mode != HitResult.HitMode.Ignored)
                    {
                        CreateAndSendExplosion((Vector3)ent.Position, false);
                        foundTarget = true;
                    }
                }
            }
        }

        if (!foundTarget)
        {
            // A single fail explosion at the given position is sent only when no entity accepted
            // the hit.
            CreateAndSendExplosion(pos, true);
        }
    }

    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return info.NameInfo; }
    }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        var state = new State();

        if (caster == null)
        {
            // Auto casted spell, perform instantly
            state.timer = 0f;
        }
        else
        {
            caster.Caster.StartCast(info.CastMode);
            // CastingTime 1 with a Chargetime modifier of 0.8 gives a 0.8-second timer, and a
            // negative modifier clamps to 0. A caster-less cast skips StartCast and fires on the
            // first update.
            state.timer = info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, elements));
        }

        int id = magicId;
        if (!network)
        {
            // Local casts pick an unused id, while network copies reuse the sender's magicId;
            // Dictionary.Add throws on an id already in use.
            id = MagicUtility.GetFreeStateId(currentStates);
        }

        currentStates.Add(id, state);
        IMagic.InvokationData data = new IMagic.InvokationData
        {
            magicId = id,
            network = network,
            mode = MagicContinueMode.AlwaysContinue,
        };
        return data;
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        state.timer -= data.dt;
        // Only the local instance fires, at the position passed in, and network copies rely on the
        // raw events instead.
        if (state.timer <= 0f && !data.network)
        {
            if (info.ReviveAll)
            {
                FireAll(caster, position);
            }
            else
            {
                Fire(caster, position);
            }
            return false;
        }
        // State is a struct, so the decremented timer must be stored back into the dictionary.
        currentStates[data.magicId] = state;
        return true;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        // attackIdVar is set before Fire or FireAll build their HitData from hitOptions, then
        // reset to 0 afterwards, so timed casts through DoUpdate use 0.
        hitOptions.attackIdVar = data.attackIdVar;
        if (info.ReviveAll)
        {
            FireAll(data.caster, data.position);
        }
        else
        {
            Fire(data.caster, data.position);
        }
        hitOptions.attackIdVar = 0;
    }

    public override void ReceiveRawEvent(byte[] data)
    {
        var temp = new float[2];
        var temp2 = data[0];
        // A header byte of 0 means fail and any other value means success; x and y follow in bytes
        // 1–8.
        var fail = temp2 == 0;
        Buffer.BlockCopy(data, 1, temp, 0, sizeof(float) * 2);
        WorldPosition pos = new WorldPosition(temp[0], temp[1]);
        CreateExplosion((Vector3)pos, fail);
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
}
