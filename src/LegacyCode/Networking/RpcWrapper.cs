using System;
using UnityEngine;

public abstract class RpcWrapperBase
{
	protected string TargetName
	{
		get;
		private set;
	}
	protected NetworkView NetworkView
	{
		get;
		private set;
	}
	protected Delegate TargetMethod
	{
		get;
		private set;
	}
	protected RpcWrapperBase(NetworkView networkView, Delegate targetMethod)
	{
		this.NetworkView = networkView;
		// The RPC is sent under the target method's name, so peers must have a method with that
		// same name.
		this.TargetName = targetMethod.Method.Name;
		this.TargetMethod = targetMethod;
	}
	// Calls the target here; a target that also takes the message info gets an empty one, as no message came.
	protected void InvokeLocal(params object[] args)
	{
		// For example, a target taking (int, NetworkMessageInfo) called with one argument gets
		// default info appended as its second argument.
		if (this.TargetMethod.Method.GetParameters().Length > args.Length)
		{
			Array.Resize(ref args, args.Length + 1);
			args[args.Length - 1] = default(NetworkMessageInfo);
		}
		this.TargetMethod.DynamicInvoke(args);
	}
	/// <summary>
	/// True for any non-null wrapper, so "if (wrapper)" works as a null check.
	/// </summary>
	public static implicit operator bool(RpcWrapperBase exists)
	{
		return !object.ReferenceEquals(exists, null);
	}
}
