using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Three-argument wrapper. The values are boxed into an object array in order and sent by the
/// wrapped method's name to one player or an RPCMode group. They can also be handed to the method
/// locally.
/// </summary>
public class RpcWrapper<T1, T2, T3> : RpcWrapperBase
{
	public RpcWrapper(NetworkView networkView, Action<T1, T2, T3> targetMethod) : base(networkView, targetMethod)
	{
	}
	public RpcWrapper(NetworkView networkView, Action<T1, T2, T3, NetworkMessageInfo> targetMethod) : base(networkView, targetMethod)
	{
	}
	/// <summary>
	/// Unlike the RPCMode overload, sending to a single NetworkPlayer has no server check.
	/// </summary>
	public void Call(NetworkPlayer targetUser, T1 arg1, T2 arg2, T3 arg3)
	{
		base.NetworkView.RPC(base.TargetName, targetUser, new object[]
		{
			arg1,
			arg2,
			arg3
		});
	}
	public void Call(RPCMode mode, T1 arg1, T2 arg2, T3 arg3)
	{
		if (mode == RPCMode.Server && Services.NetworkManager.IsServer)
		{
			UnityEngine.Debug.LogError("Trying to send RPC to server from the server.");
		}
		else
		{
			base.NetworkView.RPC(base.TargetName, mode, new object[]
			{
				arg1,
				arg2,
				arg3
			});
		}
	}
	/// <summary>
	/// Three arguments against a four-parameter target get one default NetworkMessageInfo appended,
	/// which makes four.
	/// </summary>
	public void CallLocalOnly(T1 arg1, T2 arg2, T3 arg3)
	{
		base.InvokeLocal(new object[]
		{
			arg1,
			arg2,
			arg3
		});
	}
}
