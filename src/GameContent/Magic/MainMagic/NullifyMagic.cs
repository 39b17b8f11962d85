/*
 * Implements a charged spell that, when its timer runs out, hits every BaseEntity in the scene
 * with a zero-damage Life hit in Nullifying mode and spawns an effect at the caster. DoInvoke
 * registers a per-cast timer in currentStates under a local or network-supplied id. DoUpdate
 * counts it down, and only the non-network instance fires. Firing broadcasts the position as a raw
 * event so peers replay the visual through ReceiveRawEvent, and DoStop or DoCancel end the cast
 * and drop its state.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;

public class NullifyMagic : IMagic
{
    [Serializable]
    public class MagicInfo
    {
        [SerializeField]
        private float _castingTime = 0.5f;

        [SerializeField]
        private int _castMode;

        [SerializeField]
        private InfoObject _nameInfo;

        [SerializeField]
        private BaseQuickEffect _effect;

        public float CastingTime { get { return _castingTime; } }
        public int CastMode { get { return _castMode; } }
        public InfoObject NameInfo { get { return _nameInfo; } }
        public BaseQuickEffect Effect { get { return _effect; } }
    }

    private struct State
    {
        public float timer;
    }

    private MagicInfo info;
    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    private HitData hitData;

    public NullifyMagic(IMagicInfo magicInfo, MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;

        var options = new HitData.HitOptions(false, 0, false);
        options.attackId = magicInfo.AttackId;

        // The Life element is combined at 0 damage into one shared hitData, which every Fire
        // reuses, changing only its Position.
        Element pushElement = Services.LogicData.Elements.GetElementForType(Elements.Life);
        List<QuickElement> el = Element.Combine(0f, pushElement, DefaultLogicModifier.Global);

        hitData = new HitData(
            DefaultLogicModifier.Global, Vector3.zero, el, HitData.HitMode.Nullifying, 0f,
            options);
    }

    private void CreateExplosion(Vector3 exploPos)
    {
        // This runs on the firing side and, through ReceiveRawEvent, on peers, so
        // MagicObject.KillAll(true) is called everywhere the explosion appears.
        MagicObject.KillAll(true);

        Services.Factory.CreateQuickEffect(info.Effect, exploPos, 1f, null);
    }

    private void CreateAndSendExplosion(Vector3 pos)
    {
        // The packet is 9 bytes: byte 0 stays 0, and bytes 1–8 hold x and y as two 4-byte floats;
        // z is not sent.
        byte[] data = new byte[1 + sizeof(float) * 2];
        var temp = new float[2];
        temp[0] = pos.x;
        temp[1] = pos.y;
        Buffer.BlockCopy(temp, 0, data, 1, sizeof(float) * 2);

        SendRawEvent(data);
        CreateExplosion(pos);
    }

    private void Fire(IEntity caster, Vector3 pos)
    {
        CreateAndSendExplosion(pos);

        hitData.Position = pos;

        // Every BaseEntity found in the scene is hit, the caster included, with no type or
        // distance filter.
        UnityEngine.Object[] entities = UnityEngine.Object.FindObjectsOfType(typeof(BaseEntity));

        foreach (BaseEntity baseEntity in entities)
        {
            IEntity entity = baseEntity.Entity;
            entity.DoHit(caster, hitData);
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

        caster.Caster.StartCast(info.CastMode);

        // Charge time is CastingTime scaled by the caster's Chargetime modifier, clamped at 0.
        // With CastingTime 0.5 and a modifier of 1.2, the timer starts at 0.6 seconds; a negative
        // modifier gives 0, so the spell fires on the first update.
        state.timer = info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, elements));

        int id = magicId;
        if (!network)
        {
            // Local casts pick an unused id, while network copies reuse the sender's magicId so
            // both sides key the same state; Dictionary.Add throws if that id is already present.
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
        // Network copies never fire here and only see the effect through ReceiveRawEvent;
        // returning false ends the cast.
        if (state.timer <= 0f && !data.network)
        {
            Fire(caster, (Vector3)caster.Position);
            return false;
        }
        // State is a struct, so the decremented timer must be written back or the countdown would
        // never advance.
        currentStates[data.magicId] = state;
        return true;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        // Without a caster, the supplied position is used instead of the caster's.
        Fire(data.caster, data.caster == null ? data.position :
            (Vector3)data.caster.Position);
    }

    public override void ReceiveRawEvent(byte[] data)
    {
        var temp = new float[2];
        // Skips the header byte and reads x and y from bytes 1–8, matching the layout written by
        // CreateAndSendExplosion.
        Buffer.BlockCopy(data, 1, temp, 0, sizeof(float) * 2);
        WorldPosition pos = new WorldPosition(temp[0], temp[1]);
        CreateExplosion((Vector3)pos);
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
