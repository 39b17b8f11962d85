/*
 * Charges for CastingTime and then blasts an area centred on the caster, hitting every entity in
 * Radius except the caster. DoInvoke and DoUpdate keep a per-cast timer keyed by state id, and
 * only local copies fire. Fire shows the effect, sends its x and y as a raw event for
 * ReceiveRawEvent to replay, and traces with TraceAreaLevelCollider using the global modifier
 * rather than the caster's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelbiteMagic : IMagic
{
	[Serializable]
	public class MagicInfo : SimpleCastMagic.MagicInfo
	{
		[SerializeField]
		private float _radius = 3;

		public float Radius
		{
			get
			{
				return _radius;
			}
		}
	}
	
	private struct State
	{
		public float timer;
	}

	private HelbiteMagic.MagicInfo info;

	private HitData.HitOptions hitOpts;

	private Dictionary<int, HelbiteMagic.State> currentStates = new Dictionary<int, HelbiteMagic.State>();

	private IEntity checkEntity;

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

	public HelbiteMagic(IMagicInfo magicInfo, HelbiteMagic.MagicInfo info) : base(magicInfo)
	{
		this.info = info;
		this.hitOpts = new HitData.HitOptions(false, 0);
		// Every hit carries the configured status.
		this.hitOpts.additionalStatus = info.Status;
		this.hitOpts.attackId = magicInfo.AttackId;
	}

	private void CreateExplosion(Vector3 exploPos)
	{
		Services.Factory.CreateQuickEffect(this.info.Effect, exploPos);
	}

	private void CreateAndSendExplosion(Vector3 pos)
	{
		// 9-byte packet: byte 0 stays 0 and x, y fill bytes 1 to 8 as two floats; ReceiveRawEvent
		// reads from the same offset.
		byte[] sentData = new byte[9];
		float[] values = new float[]{ pos.x , pos.y };
		Buffer.BlockCopy(values, 0, sentData, 1, 8);
        this.SendRawEvent(sentData);
        this.CreateExplosion(pos);
	}

	private bool HitEntityNotCaster(IEntity entity, HitData hit)
	{
		// The caster is skipped before DoHit runs; a hit counts only if the target did not ignore
		// it.
		return entity != this.checkEntity && entity.DoHit(this.checkEntity, hit).Mode != HitResult.HitMode.Ignored;
	}

	private void Fire(IEntity caster, Vector3 pos)
	{
		this.CreateAndSendExplosion(pos);
		List<QuickElement> attackData = this.info.GetAttackData(DefaultLogicModifier.Global);
		HitData hit = new HitData(DefaultLogicModifier.Global, pos, attackData, HitData.HitMode.Normal, 0f, this.hitOpts);
		// checkEntity must be set before the trace because the callback reads it.
		this.checkEntity = caster;
		MagicUtility.TraceAreaLevelCollider(this.info.Radius, pos, hit, new MagicUtility.OnHitEntityFunc(this.HitEntityNotCaster));
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		HelbiteMagic.State state = default(HelbiteMagic.State);
		caster.Caster.StartCast(this.info.CastMode);
		// CastingTime times the Chargetime modifier, clamped so it never goes below 0.
		state.timer = this.info.CastingTime * Mathf.Max(0f, (float)caster.LogicModifier.MagicModifier(this.SpawnerObject, MagicModifierType.Chargetime, elements));
		int stateId = magicId;
		if (!network)
		{
			stateId = MagicUtility.GetFreeStateId<HelbiteMagic.State>(this.currentStates);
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
		HelbiteMagic.State state = this.currentStates[data.magicId];
		state.timer -= data.dt;
		if (state.timer <= 0f && !data.network)
		{
			// The blast centres on where the caster stands when the timer runs out, not on the
			// click point.
			this.Fire(caster, (Vector3)caster.Position);
			return false;
		}
		this.currentStates[data.magicId] = state;
		return true;
	}

	public override void QuickInvoke(IMagic.QuickInvokationData data)
	{
		base.QuickInvoke(data);
		this.hitOpts.attackIdVar = data.attackIdVar;
		// Without a caster only the effect is shown and sent, with no damage.
		if (data.caster == null)
		{
			this.CreateAndSendExplosion(data.position);
		}
		else
		{
			this.Fire(data.caster, (Vector3)data.caster.Position);
		}
		this.hitOpts.attackIdVar = 0;
	}

	public override void ReceiveRawEvent(byte[] data)
	{
		float[] dst = new float[2];
		Buffer.BlockCopy(data, 1, dst, 0, 8);
		WorldPosition world = new WorldPosition(dst[0], dst[1]);
		this.CreateExplosion((Vector3)world);
	}

	public override void DoStop(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		MagicUtility.ClearState<HelbiteMagic.State>(ref this.currentStates, data.magicId);
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
		caster.Caster.StopCast();
		MagicUtility.ClearState<HelbiteMagic.State>(ref this.currentStates, data.magicId);
	}
}
