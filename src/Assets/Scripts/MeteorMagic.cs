/*
 * Casts a meteor after a charge time and drops it on a random networked entity. DoInvoke stores a
 * per-cast timer keyed by magic id, and DoUpdate counts it down. On the local side only, DoUpdate
 * then calls Fire, which picks the target and hands off to CreateAndSendExplosion. That method
 * sends the position and a random offset as a raw event, then the target's network id, and spawns
 * the meteor locally. Remote copies store the raw event and spawn their meteor when the id
 * arrives, so the two messages must arrive in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeteorMagic : IMagic
{
    private MagicInfo info;
    /// <summary>
    /// Filled by ReceiveRawEvent and read by RecieveNetworkId for the next remote meteor.
    /// </summary>
    private Vector3 nextTargetPos;
    private Vector2 nextTargetOffset;
    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    public MeteorMagic(IMagicInfo magicInfo, MagicInfo info) : base(magicInfo)
    {
        this.info = info;
    }

    #region Utility functions
    private void CreateMeteor(Vector3 exploPos, Vector2 offset, NetworkEntity target, bool network)
    {
        Services.Factory.CreateQuickEffect(info.CastEffect, exploPos, 1f, null);
        MagicMeteor meteor = (MagicMeteor)(UnityEngine.Object.Instantiate(info.MeteorPrefab));
        // The meteor starts 13 units above the target point, shifted by the offset in x and z.
        Vector3 off = new Vector3(offset.x, 13f, offset.y);
        if (target.Entity == null)
        {
            meteor.StartMeteor(exploPos + off, network);
        }
        else
        {
            IEntity ent = target.Entity;
            meteor.StartMeteor((Vector3)ent.Position + off, ent.GameObject, network);
            Services.Factory.CreateQuickEffect(info.TargetEffect, (Vector3)ent.Position, 1f, null);
        }
    }

    private void CreateAndSendExplosion(ILogicModifier modifier, Vector3 pos, NetworkEntity target)
    {
        int bufferSize = 4;
        // Four floats of 4 bytes each: position x and y, then offset x and y, 16 bytes in all.
        byte[] sendData = new byte[4 * bufferSize];
        float[] vals = new float[bufferSize];
        vals[0] = pos.x;
        vals[1] = pos.y;
        // Offset x falls in [-6, 6] and y in [-1, 1]; sending it gives remote copies the same
        // spawn offset.
        Vector2 offset = new Vector2(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(-1f, 1f));
        vals[2] = offset.x;
        vals[3] = offset.y;
        System.Buffer.BlockCopy(vals, 0, sendData, 0, 4 * bufferSize);
        SendRawEvent(sendData);
        if (target.Entity == null)
        {
            SendNetworkId(0, NetworkEntity.NullId);
        }
        else
        {
            SendNetworkId(0, target.Id);
        }
        CreateMeteor(pos, offset, target, false);
    }

    private void Fire(ILogicModifier modifier, Vector3 pos)
    {
        List<NetworkEntity> targetList = new List<NetworkEntity>();
        foreach (BaseEntity aliveUnit in BaseEntity.AllEntities())
        {
            IEntity entity = aliveUnit.Entity;
            NetworkEntity nentity = entity.NetworkEntity;
            if (nentity != null)
                targetList.Add(nentity);
        }

        // Used when no entity has a network entity; CreateMeteor falls back to the cast position
        // when the target has no Entity.
        NetworkEntity target = NetworkEntity.GetEntityForId(NetworkViewID.unassigned);

        if (targetList.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, targetList.Count);
            target = targetList[index];
        }
        CreateAndSendExplosion(modifier, pos, target);
    }
    #endregion

    #region Required functions
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get
        {
            return info.NameInfo;
        }
    }

    private struct State
    {
        public float timer;
    }

    public override IMagic.InvokationData DoInvoke(IEntity caster, UnityEngine.Vector3 position, List<Element> elements, bool network, int magicId)
    {
        State state = new State();
        caster.Caster.StartCast(info.CastMode);
        // Example: casting time 3 and a charge-time modifier of 0.5 give 1.5 s; negative modifiers
        // clamp to 0, so the meteor fires on the first update.
        state.timer = this.info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(this.SpawnerObject, MagicModifierType.Chargetime, null));
        int id = magicId;
        if (!network)
        {
            // Local casts pick their own free id; network casts keep the id they were given.
            id = MagicUtility.GetFreeStateId(this.currentStates);
        }
        currentStates.Add(id, state);
        return new IMagic.InvokationData()
        {
            magicId = id,
            network = network,
            mode = MagicContinueMode.AlwaysContinue
        };
    }

    public override bool DoUpdate(IEntity caster, UnityEngine.Vector3 position, IMagic.InvokationData data)
    {
        State state = this.currentStates[data.magicId];
        state.timer -= data.dt;
        // Network copies never fire here; their meteor comes from RecieveNetworkId. Returning
        // false ends the cast after firing.
        if (state.timer <= 0f && !data.network)
        {
            this.Fire(caster.LogicModifier, (Vector3)caster.Position);
            return false;
        }
        // State is a struct, so the decremented copy must be written back or the timer would never
        // advance.
        this.currentStates[data.magicId] = state;
        return true;
    }

    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);

        if (data.caster == null)
        {
            // Without a caster, the global modifier and the given position are used.
            this.Fire(DefaultLogicModifier.Global, data.position);
            return;
        }
        this.Fire(data.caster.LogicModifier, (Vector3)data.caster.Position);
    }

    public override void ReceiveRawEvent(byte[] data)
    {
        int bufferSize = 4;
        // Shorter payloads are ignored, leaving the previous target position and offset in place.
        if (data == null || data.Length < 4 * bufferSize)
        {
            return;
        }
        float[] vals = new float[bufferSize];
        System.Buffer.BlockCopy(data, 0, vals, 0, 4 * bufferSize);
        this.nextTargetOffset = new Vector2(vals[2], vals[3]);
        // Only the first two floats form the position, through WorldPosition.
        WorldPosition spawnPos = new WorldPosition(vals[0], vals[1]);
        this.nextTargetPos = (Vector3)spawnPos;
    }

    public override void RecieveNetworkId(int id, NetworkViewID viewId)
    {
        CreateMeteor(nextTargetPos, nextTargetOffset, NetworkEntity.GetEntityForId(viewId), true);
    }

    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        // Stop and cancel both end the cast and drop the timer for this id.
        MagicUtility.ClearState(ref this.currentStates, data.magicId);
    }

    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref this.currentStates, data.magicId);
    }
    #endregion



    [Serializable]
    public class MagicInfo
    {
        [SerializeField]
        private float _castingTime = 3f;
        public float CastingTime
        {
            get
            {
                return _castingTime;
            }
        }

        [SerializeField]
        private int _castMode;
        public int CastMode
        {
            get
            {
                return _castMode;
            }
        }

        [SerializeField]
        private MagicMeteor _meteorPrefab;
        public MagicMeteor MeteorPrefab
        {
            get
            {
                return _meteorPrefab;
            }
        }

        [SerializeField]
        private BaseQuickEffect _castEffect;
        public BaseQuickEffect CastEffect
        {
            get
            {
                return _castEffect;
            }
        }

        [SerializeField]
        private BaseQuickEffect _targetEffect;
        public BaseQuickEffect TargetEffect
        {
            get
            {
                return _targetEffect;
            }
        }

        [SerializeField]
        private InfoObject _nameInfo;
        public InfoObject NameInfo
        {
            get
            {
                return _nameInfo;
            }
        }
    }
}
