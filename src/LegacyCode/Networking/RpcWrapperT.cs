/*
 * Sends a no-argument RPC named after the wrapped method through the NetworkView, either to one
 * player or to an RPCMode group, or runs that method here without sending anything.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class RpcWrapper : RpcWrapperBase
{
	public RpcWrapper(NetworkView networkView, System.Action targetMethod) : base(networkView, targetMethod)
	{
	}
	public RpcWrapper(NetworkView networkView, Action<NetworkMessageInfo> targetMethod) : base(networkView, targetMethod)
	{
	}
	public void Call(NetworkPlayer targetUser)
	{
		base.NetworkView.RPC(base.TargetName, targetUser, new object[0]);
	}
	public void Call(RPCMode mode)
	{
		// If the mode is Server and this process is the server, the call only logs an error and
		// nothing is sent.
		if (mode == RPCMode.Server && Services.NetworkManager.IsServer)
		{
			UnityEngine.Debug.LogError("Trying to send RPC to server from the server.");
		}
		else
		{
			base.NetworkView.RPC(base.TargetName, mode, new object[0]);
		}
	}
	public void CallLocalOnly()
	{
		base.InvokeLocal(new object[0]);
	}
}
