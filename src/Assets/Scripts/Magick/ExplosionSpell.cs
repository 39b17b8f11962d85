/*
 * Deals an instant area explosion and shows matching element effects. DoInvoke and both DoExplode
 * overloads trace entities inside realRadius and hit each one except the entity passed as caster.
 * They then spawn one effect per element and can send position, size flag and elements as a raw
 * event, which ReceiveRawEvent replays as effects only. ScaledInvoke sets realRadius and
 * realDamage before invoking, and DoInvoke restores the base values afterwards, so scaling lasts
 * for one explosion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ExplosionSpell : IMagic
{
	[Serializable]
	public class SpellInfo
	{
		[SerializeField]
		private float _baseDamage = 1f;

		[SerializeField]
		private float _baseRadius = 2f;

		[SerializeField]
		private float _radiusForBigExplosion = 3f;

		public float BaseDamage
		{
			get
			{
				return this._baseDamage;
			}
		}

		public float BaseRadius
		{
			get
			{
				return this._baseRadius;
			}
		}

		/// <summary>
		/// The big effect starts at the threshold; with the defaults a radius of 2 is small and 3
		/// is big.
		/// </summary>
		public bool UseBigExplosion(float radius)
		{
			return radius >= this._radiusForBigExplosion;
		}
	}

	private ExplosionSpell.SpellInfo spellInfo;

	private float realRadius = 1f;

	private float realDamage = 1f;

	/// <summary>
	/// Set at construction; makes non-physical elements use their mine effect whatever the size.
	/// </summary>
	private bool mineExplosion;

	private bool doDamage = true;

	/// <summary>
	/// Set only while DoExplode traces, and passed to DoHit as the attacker.
	/// </summary>
	private IEntity ignoreEntity;

	private HitData.HitOptions hitOpts = new HitData.HitOptions(true, 0);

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
			return null;
		}
	}

	public ExplosionSpell(IMagicInfo magicInfo, ExplosionSpell.SpellInfo info, bool mineExplosion = false) : base(magicInfo)
	{
		this.spellInfo = info;
		if (magicInfo != null)
		{
			this.hitOpts.attackId = magicInfo.AttackId;
		}
		this.realRadius = info.BaseRadius;
		this.realDamage = info.BaseDamage;
		this.mineExplosion = mineExplosion;
	}

	/// <summary>
	/// Physical always uses the single physical prefab; for other elements mine takes precedence
	/// over big, and an element with no effect group gets no effect.
	/// </summary>
	private static BaseQuickEffect GetEffectForType(Elements type, bool useMine, bool useBig)
	{
		if (type == Elements.Physical)
		{
			return Services.PrefabManager.PhysicalExplosion;
		}
		PrefabManager.EffectGroup effectsForElement = MagicUtility.GetEffectsForElement(type);
		if (effectsForElement != null)
		{
			if (useMine)
			{
				return effectsForElement.MineExplosion;
			}
			if (useBig)
			{
				return effectsForElement.ProjectileExplosionBig;
			}
			return effectsForElement.ProjectileExplosion;
		}
		return null;
	}

	private bool HitEntity(IEntity entity, HitData hit)
	{
		if (entity != this.ignoreEntity)
		{
			entity.DoHit(this.ignoreEntity, hit);
		}
		// Returns true for every entity, including the skipped one.
		return true;
	}

	public void CreateEffects(Vector3 position, List<QuickElement> elements, bool usebig)
	{
		foreach (QuickElement current in elements)
		{
			BaseQuickEffect effectForType = ExplosionSpell.GetEffectForType(current.ElementType, this.mineExplosion, usebig);
			if (effectForType != null)
			{
				// Scale grows with element count as 0.5 + count * 0.5, so a count of 1 gives 1.0
				// and 3 gives 2.0.
				Services.Factory.CreateQuickEffect(effectForType, position, 0.5f + (float)current.Count * 0.5f, null);
			}
		}
	}

	/// <summary>
	/// Reads the layout SendExplode writes: floats x, y, z, a bool for the big flag, then the
	/// element list.
	/// </summary>
	public override void ReceiveRawEvent(byte[] data)
	{
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			using (BinaryReader binaryReader = new BinaryReader(memoryStream))
			{
				Vector3 position = Vector3.zero;
				position.x = binaryReader.ReadSingle();
				position.y = binaryReader.ReadSingle();
				position.z = binaryReader.ReadSingle();
				bool usebig = binaryReader.ReadBoolean();
				List<QuickElement> elements = QuickElement.DeserializeList(binaryReader);
				this.CreateEffects(position, elements, usebig);
			}
		}
	}

	private void SendExplode(Vector3 position, List<QuickElement> elements, bool bigExplosion)
	{
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				binaryWriter.Write(position.x);
				binaryWriter.Write(position.y);
				binaryWriter.Write(position.z);
				binaryWriter.Write(bigExplosion);
				QuickElement.SerializeList(binaryWriter, elements);
				this.SendRawEvent(memoryStream.ToArray());
			}
		}
	}

	/// <summary>
	/// Takes the size flag directly; the overload below derives it from realRadius and is otherwise
	/// the same.
	/// </summary>
	public void DoExplode(IEntity caster, ILogicModifier modifier, Vector3 position, List<Element> realElements, List<QuickElement> elements, bool bigExplosion, bool send = true)
	{
		if (this.doDamage)
		{
			HitData hit = new HitData(modifier, position, elements, HitData.HitMode.Explosion, 0.5f, this.hitOpts);
			// Adds the status conditions the modifier's AddStatus value yields for these elements.
			hit.AdditionalStatus |= (StatusConditions)modifier.MagicModifier(this.SpawnerObject, MagicModifierType.AddStatus, realElements);
			// ignoreEntity is cleared right after the trace so HitEntity only skips the caster of
			// this explosion.
			this.ignoreEntity = caster;
			MagicUtility.TraceArea(this.realRadius, (Vector3)(WorldPosition)position, hit, new MagicUtility.OnHitEntityFunc(this.HitEntity));
			this.ignoreEntity = null;
		}
		this.CreateEffects(position, elements, bigExplosion);
		if (send)
		{
			this.SendExplode(position, elements, bigExplosion);
		}
	}

	public void DoExplode(IEntity caster, ILogicModifier modifier, Vector3 position, List<Element> realElements, List<QuickElement> elements, bool send = true)
	{
		bool bigExplosion = this.spellInfo.UseBigExplosion(this.realRadius);
		if (this.doDamage)
		{
			HitData hit = new HitData(modifier, position, elements, HitData.HitMode.Explosion, 0.5f, this.hitOpts);
			hit.AdditionalStatus |= (StatusConditions)modifier.MagicModifier(this.SpawnerObject, MagicModifierType.AddStatus, realElements);
			this.ignoreEntity = caster;
			MagicUtility.TraceArea(this.realRadius, (Vector3)(WorldPosition)position, hit, new MagicUtility.OnHitEntityFunc(this.HitEntity));
			this.ignoreEntity = null;
		}
		this.CreateEffects(position, elements, bigExplosion);
		if (send)
		{
			this.SendExplode(position, elements, bigExplosion);
		}
	}

	public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
	{
		ILogicModifier logicModifier = DefaultLogicModifier.Global;
		if (caster != null)
		{
			logicModifier = caster.LogicModifier;
		}
		// Network copies skip damage; the flag is set back to true below.
		this.doDamage = !network;
		// Passes null as caster, so no entity is skipped and hits carry no attacker; nothing is
		// sent from here.
		this.DoExplode(null, logicModifier, position, elements, Element.Combine(this.realDamage, elements, (caster != null) ? caster.LogicModifier : DefaultLogicModifier.Global), this.spellInfo.UseBigExplosion(this.realRadius), false);
		// Reset so a ScaledInvoke affects only this one explosion.
		this.realRadius = this.spellInfo.BaseRadius;
		this.realDamage = this.spellInfo.BaseDamage;
		this.doDamage = true;
		return new IMagic.InvokationData
		{
			mode = MagicContinueMode.None,
			network = network
		};
	}

	/// <summary>
	/// Example: base radius 2 with radiusScale 2 gives 4, which is big with a threshold of 3;
	/// damage scales the same way.
	/// </summary>
	public IMagic.InvokationData ScaledInvoke(IEntity caster, Vector3 position, List<Element> elements, float radiusScale, float damageScale)
	{
		this.realRadius = this.spellInfo.BaseRadius * radiusScale;
		this.realDamage = this.spellInfo.BaseDamage * damageScale;
		return base.Invoke(caster, position, elements);
	}

	public override void QuickInvoke(IMagic.QuickInvokationData data)
	{
		base.QuickInvoke(data);
		ILogicModifier logicModifier = DefaultLogicModifier.Global;
		if (data.caster != null)
		{
			logicModifier = data.caster.LogicModifier;
		}
		List<QuickElement> elements = Element.Combine(this.spellInfo.BaseDamage, data.elements, logicModifier);
		this.hitOpts.attackIdVar = data.attackIdVar;
		// Always uses the non-big effect, sends the raw event, and takes BaseDamage rather than
		// realDamage.
		this.DoExplode(data.caster, logicModifier, data.position, data.elements, elements, false, true);
		this.hitOpts.attackIdVar = 0;
	}

	/// <summary>
	/// All work happens in DoInvoke, so the spell ends at once and stop and cancel have nothing to
	/// clean up.
	/// </summary>
	public override bool DoUpdate(IEntity caster, Vector3 position, IMagic.InvokationData data)
	{
		return false;
	}

	public override void DoStop(IEntity caster, IMagic.InvokationData data)
	{
	}

	public override void DoCancel(IEntity caster, IMagic.InvokationData data)
	{
	}
}
