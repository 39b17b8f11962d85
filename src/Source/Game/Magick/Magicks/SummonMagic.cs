using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a Magick that summons an entity near the caster after a charge time
/// </summary>
public class SummonMagic : IMagic
{
    #region State struct
    private struct State
    {
        public float timer;
    }
    #endregion

    #region MagicInfo struct
    [Serializable]
    public class MagicInfo
    {
        #region Variables
        [SerializeField]
        float _direction;
        [SerializeField]
        int _castMode;
        [SerializeField]
        BaseEntity _enemyType;
        [SerializeField]
        BaseQuickEffect _summonEffect;
        [SerializeField]
        BaseQuickEffect _fizzleEffect;
        [SerializeField]
        InfoObject _nameInfo;
        [SerializeField]
        float _minDistance = 1.0f;
        [SerializeField]
        float _maxDistance = 3.0f;
        [SerializeField]
        float _castingTime = 3.0f;
        #endregion

        #region Properties
        /// <summary>
        /// The minimum distance from the caster to the summoned entity
        /// </summary>
        public float MinDistance
        {
            get { return _minDistance; }
        }
        /// <summary>
        /// The maximum distance from the caster to the summoned entity
        /// </summary>
        public float MaxDistance
        {
            get { return _maxDistance; }
        }
        /// <summary>
        /// The direction relative to the caster's facing in which to summon
        /// </summary>
        public float Direction
        {
            get { return _direction; }
        }
        /// <summary>
        /// The time it takes to cast the summoning
        /// </summary>
        public float CastingTime
        {
            get { return _castingTime; }
        }
        /// <summary>
        /// What cast mode to use
        /// </summary>
        public int CastMode
        {
            get { return _castMode; }
        }
        /// <summary>
        /// The entity that is summoned
        /// </summary>
        public BaseEntity EnemyType
        {
            get { return _enemyType; }
        }
        /// <summary>
        /// The effect shown on a successful summoning
        /// </summary>
        public BaseQuickEffect SummonEffect
        {
            get { return _summonEffect; }
        }
        /// <summary>
        /// The effect shown when the summoning fails
        /// </summary>
        public BaseQuickEffect FizzleEffect
        {
            get { return _fizzleEffect; }
        }
        /// <summary>
        /// The name info
        /// </summary>
        public InfoObject NameInfo
        {
            get { return _nameInfo; }
        }
        #endregion
    }
    #endregion

    #region Variables
    MagicInfo info;
    Dictionary<int, State> currentStates = new Dictionary<int, State>();
    #endregion
    public SummonMagic(IMagicInfo magicInfo, MagicInfo info) : base(magicInfo)
    {
        this.info = info;
    }

    #region Private methods
    /// <summary>
    /// Creates the summoned entity at the given position, or a fizzle effect if summoning is not possible
    /// </summary>
    /// <returns>True if the entity could be summoned</returns>
    private bool CreateEnemy(Vector3 exploPos, bool fizzled, bool network)
    {
        if (network && fizzled || EncounterArea.GetCurrentEncounter() != null && !EncounterArea.GetCurrentEncounter().CanSummonEntity)
        {
            Services.Factory.CreateQuickEffect(info.FizzleEffect, exploPos, 1.0f, null);
            return false;
        }
        Services.Factory.CreateQuickEffect(info.SummonEffect, exploPos, 1.0f, null);
        if (Services.NetworkManager.NetworkInUse && Services.NetworkManager.IsServer)
        {
            BaseEntity entity = (BaseEntity)Network.Instantiate(info.EnemyType, exploPos, Quaternion.identity, 4);
            EncounterArea encounter = EncounterArea.GetCurrentEncounter();
            if (encounter != null)
            {
                encounter.RegEntity(entity);
            }
        }
        else if (Services.NetworkManager.IsServerOrSingle)
        {
            BaseEntity entity = (BaseEntity)UnityEngine.Object.Instantiate(info.EnemyType, exploPos, Quaternion.identity);
            EncounterArea encounter = EncounterArea.GetCurrentEncounter();
            if (encounter != null)
            {
                encounter.RegEntity(entity);
            }
        }
        return true;
    }
    /// <summary>
    /// Summons at the given position and sends the result to the other players
    /// </summary>
    private void CreateAndSendExplosion(ILogicModifier modifier, Vector3 pos)
    {
        int count = 2;
        byte[] bytes = new byte[1 + 4 * count];
        float[] values = new float[count];
        values[0] = pos.x;
        values[1] = pos.y;
        bytes[0] = CreateEnemy(pos, false, false) ? (byte)1 : (byte)0;
        Buffer.BlockCopy(values, 0, bytes, 1, 4 * count);
        SendRawEvent(bytes);
    }
    /// <summary>
    /// Picks a random position around pos, on the side given by dir, and summons there
    /// </summary>
    private void Fire(ILogicModifier modifier, Vector3 pos, float dir)
    {
        Rect levelBounds = Services.LevelManager.LevelBounds;
        float distance = UnityEngine.Random.Range(info.MinDistance, info.MaxDistance);
        Vector2 offset = new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-0.35f, 0.35f));
        offset.Normalize();
        offset *= distance;
        //Summon on the side that the caster is facing
        if (Mathf.Abs(dir) > 0.01f)
        {
            if (dir < 0.0f && offset.x > 0.0f)
            {
                offset.x = -offset.x;
            }
            else if (dir > 0.0f && offset.x < 0.0f)
            {
                offset.x = -offset.x;
            }
        }
        offset.x += pos.x;
        offset.y += pos.y;
        offset.x = Mathf.Clamp(offset.x, levelBounds.xMin, levelBounds.xMax);
        offset.y = Mathf.Clamp(offset.y, levelBounds.yMin, levelBounds.yMax);
        WorldPosition wp = new WorldPosition(offset);
        CreateAndSendExplosion(modifier, (Vector3)wp);
    }
    #endregion

    #region Properties
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return info.NameInfo; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Called when the magick is invoked
    /// </summary>
    /// <returns>Invokation data</returns>
    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        State state = new State();
        caster.Caster.StartCast(info.CastMode);
        state.timer = info.CastingTime * Mathf.Max(0.0f, (float)caster.LogicModifier.MagicModifier(SpawnerObject, MagicModifierType.Chargetime, null));

        int id = magicId;
        if (!network)
        {
            id = MagicUtility.GetFreeStateId(currentStates);
        }
        currentStates.Add(id, state);
        return new IMagic.InvokationData()
        {
            magicId = id,
            network = network,
            mode = MagicContinueMode.AlwaysContinue
        };
    }
    /// <summary>
    /// Called every frame while magick is active
    /// </summary>
    /// <returns>Return true if you should continue</returns>
    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        state.timer -= data.dt;
        if (state.timer <= 0.0f && !data.network)
        {
            float dir = info.Direction;
            dir *= Mathf.Sign(((Component)caster.Graphics).transform.localScale.x);
            Fire(caster.LogicModifier, (Vector3)caster.Position, dir);
            return false;
        }
        currentStates[data.magicId] = state;
        return true;
    }
    /// <summary>
    /// Called when there's a quick invokation
    /// </summary>
    /// <param name="data">The quick invokation data</param>
    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        if (data.caster == null)
        {
            Fire(DefaultLogicModifier.Global, data.position, 0.0f);
        }
        else
        {
            float dir = info.Direction;
            dir *= Mathf.Sign(((Component)data.caster.Graphics).transform.localScale.x);
            Fire(data.caster.LogicModifier, (Vector3)data.caster.Position, dir);
        }
    }
    /// <summary>
    /// Called when we receive a raw network event
    /// </summary>
    /// <param name="data">The success flag followed by the summon position</param>
    public override void ReceiveRawEvent(byte[] data)
    {
        int count = 2;
        float[] values = new float[count];
        Buffer.BlockCopy(data, 1, values, 0, 4 * count);
        WorldPosition wp = new WorldPosition(values[0], values[1]);
        CreateEnemy((Vector3)wp, data[0] == 0, true);
    }
    /// <summary>
    /// Called when a magick stops
    /// </summary>
    public override void DoStop(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
    /// <summary>
    /// Called when a magick is canceled
    /// </summary>
    public override void DoCancel(IEntity caster, IMagic.InvokationData data)
    {
        caster.Caster.StopCast();
        MagicUtility.ClearState(ref currentStates, data.magicId);
    }
    #endregion
}
