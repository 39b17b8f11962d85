/*
 * Implements a charged weather spell: DoInvoke starts the cast and stores a charge timer under a
 * magic id, and DoUpdate counts it down. When a locally started cast finishes, Fire scales the
 * lasting time by the duration modifier, sends position and time as a raw event and spawns the
 * weather object locally. ReceiveRawEvent rebuilds that spawn on other peers, and QuickInvoke
 * skips charging. DoStop and DoCancel both stop the cast and clear the stored state.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class WeatherMagic : IMagic
{
    [Serializable]
    public class MagicInfo
    {
        [SerializeField]
        private int _castMode;
        [SerializeField]
        private float _lastingTime = 20.0f;
        [SerializeField]
        private float _castingTime = 3.0f;
        [SerializeField]
        private SoundClip _castSound;
        [SerializeField]
        private MagicWeatherObject _weatherPrefab;
        [SerializeField]
        private InfoObject _nameInfo;

        public float LastingTime { get { return _lastingTime; } }
        public float CastingTime { get { return _castingTime; } }

        public int CastMode { get { return _castMode; } }
        public SoundClip CastSound { get { return _castSound; } }

        public MagicWeatherObject WeatherPrefab { get { return _weatherPrefab; } }

        public InfoObject NameInfo { get { return _nameInfo; } }
    }

    /// <summary>
    /// Stored in the dictionary by value, so DoUpdate must write each changed copy back.
    /// </summary>
    private struct State
    {
        public float timer;
    }

    private Dictionary<int, State> currentStates = new Dictionary<int, State>();

    private MagicInfo info;

    public WeatherMagic(IMagicInfo magicInfo, WeatherMagic.MagicInfo info)
        : base(magicInfo)
    {
        this.info = info;
    }

    private void CreateExplosion(Vector3 exploPos, float time, byte attackIdVar, bool network)
    {
        if (info.CastSound != null)
            Services.SoundManager.PlayPositionedSound(info.CastSound, exploPos);

        MagicWeatherObject.Create(info.WeatherPrefab, exploPos, SpawnerObject.AttackId, attackIdVar, time, network);
    }

    private void CreateAndSendExplosion(Vector3 pos, float time, byte attackIdVar)
    {
        // The payload is three floats packed back to back (x, y, lasting time), 12 bytes; z is not
        // sent. ReceiveRawEvent reads the same layout.
        byte[] data = new byte[3 * sizeof(float)];
        float[] floats = new float[] { pos.x, pos.y, time };
        Buffer.BlockCopy(floats, 0, data, 0, 3 * sizeof(float));

        SendRawEvent(data);

        // The local spawn passes network false; ReceiveRawEvent passes true for the copy it builds
        // from the event.
        CreateExplosion(pos, time, attackIdVar, false);
    }

    private void Fire(ILogicModifier modifier, Vector3 pos, byte attackIdVar)
    {
        CreateAndSendExplosion(pos, info.LastingTime * (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Duration, null), attackIdVar);
    }

    public override bool CanSwitchElements { get { return false; } }
    public override InfoObject NameInfo { get { return info.NameInfo; } }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        State state = new State();
        caster.Caster.StartCast(info.CastMode);
        // The charge time is CastingTime times the charge modifier, floored at zero; e.g. 3 s with
        // a modifier of 0.5 gives 1.5 s.
        state.timer = info.CastingTime * Mathf.Max(0, (float)caster.LogicModifier.MagicModifier(SpawnerObject,
            MagicModifierType.Chargetime, null));
        int id = magicId;
        // Local casts take a free id, while networked casts keep the incoming magicId.
        // Dictionary.Add throws if that id is already stored.
        if (!network)
            id = MagicUtility.GetFreeStateId<State>(currentStates);
        currentStates.Add(id, state);

        return new IMagic.InvokationData() { magicId = id, network = network, mode = MagicContinueMode.AlwaysContinue };
    }

    public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
    {
        State state = currentStates[data.magicId];
        state.timer -= data.dt;
        // Only a non-network cast fires, and its weather appears at the caster's current position;
        // a networked copy keeps counting and gets its weather through the raw event.
        if (state.timer <= 0.0f && !data.network)
        {
            Fire(caster.LogicModifier, caster.Position, 0);
            return false;
        }
        currentStates[data.magicId] = state;
        return true;
    }
    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        // Without a caster, the unmodified lasting time is used at the given position; with a
        // caster, Fire applies the duration modifier at the caster's position.
        if (data.caster == null)         CreateAndSendExplosion(data.position, info.LastingTime, data.attackIdVar);        else            Fire(data.caster.LogicModifier, data.caster.Position, data.attackIdVar);    }

    public override void ReceiveRawEvent(byte[] data)
    {
        float[] floats = new float[3];
        Buffer.BlockCopy(data, 0, floats, 0, 3 * sizeof(float));
        // Built from the sent x and y only; attackIdVar is always 0 on this path.
        WorldPosition pos = new WorldPosition(floats[0], floats[1]);

        CreateExplosion(pos, floats[2], 0, true);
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
