/*
 * Maps Unity network view IDs to game entities through a static registry that the public
 * constructor fills and Destroy empties. Lookups never return null. The unassigned ID and any
 * unknown ID give a shared null entity. The network manager's own view ID gives a shared dummy
 * whose Entity is DummyEntity.Global. Offline every entity counts as owned; online only those
 * whose view ID belongs to this peer.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetworkEntity
{
	private class IdComparer : IEqualityComparer<NetworkViewID>
	{
		public bool Equals(NetworkViewID x, NetworkViewID y)
		{
			return x.Equals(y);
		}

		public int GetHashCode(NetworkViewID obj)
		{
			return obj.GetHashCode();
		}
	}

	private static Dictionary<NetworkViewID, NetworkEntity> entities = new Dictionary<NetworkViewID, NetworkEntity>(Comparer);

	/// <summary>
	/// Built through the public constructor, so it also registers itself in the registry under the
	/// unassigned ID.
	/// </summary>
	private static NetworkEntity nullEntity = new NetworkEntity(null, NetworkViewID.unassigned);

	/// <summary>
	/// This constructor marks the instance as dummy whatever the argument, and keys it to the
	/// network manager's view ID.
	/// </summary>
	private static NetworkEntity dummyEntity = new NetworkEntity(true);

	public static readonly IEqualityComparer<NetworkViewID> Comparer = new IdComparer();

	private IEntity entity;

	private bool isOwner = false;

	private bool isDummyEnt = false;

	private NetworkViewID networkId = NetworkViewID.unassigned;

	public static NetworkViewID NullId
	{
		get
		{
			return NetworkViewID.unassigned;
		}
	}

	public NetworkViewID Id
	{
		get
		{
			return networkId;
		}
	}

	public IEntity Entity
	{
		get
		{
			if (isDummyEnt)
			{
				return DummyEntity.Global;
			}
			return entity;
		}
	}

	public bool IsOwner
	{
		get
		{
			return isOwner;
		}
	}

	public static NetworkEntity Dummy
	{
		get
		{
			return dummyEntity;
		}
	}

	private NetworkEntity()
	{
		networkId = NetworkViewID.unassigned;
	}

	private NetworkEntity(bool isDummyEnt)
	{
		this.isDummyEnt = true;
		networkId = Services.NetworkManager.networkView.viewID;
	}

	public NetworkEntity(IEntity entity, NetworkViewID id)
	{
		networkId = id;
		this.entity = entity;
		isOwner = id.isMine || !Services.NetworkManager.NetworkInUse;
		// On a duplicate ID the first registration is kept; the new object still works but cannot
		// be found by ID. The error is logged only when networking is in use.
		if (!entities.ContainsKey(networkId))
		{
			entities.Add(networkId, this);
		}
		else if (Services.NetworkManager.NetworkInUse)
		{
			Debug.LogError("Network entities have somehow gotten the same ids");
		}
	}

	public void Destroy()
	{
		entities.Remove(networkId);
	}

	public static NetworkEntity GetEntityForId(NetworkViewID id)
	{
		// The unassigned and dummy IDs are checked before the registry, so they resolve without
		// it. Unknown IDs log a warning and return the null entity.
		if (id == NetworkViewID.unassigned)
		{
			return nullEntity;
		}
		if (id == dummyEntity.networkId)
		{
			return dummyEntity;
		}
		NetworkEntity value;
		if (entities.TryGetValue(id, out value))
		{
			return value;
		}
		Debug.LogWarning("Attempt to access unknown network entity.");
		return nullEntity;
	}

	/// <summary>
	/// A null entity and an entity without a network wrapper both map to the unassigned ID, which
	/// GetEntityForId turns back into the null entity.
	/// </summary>
	public static NetworkViewID GetIdForEntity(IEntity entity)
	{
		if (entity == null)
		{
			return NullId;
		}
		NetworkEntity networkEntity = entity.NetworkEntity;
		if (networkEntity == null)
		{
			return NullId;
		}
		return networkEntity.Id;
	}
}
