/*
 * Drives the joining side of a connection as a state machine. The constructor and
 * ConnectedToServer leave only communication group 1 open. VersionInfoAccepted, UserNameAccepted
 * and JoinComplete are then expected in that order, and each sends the next message through
 * Services.NetworkManager before advancing state. A step that arrives in the wrong state
 * disconnects with BadResponse. Tick must run every frame: it adds elapsed time to timeout, which
 * each step resets to zero, and disconnects if a single step waits past 13 seconds, while a
 * timeout of -1 suspends this.
 */
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using System;
using UnityEngine;

public class NetworkStateClient
{
	public NetworkPlayer Server
	{
		get;
		private set;
	}
	public int SlotIndex
	{
		get;
		private set;
	}
	public NetworkUserId UserId
	{
		get;
		private set;
	}
	public NetworkUserId ServerId
	{
		get;
		private set;
	}
	public NetworkStateClient.JoiningState TargetJoiningState
	{
		get;
		private set;
	}
	public NetworkStateClient()
	{
		Debug.Log("NetworkStateClient.NetworkStateClient ");
		// Sending is turned off for every group from Default up to Count, then re-enabled for
		// group 1 alone, so only group 1 can send until a join or scene change opens more.
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetSendingEnabled((int)networkCommunicationGroup, false);
		}
		Network.SetSendingEnabled(1, true);
		// Zero starts the 13 second clock in Tick before the server connection is even reported.
		this.timeout = 0f;
		this.state = NetworkStateClient.State.Connected;
	}
	public void ConnectedToServer(NetworkPlayer server)
	{
		Debug.Log("NetworkStateClient.NetworkStateClient ");
		// Accepted only straight after construction; in any other state the connection is ended.
		if (this.state == NetworkStateClient.State.Connected)
		{
			this.Server = server;
			// Receiving from this server is limited to group 1, matching the sending set chosen in
			// the constructor.
			for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
			{
				Network.SetReceivingEnabled(this.Server, (int)networkCommunicationGroup, false);
			}
			Network.SetReceivingEnabled(this.Server, 1, true);
			// The database checksum travels as raw bytes, and NetworkStateServer reads them back
			// with BitConverter.ToInt64 at offset 0.
			byte[] checksum = BitConverter.GetBytes(Services.StaticDatabase.GetChecksum());
			Services.NetworkManager.SendVersionInfo(Services.GameVersion, Services.BuildNumber, checksum);
			// Resetting the timeout gives the server a full 13 seconds to answer the version info.
			this.timeout = 0f;
			this.state = NetworkStateClient.State.WaitingForVersionAccept;
		}
		else
		{
			Debug.LogError("Unexpected VersionInfoAccepted call. State " + this.state);
			this.Disconnect(Error.BadResponse);
		}
	}
	public void VersionInfoAccepted()
	{
		Debug.Log("NetworkStateClient.VersionInfoAccepted ");
		if (this.state == NetworkStateClient.State.WaitingForVersionAccept)
		{
			Services.NetworkManager.SendBuddyInfo(((IPeerProfile)Services.LocalProfile).Buddy);
			this.state = NetworkStateClient.State.WaitingForUserNameAccept;
			this.timeout = 0f;
		}
		else
		{
			Debug.LogError("Unexpected VersionInfoAccepted call. State " + this.state);
			this.Disconnect(Error.BadResponse);
		}
	}
	public void UserNameAccepted(int slotIndex, IPeerProfile serverPeerProfile, IServerProfile serverProfile)
	{
		Debug.Log("NetworkStateClient.UserNameAccepted ");
		if (this.state == NetworkStateClient.State.WaitingForUserNameAccept)
		{
			this.SlotIndex = slotIndex;
			// The local user is keyed by this machine's player and the slot the server assigned,
			// while the server is recorded at slot 0, the index NetworkStateServer.IsServer checks
			// for.
			this.UserId = new NetworkUserId(Network.player, slotIndex);
			this.UserId.Profile = Services.LocalProfile;
			this.ServerId = new NetworkUserId(this.Server, 0);
			this.ServerId.Profile = serverPeerProfile;
			Services.NetworkManager.SendProfileData(Services.LocalProfile);
			this.state = NetworkStateClient.State.WaitingForFinalAccept;
			this.timeout = 0f;
		}
		else
		{
			Debug.LogError("Unexpected UserNameAccepted call. State " + this.state);
			this.Disconnect(Error.BadResponse);
		}
	}
	/// <summary>
	/// Has no state check, so it is taken at any point; it switches to the joined group set,
	/// records the host's buddy and turns the timeout off with -1.
	/// </summary>
	public void JoinComplete(NetworkStateClient.JoiningState joiningState)
	{
		Debug.Log("NetworkStateClient.JoinComplete " + joiningState);
		this.TargetJoiningState = joiningState;
		this.SetJoinedCommunicationGroups(joiningState);
		// ServerId is assigned only in UserNameAccepted, which has to have run before this line
		// reads its profile.
		IBuddy buddy = Utility.ReplaceWithFacebookBuddy(this.ServerId.Profile.Buddy);
		Services.LocalProfile.SaveIfStranger(buddy);
		Services.LocalProfile.LastJoinedHost = buddy.Id;
		Services.NetworkClient.JoinedGame(((IPeerProfile)Services.LocalProfile).Buddy);
		this.state = NetworkStateClient.State.Joined;
		this.timeout = -1f;
	}
	/// <summary>
	/// Only resets the stored target to Lobby; groups and connection state are left as they are.
	/// </summary>
	public void ClearJoinState()
	{
		this.TargetJoiningState = NetworkStateClient.JoiningState.Lobby;
	}
	/// <summary>
	/// Level scenes get groups 3, 4, 5 and 8, other scenes get 7, and 1, 2 and 6 are opened in both
	/// cases. Example: entering a level scene leaves 1, 2, 3, 4, 5, 6 and 8 enabled.
	/// </summary>
	public void SetCommunicationGroup(SceneId newScene)
	{
		Debug.Log("NetworkStateClient.SetCommunicationGroup ");
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetReceivingEnabled(this.Server, (int)networkCommunicationGroup, false);
			Network.SetSendingEnabled((int)networkCommunicationGroup, false);
		}
		if (newScene.IsLevelScene)
		{
			Network.SetReceivingEnabled(this.Server, 3, true);
			Network.SetSendingEnabled(3, true);
			Network.SetReceivingEnabled(this.Server, 4, true);
			Network.SetSendingEnabled(4, true);
			Network.SetReceivingEnabled(this.Server, 5, true);
			Network.SetSendingEnabled(5, true);
			Network.SetReceivingEnabled(this.Server, 8, true);
			Network.SetSendingEnabled(8, true);
		}
		else
		{
			Network.SetReceivingEnabled(this.Server, 7, true);
			Network.SetSendingEnabled(7, true);
		}
		Network.SetReceivingEnabled(this.Server, 1, true);
		Network.SetSendingEnabled(1, true);
		Network.SetReceivingEnabled(this.Server, 2, true);
		Network.SetSendingEnabled(2, true);
		Network.SetReceivingEnabled(this.Server, 6, true);
		Network.SetSendingEnabled(6, true);
	}
	/// <summary>
	/// Lobby and Waiting both add group 2, WorldMap adds nothing, and every target keeps group 1.
	/// </summary>
	private void SetJoinedCommunicationGroups(NetworkStateClient.JoiningState targetState)
	{
		Debug.Log("NetworkStateClient.SetJoinedCommunicationGroups ");
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetReceivingEnabled(this.Server, (int)networkCommunicationGroup, false);
			Network.SetSendingEnabled((int)networkCommunicationGroup, false);
		}
		if (targetState == NetworkStateClient.JoiningState.Lobby)
		{
			Network.SetReceivingEnabled(this.Server, 2, true);
			Network.SetSendingEnabled(2, true);
		}
		else if (targetState == NetworkStateClient.JoiningState.Waiting)
		{
			Network.SetReceivingEnabled(this.Server, 2, true);
			Network.SetSendingEnabled(2, true);
		}
		Network.SetReceivingEnabled(this.Server, 1, true);
		Network.SetSendingEnabled(1, true);
	}
	/// <summary>
	/// Marks the connection as disconnecting without calling StopClient; forceShutdownPhoton logs
	/// the account out instead of reporting the left game.
	/// </summary>
	public void Stop(bool forceShutdownPhoton = false)
	{
		this.state = NetworkStateClient.State.Disconnecting;
		this.timeout = -1f;
		if (forceShutdownPhoton)
		{
			Services.PlayerAccount.Logout();
		}
		else
		{
			Services.NetworkClient.LeftGame(((IPeerProfile)Services.LocalProfile).Buddy);
		}
	}
	/// <summary>
	/// Records a disconnect reported from elsewhere; reason is not used, and after this a later
	/// Disconnect only logs.
	/// </summary>
	public void Disconnected(Error reason)
	{
		Debug.Log("NetworkStateClient.Disconnected ");
		if (this.state == NetworkStateClient.State.Disconnecting)
		{
			return;
		}
		this.state = NetworkStateClient.State.Disconnecting;
		this.timeout = -1f;
	}
	public void Tick()
	{
		// Example: with timeout at 12.99 and a 0.02 second frame it becomes 13.01, passes 13 and
		// disconnects with ConnectionTimedOut.
		if (this.state != NetworkStateClient.State.Disconnecting && this.timeout >= 0f)
		{
			this.timeout += Time.deltaTime;
			if (this.timeout > 13f)
			{
				this.Disconnect(Error.ConnectionTimedOut);
			}
		}
	}
	/// <summary>
	/// Once any path has set Disconnecting, later calls only log, so StopClient runs at most once
	/// per instance.
	/// </summary>
	private void Disconnect(Error reason)
	{
		Debug.Log("NetworkStateClient.Disconnect " + reason);
		if (this.state != NetworkStateClient.State.Disconnecting)
		{
			this.state = NetworkStateClient.State.Disconnecting;
			Services.NetworkManager.StopClient(reason);
		}
	}
	public const float TimeoutTime = 13f;
	/// <summary>
	/// Tick counts only while timeout is zero or above, so this value stops the clock.
	/// </summary>
	public const float TimeoutInfinite = -1f;
	private float timeout;
	private NetworkStateClient.State state;
	/// <summary>
	/// Where a joining client is placed; NetworkStateServer.AssignClientState picks it from the
	/// host's global state.
	/// </summary>
	public enum JoiningState
	{
		Lobby,
		WorldMap,
		Waiting
	}
	private enum State
	{
		Connected,
		WaitingForVersionAccept,
		WaitingForUserNameAccept,
		WaitingForFinalAccept,
		Joined,
		Disconnecting
	}
}
