/*
 * Groups several child effects into one. On start, each configured child and each child added
 * through AddEffect is spawned through the factory under this object, stacked along the stack
 * offset. Stop, range and percent calls are forwarded to every spawned child, and the group
 * reports itself removable only once all of them do.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompoundEffect : BaseEffect
{
	[SerializeField]
	BaseEffect[] _effects = null;
	[SerializeField]
	private Vector3 _stackOffset = Vector3.zero;

	/// <summary>
	/// Filled by AddEffect; only entries present when StartEffect runs are spawned.
	/// </summary>
	List<BaseEffect> extraEffects = new List<BaseEffect>();
	IBaseEffect[] effectObjects;
	bool isDone = false;

	/// <summary>
	/// Clones this object, then replaces every child template in the clone with a DeepCopy of this
	/// object's template, so the clone holds its own templates; the clone is left inactive under
	/// the dynamic effect root.
	/// </summary>
	public override BaseEffect DeepCopy()
	{
		CompoundEffect copy = (CompoundEffect)Object.Instantiate(this);
		for (int i = 0; i < _effects.Length; i++)
		{
			copy._effects[i] = _effects[i].DeepCopy();
		}

		NGUITools.SetActive(copy.gameObject, false);
		copy.transform.parent = Services.Factory.DynamicEffectRoot;

		return copy;
	}

	public IEnumerable<BaseEffect> GetBaseEffects()
	{
		return _effects;
	}

	protected override bool ReadyToBeRemoved
	{
		get { return isDone; }
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		// Each child keeps its template's position as an offset from this object. The shared
		// offset grows by ExtraOffset after every child, so with ExtraOffset (0, 0.5, 0) the
		// second child sits 0.5 higher than the first and the third 1.0 higher.
		effectObjects = new IBaseEffect[_effects.Length + extraEffects.Count];
		Vector3 pos = transform.position;
		Quaternion rot = transform.rotation;
		for (int i = 0; i < _effects.Length; i++)
		{
			Vector3 targetPos = pos + _effects[i].transform.position + effectParams.offset;
			Quaternion targetRot = rot * _effects[i].transform.rotation;
			effectObjects[i] = Services.Factory.CreateEffect(_effects[i], effectParams, targetPos, targetRot, power);
			effectObjects[i].Transform.parent = transform;
			effectParams.offset += ExtraOffset;
		}

		for (int i = 0; i < extraEffects.Count; i++)
		{
			Vector3 targetPos = pos + extraEffects[i].transform.position + effectParams.offset;
			Quaternion targetRot = rot * extraEffects[i].transform.rotation;
			int index = _effects.Length + i;
			effectObjects[index] = Services.Factory.CreateEffect(extraEffects[i], effectParams, targetPos, targetRot, power);
			effectObjects[index].Transform.parent = transform;
			effectParams.offset += ExtraOffset;
		}

		isDone = false;
	}

	/// <summary>
	/// StopEffect, SetRange and SetPercent need StartEffect to have filled effectObjects first.
	/// </summary>
	protected override void StopEffect()
	{
		foreach (IBaseEffect effect in effectObjects)
		{
			effect.StopEffect();
		}
	}
	
	protected override void SetRange(Vector3 from, Vector3 to)
	{
		foreach (IBaseEffect effect in effectObjects)
		{
			effect.SetRange(from, to);
		}
	}
	
	protected override void SetPercent(float percent)
	{
		foreach (IBaseEffect effect in effectObjects)
		{
			effect.SetPercent(percent);
		}
	}

	public Vector3 ExtraOffset
	{
		get { return _stackOffset; }
		set { _stackOffset = value; }
	}

	public void AddEffect(BaseEffect effect)
	{
		extraEffects.Add(effect);
	}

	protected override void DoFixedUpdate()
	{
		// Before StartEffect, effectObjects is null, so the group counts as done; afterwards any
		// child that is not yet removable keeps it alive.
		isDone = true;
		if (effectObjects != null)
		{
			foreach (IBaseEffect effect in effectObjects)
			{
				if (!effect.ReadyToBeRemoved)
				{
					isDone = false;
					break;
				}
			}
		}

		base.DoFixedUpdate();
	}
}
