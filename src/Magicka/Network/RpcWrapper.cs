using System;
using UnityEngine;

/// <summary>
/// An RPC wrapper for use with RPCs that have 6 arguments.
/// </summary>
public class RpcWrapper<T1, T2, T3, T4, T5, T6> : RpcWrapperBase
{
    /// <summary>
    /// Creates an RPC wrapper.
    /// </summary>
    /// <param name="networkView">The NetworkView to use for the RPC.</param>
    /// <param name="targetMethod">The method to invoke on the remote instances (does not need to be a complete method, as only the name is used).</param>
    public RpcWrapper(NetworkView networkView, Action<T1, T2, T3, T4, T5, T6> targetMethod)
        : base(networkView, targetMethod)
    { }

    /// <summary>
    /// Calls the specified method on the specified user.
    /// </summary>
    /// <param name="targetUser">The user to call the method on.</param>
    /// <param name="arg1">The first argument to the method.</param>
    /// <param name="arg2">The second argument to the method.</param>
    /// <param name="arg3">The third argument to the method.</param>
    /// <param name="arg4">The fourth argument to the method.</param>
    /// <param name="arg5">The fifth argument to the method.</param>
    /// <param name="arg6">The sixth argument to the method.</param>
    public void Call(NetworkPlayer targetUser, T1 arg1, T2 arg2, T3 arg3,
        T4 arg4, T5 arg5, T6 arg6)
    {
        NetworkView.RPC(TargetName, targetUser, new object[] { arg1, arg2, arg3, arg4,
		                                                       arg5, arg6 });
    }

    /// <summary>
    /// Calls the specified method on the specified RPC destination(s).
    /// </summary>
    /// <param name="mode">The destination(s) for the RPC.</param>
    /// <param name="arg1">The first argument to the method.</param>
    /// <param name="arg2">The second argument to the method.</param>
    /// <param name="arg3">The third argument to the method.</param>
    /// <param name="arg4">The fourth argument to the method.</param>
    /// <param name="arg5">The fifth argument to the method.</param>
    /// <param name="arg6">The sixth argument to the method.</param>
    public void Call(RPCMode mode, T1 arg1, T2 arg2, T3 arg3,
        T4 arg4, T5 arg5, T6 arg6)
    {
        if (mode == RPCMode.Server && Services.NetworkManager.IsServer)
        {
            Debug.LogError("Trying to send RPC to server from the server.");
        }
        else
        {
            NetworkView.RPC(TargetName, mode, new object[] { arg1, arg2, arg3, arg4,
			                                                 arg5, arg6 });
        }
    }

    /// <summary>
    /// Locally invokes the method. This can be used to replicate the effect of an RPC on the user that calls the Call method.
    /// </summary>
    /// <param name="arg1">The first argument to the method.</param>
    /// <param name="arg2">The second argument to the method.</param>
    /// <param name="arg3">The third argument to the method.</param>
    /// <param name="arg4">The fourth argument to the method.</param>
    /// <param name="arg5">The fifth argument to the method.</param>
    /// <param name="arg6">The sixth argument to the method.</param>
    public void CallLocalOnly(T1 arg1, T2 arg2, T3 arg3,
        T4 arg4, T5 arg5, T6 arg6)
    {
        TargetMethod.DynamicInvoke(arg1, arg2, arg3, arg4, arg5, arg6);
    }
}
