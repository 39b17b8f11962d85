/*
 * Pairs a network player with a slot index; Profile stays settable because it is filled in later
 * in the handshake.
 */
using System;
using UnityEngine;

public class NetworkUserId
{
	public NetworkPlayer NetworkId
	{
		get;
		private set;
	}
	public int Index
	{
		get;
		private set;
	}
	public IPeerProfile Profile
	{
		get;
		set;
	}
	public NetworkUserId(NetworkPlayer networkPlayer, int index)
	{
		this.NetworkId = networkPlayer;
		this.Index = index;
	}
}
