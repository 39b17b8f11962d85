/*
 * Drops mines from a float height onto the ground and swaps in a buried texture, and armed mines
 * explode when something enters their trigger radius. MakeMine instantiates and arms a mine, then
 * records it in two static lists: a per-owner list capped at MaxMines and a global list used for
 * spacing checks. When the activation timer ends, a mine closer than the minimum spacing to
 * another mine explodes both. Otherwise the timer is cleared and the mine polls TriggerTrace on
 * each fixed update. Remote copies set up in Awake only animate and stay harmless until the
 * owner's destroy RPC removes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicMine : MagicObject
{
	public delegate void ExplodeFunc(MagicMine mine);

	[SerializeField]
	private float _activationTime = 0.75f;

	[SerializeField]
	private float _floatTime = 0.25f;

	[SerializeField]
	private float _fallTime = 0.1f;

	[SerializeField]
	private Texture2D _buriedTex;

	[SerializeField]
	private float _minAllowedProximity = 0.1f;

	private float triggerRadius;

	private bool isHarmless = true;

	private Timer timer;

	private float floatHeight = 1f;

	private WorldPosition pos;

	private NetworkPlayer owner;

	private MagicMine.ExplodeFunc onExplode;

	private bool hasChangedTex;

	private Material material;

	private RpcWrapper gotDestroyRpc;

	/// <summary>
	/// Shared by all mines and keyed by owning player; OnDestroy removes each mine from both static
	/// lists.
	/// </summary>
	private static Dictionary<NetworkPlayer, List<MagicMine>> AllActiveMines = new Dictionary<NetworkPlayer, List<MagicMine>>();

	private static List<MagicMine> AllMines = new List<MagicMine>();

	private static void RegisterMine(NetworkPlayer owner, MagicMine mine, bool remove)
	{
		List<MagicMine> list;
		if (MagicMine.AllActiveMines.TryGetValue(owner, out list))
		{
			// At the cap the oldest mine is destroyed first; with MaxMines 3, placing a fourth
			// removes list[0] and then appends the new one.
			if (remove && list.Count >= Services.LogicData.MaxMines)
			{
				list[0].DoDestroy();
				list.RemoveAt(0);
			}
			mine.owner = owner;
			list.Add(mine);
		}
		else
		{
			list = new List<MagicMine>();
			mine.owner = owner;
			list.Add(mine);
			MagicMine.AllActiveMines.Add(owner, list);
		}
		MagicMine.AllMines.Add(mine);
	}

	protected override void OnKilled()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public static MagicMine MakeMine(MagicMine prefab, Vector3 position, float triggerRadius, NetworkEntity caster)
	{
		MagicMine magicMine;
		Quaternion localRotation = prefab.transform.localRotation;
		if (Services.NetworkManager.NetworkInUse)
		{
			magicMine = (MagicMine)UnityEngine.Network.Instantiate(prefab, position, localRotation, 8);
		}
		else
		{
			magicMine = (MagicMine)UnityEngine.Object.Instantiate(prefab, position, localRotation);
		}
		magicMine.Arm(position, triggerRadius);
		// The owner is the caster's network owner, or the local player when there is no caster.
		MagicMine.RegisterMine((caster != null) ? caster.Id.owner : UnityEngine.Network.player, magicMine, true);
		return magicMine;
	}

	public WorldPosition Position
	{
		get
		{
			return base.transform.position;
		}
		set
		{
			base.transform.position = value;
		}
	}

	public MagicMine.ExplodeFunc OnExplode
	{
		set
		{
			this.onExplode = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		base.networkView.group = 8;
		// Remote copies only play the drop animation; they stay harmless and keep a trigger radius
		// of 0.
		if (!base.networkView.isMine && Services.NetworkManager.NetworkInUse)
		{
			this.pos = base.transform.position;
			base.transform.position = this.pos.ToHeight(this.floatHeight);
			this.timer = new Timer(this._activationTime);
			this.isHarmless = true;
		}
	}

	public void Arm(WorldPosition at, float triggerRadius)
	{
		this.pos = at;
		this.triggerRadius = triggerRadius;
		base.transform.position = at.ToHeight(this.floatHeight);
		this.timer = new Timer(this._activationTime);
		this.isHarmless = false;
		if (Services.NetworkManager.NetworkInUse)
		{
			// Only the arming side gets this wrapper, so only it tells peers to remove their
			// copies.
			this.gotDestroyRpc = new RpcWrapper(base.networkView, new Action(this.MagicMine_GotDestroy));
		}
	}

	[RPC]
	private void MagicMine_GotDestroy()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	protected override void OnDestroy()
	{
		if (this.material != null)
		{
			// Renderer.material hands back a per-renderer material instance, which is destroyed
			// here with the mine.
			UnityEngine.Object.Destroy(this.material);
		}
		MagicMine.AllMines.Remove(this);
		List<MagicMine> list;
		if (MagicMine.AllActiveMines.TryGetValue(this.owner, out list))
		{
			list.Remove(this);
		}
		base.OnDestroy();
	}

	public void DoExplode()
	{
		if (this.onExplode != null)
		{
			this.onExplode(this);
		}
		this.DoDestroy();
	}

	private void DoDestroy()
	{
		if (this.gotDestroyRpc != null)
		{
			this.gotDestroyRpc.Call(RPCMode.Others);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	protected override void DoFixedUpdate()
	{
		if (this.timer != null)
		{
			this.timer.Update(Time.deltaTime);
			if (!this.hasChangedTex)
			{
				// With float time 0.25 and fall time 0.1, at 0.3 s the ratio is 0.5, floatLeft is
				// 0.5 and height is a quarter of floatHeight; the mine reaches the ground at 0.35
				// s.
				float floatLeft = 1f - Mathf.Clamp((this.timer.Time - this._floatTime) / this._fallTime, 0f, 1f);
				float height = this.floatHeight * floatLeft * floatLeft;
				base.transform.position = this.pos.ToHeight(height);
				if (floatLeft <= 0f)
				{
					if (this._buriedTex != null)
					{
						this.material = base.GetComponentInChildren<MeshRenderer>().material;
						this.material.mainTexture = this._buriedTex;
					}
					this.hasChangedTex = true;
				}
			}
			if (this.timer.Done && !this.isHarmless)
			{
				// Clearing the timer makes this spacing check run only once and switches the mine
				// to trigger polling.
				this.timer = null;
				bool explodedOther = false;
				using (List<MagicMine>.Enumerator enumerator = MagicMine.AllMines.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						MagicMine current = enumerator.Current;
						if (current != this && Vector3.Distance(current.transform.position, base.transform.position) < this._minAllowedProximity)
						{
							// Unity destroys objects at the end of the frame, so the other mine
							// leaves AllMines only later and not during this loop.
							current.DoExplode();
							explodedOther = true;
						}
					}
				}
				if (explodedOther)
				{
					this.DoExplode();
				}
			}
		}
		else if (!this.isHarmless && MagicUtility.TriggerTrace(this.pos, this.triggerRadius))
		{
			// Reached only on armed mines whose activation check has finished.
			this.DoExplode();
		}
	}
}
