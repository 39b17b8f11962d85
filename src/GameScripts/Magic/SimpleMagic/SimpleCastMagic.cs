/*
 * Casts a timed spell that, after a charge time, plays a configured effect and hits either the
 * caster or a familiar with fixed element damage and status flags. MagicInfo holds the serialized
 * settings and turns the per-element damage table into a damage list, which the constructor builds
 * once. DoInvoke records a countdown per magic id, DoUpdate runs it down and calls Fire, and
 * DoStop or DoCancel drop the entry. Effect positions reach other peers as a 9-byte raw event that
 * ReceiveRawEvent replays as the same effect.
 */
using System;

using UnityEngine;
using System.Collections.Generic;


[Serializable]
public class SimpleCastMagic : IMagic
{
    struct State
    {
        public float timer;
    }

    public enum Target
    {
        Self,
        Familiar
    }

    [Serializable]
    public class MagicInfo
    {
        [Serializable]
        public class AttackData
        {
            [SerializeField]
            Elements _element;
            [SerializeField]
            float _damage = 10f;

            public Elements Element { get { return _element; } }
            public float Damage { get { return _damage; } }
        }

        [SerializeField]
        AttackData[] _elementDamage;
        [SerializeField]
        StatusConditions[] _statusInflict;
        [SerializeField]
        BaseQuickEffect _effect;
        [SerializeField]
        float _castingTime = 1f;
        [SerializeField]
        int _castMode;
        [SerializeField]
        Target _target;
        [SerializeField]
        InfoObject _nameInfo;

        public List<QuickElement> GetAttackData(ILogicModifier modifier)
        {
            // With no entries the result is zero Physical damage; HasAttackData lets Fire skip the
            // hit in that case.
            if (_elementDamage.Length == 0)
            {
                Element element = Services.LogicData.Elements.GetElementForType(Elements.Physical);
                return Element.Combine(0f, element, modifier);
            }

            List<global::Element> elements = new List<global::Element>(_elementDamage.Length);
            List<float> damData = new List<float>(_elementDamage.Length);

            ElementOwner owner = Services.LogicData.Elements;
            foreach (AttackData aD in _elementDamage)
            {
                global::Element element = owner.GetElementForType(aD.Element);
                elements.Add(element);
                // Each entry becomes a multiple of the element's base damage: Damage 10 on an
                // element with BaseDamage 5 gives 2. Both lists keep the same order, so index i of
                // one matches index i of the other.
                damData.Add(aD.Damage / element.BaseDamage);
            }

            return Element.Combine(damData, elements, modifier);
        }

        public bool HasAttackData { get { return _elementDamage.Length != 0; } }

        public StatusConditions Status
        {
            get
            {
                StatusConditions result = StatusConditions.None;
                // ORs every configured flag into one value; an empty array gives None.
                foreach (StatusConditions cond in _statusInflict)
                {
                    result |= cond;
                }

                return result;
            }
        }

        public StatusConditions[] AllStatuses()
        {
            return _statusInflict;
        }

        public BaseQuickEffect Effect { get { return _effect; } }
        public float CastingTime { get { return _castingTime; } }

        public int CastMode { get { return _castMode; } }
        public Target Target { get { return _target; } }

        public InfoObject NameInfo { get { return _nameInfo; } }
    }

    MagicInfo info;
    HitData.HitOptions hitOpts;
    List<QuickElement> damage;

    Dictionary<int, State> currentStates = new Dictionary<int, State>();

    public SimpleCastMagic(IMagicInfo magicInfo, MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;
        // Computed once against the global modifier, so caster modifiers never change it.
        damage = info.GetAttackData(DefaultLogicModifier.Global);

        hitOpts = new HitData.HitOptions(false, 0, false);
        // The configured status flags ride on every hit through the shared options.
        hitOpts.additionalStatus = info.Status;
        hitOpts.attackId = (int)magicInfo.AttackId;   
    }

    void CreateExplosion(Vector3 exploPos)
    {
        Services.Factory.CreateQuickEffect(info.Effect, exploPos, 1f);
    }

    void CreateAndSendExplosion(Vector3 pos)
    {
        // Same layout ReceiveRawEvent reads: byte 0 not written, bytes 1 to 8 hold x and y as
        // floats; z is dropped.
        byte[] data = new byte[9];
        float[] floats = new float[2] { pos.x, pos.y };
        System.Buffer.BlockCopy(floats, 0, data, 1, 8);
        base.SendRawEvent(data);
        CreateExplosion(pos);
    }

    void Fire(IEntity caster, Vector3 pos)
    {
        HitData hit = new HitData(DefaultLogicModifier.Global, Vector3.zero, damage, HitData.HitMode.Spell, 0f, hitOpts);
        // The hit position is fixed to pos here, before the familiar search can move pos.
        hit.Position = pos;

        IEntity target = caster;

        // The first Familiar found in AllEntities becomes the target and the effect moves to its
        // graphics position; if none exists the caster is hit at its own position.
        if (info.Target == SimpleCastMagic.Target.Familiar)
        {
            foreach (BaseEntity ent in BaseEntity.AllEntities())
            {
                IEntity enemy = ent.Entity;
                if (enemy.Type == EntityType.Familiar)
                {
                    target = enemy;
                    pos = enemy.Graphics.transform.position;
                    break;
                }
            }
        }

        CreateAndSendExplosion(pos);
        // A spell with neither damage entries nor statuses only shows its effect, skipping the
        // zero-damage Physical hit that GetAttackData returns for an empty table.
        if (info.HasAttackData || info.AllStatuses().Length > 0)
        {
            target.DoHit(caster, hit);
        }
    }


    #region IMagic Members

    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override global::InfoObject NameInfo
    {
        get { return info.NameInfo; }
    }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<global::Element> elements, bool network, int magicId)
    {
        State state = new State();

        caster.Caster.StartCast(info.CastMode);

        // Example: CastingTime 2 with a charge-time modifier of 0.5 gives a 1 second charge; a
        // negative modifier is clamped to 0.
        state.timer = info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(base.SpawnerObject, MagicModifierType.Chargetime, elements));

        if (!network)
        {
            // Local casts take an unused id, networked ones keep the sender's; Dictionary.Add
            // throws on a duplicate id.
            magicId = MagicUtility.GetFreeStateId(currentStates);
        }

        currentStates.Add(magicId, state);

        return new IMagic.InvokationData()
        {
            magicId = magicId,
            network = network,
            mode = MagicContinueMode.AlwaysContinue
        };
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        // State is a struct, so the decremented copy is stored back below; the firing branch skips
        // that because the cast is ending.
        State state = currentStates[data.magicId];

        state.timer -= data.dt;
        if (state.timer <= 0f)
        {
            if (!data.network)
            {
                Fire(caster, caster.Position);

                // Returning false ends the cast; networked instances never fire here and stay
                // active.
                return false;
            }
        }

        currentStates[data.magicId] = state;

        return true;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);

        // The variant only affects this Fire call and is restored to 0, so later hits from
        // DoUpdate use 0.
        hitOpts.attackIdVar = data.attackIdVar;

        if (data.caster == null)
        {
            CreateAndSendExplosion(data.position);
        }
        else
        {
            Fire(data.caster, data.caster.Position);
        }

        hitOpts.attackIdVar = 0;
    }

    public override void ReceiveRawEvent(byte[] data)
    {
        float[] floats = new float[2];
        System.Buffer.BlockCopy(data, 1, floats, 0, 8);
        WorldPosition point = new WorldPosition(floats[0], floats[1]);

        CreateExplosion(point);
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
    #endregion
}
