/*
 * Base class for projectiles. MakeProjectile creates them locally or over the network, and RPC
 * wrappers replicate launch and destruction to other peers. When networked, the creator sends its
 * caster id, start, target and serialized elements. Receivers replay Fire with harmless set, so
 * only the creator's copy deals damage. Subclasses call SendDestroy so that peers run Die. Pausing
 * pauses and resumes child particle systems.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RangedProjectileBase : PauseableUpdateBehaviour 
{
	RpcWrapper<NetworkViewID, Vector3, Vector3, byte[]> enableRPC;
	RpcWrapper<Vector3> destroyRPC;

	public abstract void Fire(IEntity caster, List<QuickElement> damage, Vector3 start, Vector3 target, bool harmless = false);
	public abstract void Die(Vector3 position);
	public virtual void AddIgnoreEnt(IEntity ent) {}

	protected override void OnPauseChange(bool pause)
	{
		ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
		if(pause)
		{
			foreach(ParticleSystem ps in pss)
				ps.Pause();
		}
		else
		{
			foreach(ParticleSystem ps in pss)
				ps.Play();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// The RPC wrappers exist only when networking is in use, which is why SendDestroy checks
		// for null.
		if(Services.NetworkManager.NetworkInUse)
		{
			networkView.group = 3;
			enableRPC = new RpcWrapper<NetworkViewID, Vector3, Vector3, byte[]>(networkView, RPC_RangedProjectileBase_ReceiveEnable);
			destroyRPC = new RpcWrapper<Vector3>(networkView, RPC_RangedProjectileBase_ReceiveDestroy);
		}
	}

	[RPC]
	void RPC_RangedProjectileBase_ReceiveEnable(NetworkViewID entId, Vector3 pos, Vector3 target, byte[] elementData)
	{
		List<QuickElement> data = QuickElement.DeserializeList(elementData);
		IEntity entity = NetworkEntity.GetEntityForId(entId).Entity;
		// Remote copies are always harmless.
		Fire(entity, data, pos, target, true);
		enabled = true;
	}

	void SendEnable(IEntity caster, Vector3 start, Vector3 target, List<QuickElement> damage)
	{
		enableRPC.Call(RPCMode.Others, caster.NetworkEntity.Id, start, target, QuickElement.SerializeList(damage));
	}

	[RPC]
	void RPC_RangedProjectileBase_ReceiveDestroy(Vector3 pos)
	{
		Die(pos);
	}

	protected void SendDestroy(Vector3 pos)
	{
		if(destroyRPC != null)
		{
			destroyRPC.Call(RPCMode.Others, pos);
		}
	}

	public static RangedProjectileBase MakeProjectile(RangedProjectileBase prefab, IEntity caster, Vector3 start, Vector3 target, List<QuickElement> elements)
	{
		// The factory may substitute a different prefab before spawning.
		prefab = Services.Factory.SwitchProjectile(prefab);

		RangedProjectileBase rpb = null;
		if(Services.NetworkManager.NetworkInUse)
		{
			rpb = (RangedProjectileBase)Network.Instantiate(prefab, start, Quaternion.identity, 3);
			// Peers are told to enable the projectile before it is fired locally.
			rpb.SendEnable(caster, start, target, elements);
		}
		else
		{
			rpb = (RangedProjectileBase)Instantiate(prefab);
		}
		// Makes sure the copy runs its update loop even if the prefab was stored disabled.
		rpb.enabled = true;
		
		rpb.Fire(caster, elements, start, target);

		return rpb;
	}
}
