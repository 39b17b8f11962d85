/*
 * Tracks one peer on the hosting side. The profile constructor stands for the host itself at slot
 * 0 and starts already joined. The NetworkPlayer constructor starts a handshake for a remote
 * client with only group 1 open in both directions. VersionInfoReceived, UserNameReceived and
 * ProfileInfoReceived are expected in that order, each checking the state the previous one left
 * and otherwise dropping the client with BadResponse. AssignClientState then picks a joining
 * target from the global state, opens matching groups and sends JoinComplete, while Tick enforces
 * the 13 second step timeout and finishes joins held back during a scene transition.
 */
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using System;
using UnityEngine;

public class NetworkStateServer
{
	public NetworkPlayer Client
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
	/// <summary>
	/// True when SlotIndex is 0, which the host constructor sets; a remote client starts at -1.
	/// </summary>
	public bool IsServer
	{
		get
		{
			return this.SlotIndex == 0;
		}
	}
	/// <summary>
	/// Host entry: Client is left unset and timeout is -1, so Tick never times it out.
	/// </summary>
	public NetworkStateServer(IPeerProfile profile)
	{
		Debug.Log("NetworkStateServer.NetworkStateServer ");
		this.state = NetworkStateServer.State.JoinedGame;
		this.timeout = -1f;
		this.SlotIndex = 0;
		this.UserId = new NetworkUserId(Network.player, this.SlotIndex);
		this.UserId.Profile = profile;
	}
	public NetworkStateServer(NetworkPlayer client)
	{
		Debug.Log("NetworkStateServer.NetworkStateServer(client) ");
		this.Client = client;
		// Both directions to this client are closed on every group, then group 1 is reopened.
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetReceivingEnabled(this.Client, (int)networkCommunicationGroup, false);
			Network.SetSendingEnabled(this.Client, (int)networkCommunicationGroup, false);
		}
		Network.SetReceivingEnabled(this.Client, 1, true);
		Network.SetSendingEnabled(this.Client, 1, true);
		this.state = NetworkStateServer.State.ValidateVersion;
		this.timeout = 0f;
		// -1 means no slot yet, which also keeps IsServer false during the handshake.
		this.SlotIndex = -1;
	}
	public void PauseHeartbeat()
	{
	}
	public void ResumeHeartbeat()
	{
	}
	public void VersionInfoReceived(string gameVersion, string buildNumber, byte[] checksum)
	{
		Debug.Log("NetworkStateServer.VersionInfoReceived ");
		// The conversion runs before the state check, so a null array or one shorter than 8 bytes
		// throws here in any state.
		long clientChecksum = BitConverter.ToInt64(checksum, 0);
		if (this.state == NetworkStateServer.State.ValidateVersion)
		{
			bool accepted = true;
			// Only game version and database checksum decide acceptance; a build number difference
			// produces at most a warning.
			if (gameVersion != Services.GameVersion || clientChecksum != Services.StaticDatabase.GetChecksum())
			{
				accepted = false;
				// Outside release builds each mismatch is logged and then accepted anyway; in a
				// release build it disconnects with GameVersion.
				if (!Services.ReleaseBuild)
				{
					if (gameVersion != Services.GameVersion)
					{
						UnityEngine.Debug.LogError(string.Concat(new string[]
						{
							"The game versions does not match! Client: ",
							gameVersion,
							" Server: ",
							Services.GameVersion
						}));
					}
					if (buildNumber != Services.BuildNumber)
					{
						UnityEngine.Debug.LogWarning(string.Concat(new string[]
						{
							"The build numbers do not match! Client: ",
							buildNumber,
							" Server: ",
							Services.BuildNumber
						}));
					}
					if (clientChecksum != Services.StaticDatabase.GetChecksum())
					{
						UnityEngine.Debug.LogError("The database checksums do not match. Scene, and/or item ids may not be in sync.");
					}
					accepted = true;
				}
			}
			if (accepted)
			{
				Services.NetworkManager.GameVersionAccepted(this.Client);
				this.state = NetworkStateServer.State.ValidateUser;
				this.timeout = 0f;
			}
			else
			{
				this.DisconnectUser(Error.GameVersion);
			}
		}
		else
		{
			Debug.LogError(string.Concat(new string[]
			{
				"Unexpected VersionInfoReceived call. State ",
				this.state.ToString(),
				" gameVersion ",
				gameVersion,
				" buildNumber ",
				buildNumber,
				" checksum ",
				clientChecksum.ToString(Services.DataCulture)
			}));
			this.DisconnectUser(Error.BadResponse);
		}
	}
	public void UserNameReceived(IBuddy buddy)
	{
		Debug.Log("NetworkStateServer.UserNameReceived " + buddy);
		if (this.state == NetworkStateServer.State.ValidateUser)
		{
			this.SlotIndex = -1;
			PlayerSlotMatch playerSlotMatch = PlayerSlotMatch.NotAllowed;
			// Keeps the slot with the highest match status. The strict comparison keeps the lower
			// index on ties, and a slot that only reaches NotAllowed is never picked. Example: if
			// slots 1 and 3 both return the best status, SlotIndex ends as 1.
			for (int i = 0; i < Services.NetworkManager.PlayerSlotCount; i++)
			{
				PlayerSlot playerSlot = Services.NetworkManager.GetPlayerSlot(i);
				PlayerSlotMatch matchStatus = playerSlot.GetMatchStatus(buddy);
				if (matchStatus > playerSlotMatch)
				{
					playerSlotMatch = matchStatus;
					this.SlotIndex = i;
				}
			}
			Debug.Log("Selected SlotIndex " + this.SlotIndex);
			if (this.SlotIndex >= 0)
			{
				this.UserId = new NetworkUserId(this.Client, this.SlotIndex);
				PlayerSlot playerSlot2 = Services.NetworkManager.GetPlayerSlot(this.SlotIndex);
				// The slot is marked occupied before the profile arrives, so another client
				// matching meanwhile gets NotAllowed from it.
				playerSlot2.IsOccupied = true;
				Services.LocalProfile.SaveIfStranger(buddy);
				// Passes the host's LocalProfile along with the accepted user's id and buddy.
				Services.NetworkManager.UserAccepted(this.UserId, buddy, Services.LocalProfile);
				this.state = NetworkStateServer.State.ReceiveProfileData;
				this.timeout = 0f;
			}
			else
			{
				this.DisconnectUser(Error.ServerIsFull);
			}
		}
		else
		{
			Debug.LogError(string.Concat(new object[]
			{
				"Unexpected UserNameReceived call. State ",
				this.state.ToString(),
				" buddy ",
				buddy
			}));
			this.DisconnectUser(Error.BadResponse);
		}
	}
	public void ProfileInfoReceived(IPeerProfile profile)
	{
		Debug.Log("NetworkStateServer.ProfileInfoReceived ");
		if (this.state == NetworkStateServer.State.ReceiveProfileData)
		{
			this.UserId.Profile = profile;
			// A join finishing mid scene transition is parked in WaitingForStableState; Tick calls
			// AssignClientState once the global state is anything else.
			if (Services.State == GlobalState.SceneTransition)
			{
				this.state = NetworkStateServer.State.WaitingForStableState;
				Debug.Log("Joined during a scene transition. Waiting.");
			}
			else
			{
				this.AssignClientState();
			}
			// Set after both branches, so a parked client waits out the transition without timing
			// out.
			this.timeout = -1f;
		}
		else
		{
			Debug.LogError("Unexpected ProfileInfoReceived call. State " + this.state);
			this.DisconnectUser(Error.BadResponse);
		}
	}
	/// <summary>
	/// Maps the host's global state to a target: Splash and MainMenu give Lobby, WorldMap gives
	/// WorldMap, and Level, SceneTransition or any unlisted state give Waiting.
	/// </summary>
	private void AssignClientState()
	{
		NetworkStateClient.JoiningState targetState;
		switch (Services.State)
		{
		case GlobalState.Splash:
		case GlobalState.MainMenu:
			targetState = NetworkStateClient.JoiningState.Lobby;
			this.state = NetworkStateServer.State.JoinedGame;
			break;
		case GlobalState.WorldMap:
			targetState = NetworkStateClient.JoiningState.WorldMap;
			this.state = NetworkStateServer.State.EnterWorldMap;
			break;
		case GlobalState.Level:
		case GlobalState.SceneTransition:
			targetState = NetworkStateClient.JoiningState.Waiting;
			this.state = NetworkStateServer.State.WaitForLevelFinish;
			break;
		default:
			targetState = NetworkStateClient.JoiningState.Waiting;
			this.state = NetworkStateServer.State.WaitForLevelFinish;
			UnityEngine.Debug.LogError("Unexpected state '" + Services.State + "'. Assuming SceneTransition");
			break;
		}
		Debug.Log("Client assigned to state " + targetState);
		this.SetCommunicationGroups(targetState);
		// Only WorldMap joiners get the wizard id, and it is sent ahead of JoinComplete.
		if (targetState == NetworkStateClient.JoiningState.WorldMap)
		{
			Services.NetworkManager.SendWorldMapWizardId(this.Client);
		}
		Services.NetworkManager.JoinComplete(this.Client, targetState);
	}
	/// <summary>
	/// Mirrors NetworkStateClient.SetCommunicationGroup for this client's connection; the host
	/// entry returns early because it has no remote Client.
	/// </summary>
	public void SetCommunicationGroup(SceneId newScene)
	{
		if (this.IsServer)
		{
			return;
		}
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetReceivingEnabled(this.Client, (int)networkCommunicationGroup, false);
			Network.SetSendingEnabled(this.Client, (int)networkCommunicationGroup, false);
		}
		if (newScene.IsLevelScene)
		{
			Network.SetReceivingEnabled(this.Client, 3, true);
			Network.SetSendingEnabled(this.Client, 3, true);
			Network.SetReceivingEnabled(this.Client, 4, true);
			Network.SetSendingEnabled(this.Client, 4, true);
			Network.SetReceivingEnabled(this.Client, 5, true);
			Network.SetSendingEnabled(this.Client, 5, true);
			Network.SetReceivingEnabled(this.Client, 8, true);
			Network.SetSendingEnabled(this.Client, 8, true);
		}
		else
		{
			Network.SetReceivingEnabled(this.Client, 7, true);
			Network.SetSendingEnabled(this.Client, 7, true);
		}
		Network.SetReceivingEnabled(this.Client, 1, true);
		Network.SetSendingEnabled(this.Client, 1, true);
		Network.SetReceivingEnabled(this.Client, 2, true);
		Network.SetSendingEnabled(this.Client, 2, true);
		Network.SetReceivingEnabled(this.Client, 6, true);
		Network.SetSendingEnabled(this.Client, 6, true);
	}
	/// <summary>
	/// Groups opened per target, always alongside group 1: Lobby adds 2, WorldMap adds 2, 6 and 7,
	/// Waiting adds 2 and 9.
	/// </summary>
	private void SetCommunicationGroups(NetworkStateClient.JoiningState targetState)
	{
		for (NetworkCommunicationGroup networkCommunicationGroup = NetworkCommunicationGroup.Default; networkCommunicationGroup < NetworkCommunicationGroup.Count; networkCommunicationGroup++)
		{
			Network.SetReceivingEnabled(this.Client, (int)networkCommunicationGroup, false);
			Network.SetSendingEnabled(this.Client, (int)networkCommunicationGroup, false);
		}
		if (targetState == NetworkStateClient.JoiningState.Lobby)
		{
			Network.SetReceivingEnabled(this.Client, 2, true);
			Network.SetSendingEnabled(this.Client, 2, true);
		}
		else if (targetState == NetworkStateClient.JoiningState.WorldMap)
		{
			Network.SetReceivingEnabled(this.Client, 7, true);
			Network.SetSendingEnabled(this.Client, 7, true);
			Network.SetReceivingEnabled(this.Client, 6, true);
			Network.SetSendingEnabled(this.Client, 6, true);
			Network.SetReceivingEnabled(this.Client, 2, true);
			Network.SetSendingEnabled(this.Client, 2, true);
		}
		else if (targetState == NetworkStateClient.JoiningState.Waiting)
		{
			Network.SetReceivingEnabled(this.Client, 9, true);
			Network.SetSendingEnabled(this.Client, 9, true);
			Network.SetReceivingEnabled(this.Client, 2, true);
			Network.SetSendingEnabled(this.Client, 2, true);
		}
		Network.SetReceivingEnabled(this.Client, 1, true);
		Network.SetSendingEnabled(this.Client, 1, true);
	}
	private void JoiningOtherPlayers()
	{
		Services.NetworkManager.SendJoinMessage(this.Client, this.SlotIndex, this.UserId.Profile);
	}
	/// <summary>
	/// Drops the client with OperationFailed through the same guarded path as other failures.
	/// </summary>
	public void Stop()
	{
		this.DisconnectUser(Error.OperationFailed);
	}
	/// <summary>
	/// Only records the state; unlike DisconnectUser it does not ask NetworkManager to drop the
	/// client, and reason is unused.
	/// </summary>
	public void Disconnected(Error reason)
	{
		Debug.Log("NetworkStateServer.Disconnected ");
		if (this.state == NetworkStateServer.State.Disconnecting)
		{
			return;
		}
		this.state = NetworkStateServer.State.Disconnecting;
		this.timeout = -1f;
	}
	/// <summary>
	/// The Disconnecting guard makes NetworkManager.DisconnectUser run at most once per client,
	/// even if a timeout and a bad message both reach it.
	/// </summary>
	private void DisconnectUser(Error reason)
	{
		Debug.Log("NetworkStateServer.DisconnectUser ");
		if (this.state != NetworkStateServer.State.Disconnecting)
		{
			this.state = NetworkStateServer.State.Disconnecting;
			this.timeout = -1f;
			Services.NetworkManager.DisconnectUser(this.Client, reason);
		}
	}
	public void Tick()
	{
		if (this.state != NetworkStateServer.State.Disconnecting && this.timeout >= 0f)
		{
			this.timeout += Time.deltaTime;
			if (this.timeout > 13f)
			{
				this.DisconnectUser(Error.ConnectionTimedOut);
			}
		}
		// Checked on every tick regardless of the timeout, so a parked join resumes on the first
		// tick after the transition ends.
		if (this.state == NetworkStateServer.State.WaitingForStableState && Services.State != GlobalState.SceneTransition)
		{
			this.AssignClientState();
		}
	}
	public const float TimeoutTime = 13f;
	public const float TimeoutInfinite = -1f;
	private float timeout;
	private NetworkStateServer.State state;
	private enum State
	{
		ValidateVersion,
		ValidateUser,
		SendGameData,
		ReceiveProfileData,
		WaitingForStableState,
		EnterLobby,
		EnterWorldMap,
		WaitForLevelFinish,
		JoinedGame,
		Disconnecting
	}
}
