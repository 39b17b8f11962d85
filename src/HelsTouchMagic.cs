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

	private struct State
	{
		public float timer;
	}

	private HelsTouchMagic.MagicInfo info;

	private int attackId;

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
		int num = 3 + positions.Length * 2;
		byte[] array = new byte[4 * num];
		float[] array2 = new float[num];
		array2[0] = pos.x;
		array2[1] = pos.y;
		array2[2] = time;
		float num2 = 0f;
		int num3 = 3;
		int num4 = 0;
		while (num3 < num)
		{
			Vector2 vector = positions[num4];
			array2[num3] = vector.x;
			array2[num3 + 1] = vector.y;
			this.CreateExplosion((Vector3)(WorldPosition)vector, time, num2, modifier, false);
			num2 += this.info.TimeDiff;
			num3 += 2;
			num4++;
		}
		Buffer.BlockCopy(array2, 0, array, 0, 4 * num);
		this.SendRawEvent(array);
		Services.Factory.CreateQuickEffect(this.info.AdditionalEffect, pos, 1f, null);
	}

	private void Fire(ILogicModifier modifier, Vector3 pos)
	{
		if (MagicTouch.TouchesActive)
		{
			Services.Factory.CreateQuickEffect(this.info.FizzleEffect, pos, 1f, null);
			base.SendData(0, pos.x, pos.y);
			return;
		}
		float num = this.info.LastingTime * (float)modifier.MagicModifier(this.SpawnerObject, MagicModifierType.Duration, null);
		Rect levelBounds = Services.LevelManager.LevelBounds;
		float minDistance = this.info.MinDistance;
		float num3 = minDistance * minDistance;
		Vector2[] array = new Vector2[this.info.NumTouches];
		for (int i = 0; i < this.info.NumTouches; i++)
		{
			Vector2 vector = Vector2.zero;
			bool flag = true;
			while (flag)
			{
				vector.x = UnityEngine.Random.Range(levelBounds.xMin, levelBounds.xMax);
				vector.y = UnityEngine.Random.Range(levelBounds.yMin, levelBounds.yMax);
				bool flag2 = LevelHole.IsInHole(vector);
				if (!flag2)
				{
					for (int j = 0; j < i; j++)
					{
						if ((vector - array[j]).sqrMagnitude < num3)
						{
							flag2 = true;
							break;
						}
					}
				}
				if (!flag2)
				{
					flag = false;
				}
			}
			array[i] = vector;
		}
		this.CreateAndSendExplosion(modifier, pos, num, array);
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		HelsTouchMagic.State item = new HelsTouchMagic.State();
		caster.Caster.StartCast(this.info.CastMode);
		item.timer = this.info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(this.SpawnerObject, MagicModifierType.Chargetime, null));
		int num = magicId;
		if (!network)
		{
			num = MagicUtility.GetFreeStateId<HelsTouchMagic.State>(this.currentStates);
		}
		this.currentStates.Add(num, item);
		return new IMagic.InvokationData
		{
			magicId = num,
			network = network,
			mode = MagicContinueMode.AlwaysContinue
		};
	}

	public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
	{
		HelsTouchMagic.State value = this.currentStates[data.magicId];
		value.timer -= data.dt;
		if (value.timer <= 0f && !data.network)
		{
			this.Fire(caster.LogicModifier, caster.Position);
			return false;
		}
		this.currentStates[data.magicId] = value;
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
		int num = 3 + this.info.NumTouches * 2;
		float[] array = new float[num];
		Buffer.BlockCopy(data, 0, array, 0, 4 * num);
		float num2 = array[2];
		float num3 = 0f;
		for (int i = 3; i < num; i += 2)
		{
			Vector2 exploPos = new Vector2(array[i], array[i + 1]);
			this.CreateExplosion((Vector3)(WorldPosition)exploPos, num2, num3, DefaultLogicModifier.Global, true);
			num3 += this.info.TimeDiff;
		}
		WorldPosition worldPosition = new WorldPosition(array[0], array[1]);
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
		MagicUtility.ClearState<HelsTouchMagic.State>(ref this.currentStates, data.magicId);
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		MagicUtility.ClearState<HelsTouchMagic.State>(ref this.currentStates, data.magicId);
	}
}
