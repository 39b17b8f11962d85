using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// One-argument form of the same wrapper. Call puts arg1 into the object array that the NetworkView
/// sends under the wrapped method's name. CallLocalOnly passes arg1 straight to the method.
/// </summary>
public class RpcWrapper<T1> : RpcWrapperBase
{
	public RpcWrapper(NetworkView networkView, Action<T1> targetMethod) : base(networkView, targetMethod)
	{
	}
	public RpcWrapper(NetworkView networkView, Action<T1, NetworkMessageInfo> targetMethod) : base(networkView, targetMethod)
	{
	}
	public void Call(NetworkPlayer targetUser, T1 arg1)
	{
		base.NetworkView.RPC(base.TargetName, targetUser, new object[]
		{
			arg1
		});
	}
	public void Call(RPCMode mode, T1 arg1)
	{
		if (mode == RPCMode.Server && Services.NetworkManager.IsServer)
		{
			UnityEngine.Debug.LogError("Trying to send RPC to server from the server.");
		}
		else
		{
			base.NetworkView.RPC(base.TargetName, mode, new object[]
			{
				arg1
			});
		}
	}
	/// <summary>
	/// With an Action&lt;T1, NetworkMessageInfo&gt; target, one argument meets two parameters, so
	/// InvokeLocal adds a default info as the second.
	/// </summary>
	public void CallLocalOnly(T1 arg1)
	{
		base.InvokeLocal(new object[]
		{
			arg1
		});
	}
}
