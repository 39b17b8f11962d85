/*
 * Keeps an Animation's playback time in step: the server copy sends the current clip time to other
 * peers every 0.2 seconds, and clients disable the component and apply the time they receive.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class NetworkSyncAnimation : MonoBehaviour
{
	private void Awake()
	{
		this.anim = base.animation;
		// Group 3 is opened by the SetCommunicationGroup methods only for level scenes.
		base.networkView.group = 3;
		if (Services.NetworkManager.IsServer)
		{
			this.rpc = new RpcWrapper<float>(base.networkView, new Action<float>(this.RPC_NetworkSyncAnimation));
			base.enabled = true;
		}
		else
		{
			base.enabled = false;
		}
	}
	[RPC]
	private void RPC_NetworkSyncAnimation(float value)
	{
		this.anim[this.anim.clip.name].time = value;
	}
	private void FixedUpdate()
	{
		if (this.rpc != null)
		{
			this.timer -= Time.deltaTime;
			if (this.timer <= 0f)
			{
				this.timer = 0.2f;
				this.rpc.Call(RPCMode.Others, this.anim[this.anim.clip.name].time);
			}
		}
		else
		{
			base.enabled = false;
		}
	}
	private Animation anim;
	private RpcWrapper<float> rpc;
	private float timer = 0.2f;
}
