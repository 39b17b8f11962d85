/*
 * Runs a spell that, after a charge period, scatters a fixed number of staggered touch explosions
 * at random points inside the level bounds, or only fizzles while touches are still active.
 * DoInvoke stores a per-cast charge timer in currentStates under a state id. DoUpdate counts that
 * timer down and calls Fire on the local side, while QuickInvoke fires at once. Fire picks the
 * points, and CreateAndSendExplosion spawns them locally and packs the same numbers into a raw
 * byte event. ReceiveRawEvent unpacks that event on peers into matching touches, and a fizzle
 * reaches peers as a short data message that ReceiveData turns into the fizzle effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelsTouchMagic : IMagic
{
	[Serializable]
	public class MagicInfo
	{
		[SerializeField]
		private float _lastingTime = 3f;

		[SerializeField]
		private float _timeDiff = 0.16666f;

		[SerializeField]
		private int _numTouches = 5;

		[SerializeField]
		private float _minDistance = 0.5f;

		[SerializeField]
		private float _castingTime = 3f;

		[SerializeField]
		private int _castMode;

		[SerializeField]
		private MagicTouch _touchPrefab;

		[SerializeField]
		private BaseQuickEffect _additionalEffect;

		[SerializeField]
		private BaseQuickEffect _fizzleEffect;

		[SerializeField]
		private InfoObject _nameInfo;

		public float LastingTime
		{
			get
			{
				return this._lastingTime;
			}
		}

		public float TimeDiff
		{
			get
			{
				return this._timeDiff;
			}
		}

		public int NumTouches
		{
			get
			{
				return this._numTouches;
			}
		}

		public float MinDistance
		{
			get
			{
				return this._minDistance;
			}
		}

		public float CastingTime
		{
			get
			{
				return this._castingTime;
			}
		}

		public int CastMode
		{
			get
			{
				return this._castMode;
			}
		}

		public MagicTouch TouchPrefab
		{
			get
			{
				return this._touchPrefab;
			}
		}

		public BaseQuickEffect AdditionalEffect
		{
			get
			{
				return this._additionalEffect;
			}
		}

		public BaseQuickEffect FizzleEffect
		{
			get
			{
				return this._fizzleEffect;
			}
		}

		public InfoObject NameInfo
		{
			get
			{
				return this._nameInfo;
			}
		}
	}

	/// <summary>
	/// Per-cast data kept in currentStates under the magic id; only the remaining charge time.
	/// </summary>
	private struct State
	{
		public float timer;
	}

	private HelsTouchMagic.MagicInfo info;

	private int attackId;

	/// <summary>
	/// Non-zero only while QuickInvoke runs, so touches created then carry the caller's variant; it
	/// is reset to 0 afterwards.
	/// </summary>
	private byte attackIdVar;

	private Dictionary<int, HelsTouchMagic.State> currentStates = new Dictionary<int, HelsTouchMagic.State>();

	public override bool CanSwitchElements
	{
		get
		{
			return false;
		}
	}

	public override InfoObject NameInfo
	{
		get
		{
			return this.info.NameInfo;
		}
	}

	public HelsTouchMagic(IMagicInfo magicInfo, HelsTouchMagic.MagicInfo info) : base(magicInfo)
	{
		this.info = info;
		this.attackId = magicInfo.AttackId;
	}

	private void CreateExplosion(Vector3 exploPos, float time, float timeOff, ILogicModifier modifier, bool network)
	{
		MagicTouch.Create(this.info.TouchPrefab, exploPos, time, timeOff, modifier, this.attackId, this.attackIdVar, network);
	}

	private void CreateAndSendExplosion(ILogicModifier modifier, Vector3 pos, float time, Vector2[] positions)
	{
		// Packet layout is caster x, caster y, lasting time, then one x,y pair per touch; five
		// touches give 13 floats, which is 52 bytes.
		int floatCount = 3 + positions.Length * 2;
		byte[] sentData = new byte[4 * floatCount];
		float[] values = new float[floatCount];
		values[0] = pos.x;
		values[1] = pos.y;
		values[2] = time;
		float timeOffset = 0f;
		int valueIndex = 3;
		int touchIndex = 0;
		while (valueIndex < floatCount)
		{
			Vector2 touchPos = positions[touchIndex];
			values[valueIndex] = touchPos.x;
			values[valueIndex + 1] = touchPos.y;
			// Local touches are created with network false; peers create their own from the raw
			// event sent below.
			this.CreateExplosion((Vector3)(WorldPosition)touchPos, time, timeOffset, modifier, false);
			timeOffset += this.info.TimeDiff;
			valueIndex += 2;
			touchIndex++;
		}
		// Copies the raw float bytes; ReceiveRawEvent reverses this with the same layout, so both
		// sides must use the same NumTouches.
		Buffer.BlockCopy(values, 0, sentData, 0, 4 * floatCount);
		this.SendRawEvent(sentData);
		Services.Factory.CreateQuickEffect(this.info.AdditionalEffect, pos, 1f, null);
	}

	private void Fire(ILogicModifier modifier, Vector3 pos)
	{
		// While touches are active a new cast only plays the fizzle locally and sends its
		// position, which peers show through ReceiveData.
		if (MagicTouch.TouchesActive)
		{
			Services.Factory.CreateQuickEffect(this.info.FizzleEffect, pos, 1f, null);
			base.SendData(0, pos.x, pos.y);
			return;
		}
		// The duration modifier scales the lasting time, e.g. 3 s times 1.5 gives 4.5 s.
		float lastingTime = this.info.LastingTime * (float)modifier.MagicModifier(this.SpawnerObject, MagicModifierType.Duration, null);
		Rect levelBounds = Services.LevelManager.LevelBounds;
		float minDistance = this.info.MinDistance;
		float minDistanceSq = minDistance * minDistance;
		Vector2[] touchPositions = new Vector2[this.info.NumTouches];
		for (int i = 0; i < this.info.NumTouches; i++)
		{
			Vector2 touchPos = Vector2.zero;
			bool searching = true;
			// Keeps drawing random points until one lies outside every hole and at least
			// MinDistance from all points already chosen for this cast.
			while (searching)
			{
				touchPos.x = UnityEngine.Random.Range(levelBounds.xMin, levelBounds.xMax);
				touchPos.y = UnityEngine.Random.Range(levelBounds.yMin, levelBounds.yMax);
				bool rejected = LevelHole.IsInHole(touchPos);
				if (!rejected)
				{
					for (int j = 0; j < i; j++)
					{
						if ((touchPos - touchPositions[j]).sqrMagnitude < minDistanceSq)
						{
							rejected = true;
							break;
						}
					}
				}
				if (!rejected)
				{
					searching = false;
				}
			}
			touchPositions[i] = touchPos;
		}
		this.CreateAndSendExplosion(modifier, pos, lastingTime, touchPositions);
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		HelsTouchMagic.State state = new HelsTouchMagic.State();
		caster.Caster.StartCast(this.info.CastMode);
		// Charge time uses the modifier clamped at 0, e.g. 3 s times 0.5 gives 1.5 s; a negative
		// modifier gives 0, so the spell fires on the first update.
		state.timer = this.info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(this.SpawnerObject, MagicModifierType.Chargetime, null));
		int stateId = magicId;
		// Local casts take a free id, while networked casts reuse the id they were given so both
		// sides key the same state.
		if (!network)
		{
			stateId = MagicUtility.GetFreeStateId<HelsTouchMagic.State>(this.currentStates);
		}
		this.currentStates.Add(stateId, state);
		return new IMagic.InvokationData
		{
			magicId = stateId,
			network = network,
			mode = MagicContinueMode.AlwaysContinue
		};
	}

	public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
	{
		HelsTouchMagic.State state = this.currentStates[data.magicId];
		state.timer -= data.dt;
		// Networked copies only count down and never fire; their touches come from the raw event.
		// Returning false ends the cast, so the state is not written back.
		if (state.timer <= 0f && !data.network)
		{
			this.Fire(caster.LogicModifier, caster.Position);
			return false;
		}
		// State is a struct, so the decremented copy must be stored again or the timer would never
		// advance.
		this.currentStates[data.magicId] = state;
		return true;
	}

	public override void QuickInvoke(IMagic.QuickInvokationData data)
	{
		base.QuickInvoke(data);
		this.attackIdVar = data.attackIdVar;
		if (data.caster == null)
		{
			this.Fire(DefaultLogicModifier.Global, data.position);
		}
		else
		{
			this.Fire(data.caster.LogicModifier, data.caster.Position);
		}
		this.attackIdVar = 0;
	}

	public override void ReceiveRawEvent(byte[] data)
	{
		// The float count comes from the local NumTouches, not from the length of the received
		// data.
		int floatCount = 3 + this.info.NumTouches * 2;
		float[] values = new float[floatCount];
		Buffer.BlockCopy(data, 0, values, 0, 4 * floatCount);
		float time = values[2];
		float timeOffset = 0f;
		for (int i = 3; i < floatCount; i += 2)
		{
			Vector2 exploPos = new Vector2(values[i], values[i + 1]);
			this.CreateExplosion((Vector3)(WorldPosition)exploPos, time, timeOffset, DefaultLogicModifier.Global, true);
			timeOffset += this.info.TimeDiff;
		}
		WorldPosition worldPosition = new WorldPosition(values[0], values[1]);
		Services.Factory.CreateQuickEffect(this.info.AdditionalEffect, worldPosition, 1f, null);
	}

	public override void ReceiveData(int id, float data1, float data2)
	{
		WorldPosition worldPosition = new WorldPosition(data1, data2);
		Services.Factory.CreateQuickEffect(this.info.FizzleEffect, worldPosition, 1f, null);
	}

	public override void DoStop(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		// Stop and cancel both end the cast pose and free this cast's state id.
		MagicUtility.ClearState<HelsTouchMagic.State>(ref this.currentStates, data.magicId);
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		MagicUtility.ClearState<HelsTouchMagic.State>(ref this.currentStates, data.magicId);
	}
}
