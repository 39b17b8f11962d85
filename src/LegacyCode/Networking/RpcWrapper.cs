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
		this.TargetName = targetMethod.Method.Name;
		this.TargetMethod = targetMethod;
	}
	public static implicit operator bool(RpcWrapperBase exists)
	{
		return !object.ReferenceEquals(exists, null);
	}
}
