/*
 * An action that spawns a quick effect and an optional prefab at its own position when its
 * listener fires, with network coordination. When this object has a network view, Awake chooses
 * the path: a server with a networked prefab, or a networked session with _networkSync set, sends
 * the spawn as an RPC to all peers, and a client with a networked prefab never spawns by itself.
 * Otherwise RPC_SpawnObjectAction is called directly. hasSpawned blocks repeats unless _repeat is
 * set.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Spawn object")]
public class SpawnObjectAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private bool _toWorldPosition = true;
	[SerializeField]
	private GameObject _prefab;
	[SerializeField]
	private string _objectId;
	[SerializeField]
	private BaseQuickEffect _spawnEffect;
	[SerializeField]
	private bool _repeat;
	[SerializeField]
	private bool _networkSync = true;
	[SerializeField]
	private bool _destroyWhenDone = true;
	/// <summary>
	/// Set after a spawn unless _repeat is on; from then on, both listener fires and incoming RPCs
	/// are ignored.
	/// </summary>
	private bool hasSpawned;
	private RpcWrapper<NetworkViewID> doCreateRpc;
	private bool shouldSpawn = true;

	[RPC]
	private void RPC_SpawnObjectAction(NetworkViewID networkId)
	{
		if (this.hasSpawned)
		{
			return;
		}
		Services.Factory.CreateQuickEffect(this._spawnEffect, base.transform.position, 1f, null);
		if (null != this._prefab)
		{
			GameObject gameObject = (GameObject)(UnityEngine.Object.Instantiate(this._prefab, base.transform.position, Quaternion.identity));
			gameObject.transform.localScale = this._prefab.transform.localScale;
			if (!string.IsNullOrEmpty(this._objectId))
			{
				gameObject.name = this._objectId;
			}
			if (null != gameObject.networkView)
			{
				// Gives the instance the view id allocated by the sender, so the id matches on
				// every peer that receives the same RPC.
				gameObject.networkView.viewID = networkId;
			}
		}
		this.hasSpawned = !this._repeat;
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoSpawnAction);
		}
		if (this._toWorldPosition)
		{
			// Round-trips the position through WorldPosition once at startup, so every spawn uses
			// the converted point; OnDrawGizmos shows the placed and converted points.
			base.transform.position = (Vector3)(WorldPosition)base.transform.position;
		}
		if (null != base.networkView)
		{
			if (null != this._prefab && null != this._prefab.networkView)
			{
				if (Services.NetworkManager.IsServer)
				{
					this.doCreateRpc = new RpcWrapper<NetworkViewID>(base.networkView, new Action<NetworkViewID>(this.RPC_SpawnObjectAction));
				}
				else if (Services.NetworkManager.NetworkInUse)
				{
					this.shouldSpawn = false;
				}
			}
			else if (Services.NetworkManager.NetworkInUse && this._networkSync)
			{
				this.doCreateRpc = new RpcWrapper<NetworkViewID>(base.networkView, new Action<NetworkViewID>(this.RPC_SpawnObjectAction));
			}
			base.networkView.group = 3;
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoSpawnAction);
		}
	}

	private void DoSpawnAction()
	{
		if (this.hasSpawned || !this.shouldSpawn)
		{
			return;
		}
		if (null != this.doCreateRpc)
		{
			// A view id is allocated only when the prefab carries a network view; otherwise
			// unassigned is sent, and the instance has no network view to receive it.
			NetworkViewID networkViewID = NetworkViewID.unassigned;
			if (null != this._prefab && null != this._prefab.networkView)
			{
				networkViewID = Network.AllocateViewID();
			}
			this.doCreateRpc.Call(RPCMode.All, networkViewID);
		}
		else
		{
			NetworkViewID networkViewID = NetworkViewID.unassigned;
			this.RPC_SpawnObjectAction(networkViewID);
		}
	}

	/// <summary>
	/// Editor gizmo: a yellow cube at the placed position and, when conversion is on, a line to a
	/// half-transparent cube at the converted position.
	/// </summary>
	private void OnDrawGizmos()
	{
		Color yellow = Color.yellow;
		Gizmos.color = yellow;
		Gizmos.DrawCube(base.transform.position, Vector3.one * 0.5f);
		if (this._toWorldPosition)
		{
			Gizmos.DrawLine(base.transform.position, (Vector3)(WorldPosition)base.transform.position);
			yellow.a = 0.5f;
			Gizmos.color = yellow;
			Gizmos.DrawCube((Vector3)(WorldPosition)base.transform.position, Vector3.one * 0.5f);
		}
	}
}
