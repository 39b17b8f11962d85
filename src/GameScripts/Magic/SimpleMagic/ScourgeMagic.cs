/*
 * Casts a timed spell that, once its charge timer runs out, plays an effect at the caster and
 * strikes every entity whose type differs from the caster's with one randomly chosen element of
 * the configured damage. DoInvoke stores a per-cast timer keyed by magic id, DoUpdate counts it
 * down and calls Fire, and DoStop or DoCancel remove the entry. Explosion positions reach other
 * peers as a 9-byte raw event that ReceiveRawEvent turns back into the same visual effect. Its
 * settings are the SimpleCastMagic settings, with nothing added.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



[Serializable]
public class ScourgeMagic : IMagic
{
    [Serializable]
    public class MagicInfo : SimpleCastMagic.MagicInfo
    {
        public MagicInfo()
        {
            
        }
    }

    /// <summary>
    /// Per-cast data kept in currentStates; as a struct it is copied out of the dictionary and must
    /// be written back after changes.
    /// </summary>
    struct State
    {
        public float timer;
    }

    MagicInfo info;
    Dictionary<int, State> currentStates = new Dictionary<int, State>();
    HitData.HitOptions hitOpts;
    /// <summary>
    /// Damage entries built once from the configured attack data with the global modifier; Fire
    /// picks one of them for each target.
    /// </summary>
    List<QuickElement> hitElements;

    public ScourgeMagic(IMagicInfo magicInfo, MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;

        // Shared by every hit this spell makes; attackIdVar is changed only for the span of
        // QuickInvoke.
        hitOpts = new HitData.HitOptions(false, 0, false);
        hitOpts.attackId = (int)SpawnerObject.AttackId;
        hitElements = info.GetAttackData(DefaultLogicModifier.Global);
    }

    void CreateExplosion(Vector3 exploPos)
    {
        Services.Factory.CreateQuickEffect(info.Effect, exploPos, 1f);
    }

    void CreateAndSendExplosion(Vector3 pos)
    {
        // Packet layout: byte 0 is not written here, and bytes 1 to 8 hold x then y as two 4-byte
        // floats. ReceiveRawEvent reads the same offsets, so both sides must change together; z is
        // not sent.
        byte[] data = new byte[9];
        float[] floats = new float[2] { pos.x, pos.y };
        System.Buffer.BlockCopy(floats, 0, data, 1, 8);
        base.SendRawEvent(data);
        CreateExplosion(pos);
    }

    void Fire(IEntity caster, Vector3 pos)
    {
        CreateAndSendExplosion(pos);

        // A null caster is treated as Dummy, so every entity that is not a Dummy is hit.
        EntityType casterType = caster != null ? caster.Type : EntityType.Dummy;
        
        foreach (BaseEntity ent in BaseEntity.AllEntities())
        {
            IEntity enemy = ent.Entity;
            if (enemy.Type != casterType)
            {
                // Random.Range with ints excludes the upper bound, so any index from 0 to Count-1
                // can come up; with three entries each target independently gets one of them at a
                // one-in-three chance.
                QuickElement element = hitElements[UnityEngine.Random.Range(0, hitElements.Count)];
                List<QuickElement> damage = new List<QuickElement>();
                damage.Add(element);

                HitData hit = new HitData(DefaultLogicModifier.Global, enemy.Position, damage, HitData.HitMode.Spell, 0f, hitOpts);
                enemy.DoHit(caster, hit);
            }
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

        // Example: CastingTime 1 and a charge-time modifier of 1.5 give a 1.5 second charge; a
        // negative modifier is clamped to 0, so the spell fires on the first update.
        state.timer = info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(base.SpawnerObject, MagicModifierType.Chargetime, elements));

        if (!network)
        {
            // Local casts take an unused id; networked casts keep the sender's id so both sides
            // refer to the same state. Dictionary.Add throws if that id is already present.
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
        State state = currentStates[data.magicId];

        // Returning false right after firing ends the cast; for a networked instance nothing fires
        // here and true keeps being returned.
        state.timer -= data.dt;
        if (state.timer <= 0f)
        {
            if (!data.network)
            {
                Fire(caster, caster.Position);

                return false;
            }
        }

        currentStates[data.magicId] = state;

        return true;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);

        // The variant applies only to hits made by this Fire call and is reset to 0 afterwards, so
        // timed casts from DoUpdate use 0.
        hitOpts.attackIdVar = data.attackIdVar;

        // Without a caster there is nobody to attack from, so only the effect is played and
        // broadcast.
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
