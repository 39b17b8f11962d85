/*
 * Shows up to four lobby preview slots to a client waiting in a multiplayer tavern and animates
 * each player's wizard along a progress track. IntroStarted fills slot 0 with the server user and
 * the other slots from the network manager's user list. It also subscribes to connect and
 * disconnect events, registers a handler for "multiWaitStatus" data and announces the join in
 * chat. While the component is enabled, FixedUpdate sends "multiWaitRequest" every _pollTime
 * seconds. ReceivedStatusUpdate decodes each reply into per-slot targets and death flags, and
 * FixedUpdate walks each wizard toward its target.
 */
using System;
using System.IO;
using UnityEngine;

public class TavernMultiplayerWaiting : TavernScreen
{
	/// <summary>
	/// Per-slot animation state, so Move and Die are started once rather than every tick, and dead
	/// wizards stop moving.
	/// </summary>
	private enum WizardState
	{
		Idle,
		Moving,
		Dead
	}

	[SerializeField]
	private TavernLobbyPreview _tavernLobbyPreviewPrefab;

	[SerializeField]
	private Vector2[] _playerPreviewPositions;

	[SerializeField]
	private TavernLobbyChat _chat;

	[SerializeField]
	private float _pollTime = 1f;

	[SerializeField]
	private Transform _stagePreviewStart;

	[SerializeField]
	private Transform _stagePreviewEnd;

	/// <summary>
	/// Parallel arrays indexed by slot; a slot number matches the network user index used in
	/// UserConnected and UserDisconnected.
	/// </summary>
	private TavernLobbyPreview[] playerPreviews;

	private Vector3[] playerTargets;

	private WizardState[] wizardStates;

	private bool[] hasTarget;

	/// <summary>
	/// Seconds until the next status request; both sending a request and receiving a reply reset it
	/// to _pollTime, so a reply postpones the next request.
	/// </summary>
	private float updatePollTimer;

	/// <summary>
	/// True from intro until the first status reply, which snaps each reported wizard into place
	/// and shrinks it.
	/// </summary>
	private bool firstUpdate;

	public override TavernState StateType
	{
		get
		{
			return TavernState.MultiplayerWaiting;
		}
	}

	private void Awake()
	{
		// The slot count is fixed at four, so _playerPreviewPositions needs at least four entries
		// or the indexing below throws.
		playerPreviews = new TavernLobbyPreview[4];
		playerTargets = new Vector3[playerPreviews.Length];
		hasTarget = new bool[playerPreviews.Length];
		wizardStates = new WizardState[playerPreviews.Length];
		for (int i = 0; i < playerPreviews.Length; i++)
		{
			TavernLobbyPreview tavernLobbyPreview = (TavernLobbyPreview)UnityEngine.Object.Instantiate(_tavernLobbyPreviewPrefab);
			tavernLobbyPreview.transform.parent = base.Root;
			tavernLobbyPreview.transform.localPosition = _playerPreviewPositions[i];
			tavernLobbyPreview.transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
			tavernLobbyPreview.Index = i;
			tavernLobbyPreview.HidePreview();
			playerPreviews[i] = tavernLobbyPreview;
			hasTarget[i] = false;
		}
		_chat.Hide();
		Hide();
		base.enabled = false;
	}

	protected override void IntroStarted(TavernScreen previousState)
	{
		Show();
		_chat.Show();
		// Slot 0 always shows the server user, which is why the loop below starts at 1.
		playerPreviews[0].ShowPreview(Services.NetworkManager.ServerUserId);
		playerPreviews[0].transform.localPosition = _playerPreviewPositions[0];
		playerPreviews[0].transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
		wizardStates[0] = WizardState.Idle;
		for (int i = 1; i < playerPreviews.Length; i++)
		{
			playerPreviews[i].transform.localPosition = _playerPreviewPositions[i];
			playerPreviews[i].transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
			NetworkUserId userId = Services.NetworkManager.GetUserId(i);
			if (userId == null)
			{
				playerPreviews[i].HidePreview();
			}
			else
			{
				playerPreviews[i].ShowPreview(userId);
			}
			wizardStates[i] = WizardState.Idle;
		}
		// These subscriptions are removed again in OutroStarted and OnDestroy.
		Services.NetworkManager.DisconnectedFromServer += DisconnectedFromServer;
		Services.NetworkManager.UserConnected += UserConnected;
		Services.NetworkManager.UserDisconnected += UserDisconnected;
		Services.NetworkManager.RegisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
		Services.NetworkManager.SendChatMessage(Services.TextFetcher.Fetch("Tavern_MultiplayerWaiting_NewPlayerJoined"));
		// Enabling starts FixedUpdate polling; if updatePollTimer is already at or below zero, the
		// first tick sends a request at once.
		base.enabled = true;
		firstUpdate = true;
	}

	protected override void OutroStarted(TavernScreen nextState)
	{
		Services.NetworkManager.UnregisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
		Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
		Services.NetworkManager.UserConnected -= UserConnected;
		Services.NetworkManager.UserDisconnected -= UserDisconnected;
		base.enabled = false;
	}

	private void OnDestroy()
	{
		Services.NetworkManager.UnregisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
		Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
		Services.NetworkManager.UserConnected -= UserConnected;
		Services.NetworkManager.UserDisconnected -= UserDisconnected;
	}

	private void ReceivedStatusUpdate(byte[] data, NetworkMessageInfo info)
	{
		using (MemoryStream input = new MemoryStream(data))
		{
			using (BinaryReader binaryReader = new BinaryReader(input))
			{
				// Reply layout: a count byte, then per entry a player byte, a float progress and a
				// dead byte. Entries for a player of 4 or more are still fully read so the stream
				// stays aligned, then skipped.
				int count = binaryReader.ReadByte();
				while (count-- > 0)
				{
					int player = binaryReader.ReadByte();
					float progress = binaryReader.ReadSingle();
					byte dead = binaryReader.ReadByte();
					if (player < 0 || player >= playerPreviews.Length)
					{
						continue;
					}
					WizardPreview wizard = playerPreviews[player].Wizard;
					// Linear interpolation between the stage transforms, for example progress 0.5
					// gives the midpoint; progress is not clamped.
					Vector3 target = _stagePreviewStart.position + (_stagePreviewEnd.position - _stagePreviewStart.position) * progress;
					target.z = wizard.transform.position.z;
					if (firstUpdate)
					{
						Vector3 localScale = wizard.transform.localScale;
						localScale *= 0.25f;
						wizard.transform.localScale = localScale;
						wizard.transform.position = target;
					}
					hasTarget[player] = true;
					playerTargets[player] = target;
					// A dead flag of 1 plays Die only once; any other value revives a dead wizard
					// to Idle, so FixedUpdate moves it again.
					if (dead == 1)
					{
						if (wizardStates[player] != WizardState.Dead)
						{
							wizardStates[player] = WizardState.Dead;
							wizard.PlayAnimation(BaseGraphics.AnimationType.Die);
						}
					}
					else if (wizardStates[player] == WizardState.Dead)
					{
						wizardStates[player] = WizardState.Idle;
					}
				}
			}
		}
		updatePollTimer = _pollTime;
		firstUpdate = false;
	}

	public override void Back()
	{
		Services.NetworkManager.SendChatMessage(Services.TextFetcher.Fetch("Tavern_MultiplayerWaiting_NewPlayerLeft"));
		Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
		Services.NetworkManager.UserConnected -= UserConnected;
		Services.NetworkManager.UserDisconnected -= UserDisconnected;
		// Stops the client, returns to the Multiplayer screen and clears the remembered host.
		Services.NetworkManager.StopClient(MagickaServerUtil.Error.ClientDisconnect);
		base.Tavern.ChangeTo(TavernState.Multiplayer);
		Services.LocalProfile.LastJoinedHost = MagickaServerUtil.AccountId.Invalid;
	}

	private void DisconnectedFromServer(NetworkDisconnection disconnectReason)
	{
		// The localized message key is built from the converted disconnect reason.
		string text = Services.TextFetcher.Fetch("Network_ConnectionError_" + MagickaServer.Client.Utility.ConvertError(disconnectReason));
		Services.MessageHandler.ShowMessage(text);
		base.Tavern.ChangeTo(TavernState.Multiplayer);
	}

	private void UserConnected(NetworkUserId user)
	{
		playerPreviews[user.Index].ShowPreview(user);
	}

	private void UserDisconnected(NetworkUserId user)
	{
		playerPreviews[user.Index].HidePreview();
	}

	private void FixedUpdate()
	{
		// Time.deltaTime inside FixedUpdate gives the fixed timestep.
		updatePollTimer -= Time.deltaTime;
		if (updatePollTimer < 0f)
		{
			Services.NetworkManager.SendSimpleEvent("multiWaitRequest", string.Empty);
			updatePollTimer = _pollTime;
		}
		for (int i = 0; i < hasTarget.Length; i++)
		{
			if (!hasTarget[i] || wizardStates[i] == WizardState.Dead)
			{
				continue;
			}
			WizardPreview wizard = playerPreviews[i].Wizard;
			Vector3 toTarget = playerTargets[i] - wizard.transform.position;
			// 0.005625 is 0.075 squared, so a wizard within 0.075 units counts as arrived: it
			// casts, drops its target and goes Idle.
			if (toTarget.sqrMagnitude < 0.005625f)
			{
				wizard.PlayAnimation(BaseGraphics.AnimationType.Cast, 2);
				hasTarget[i] = false;
				wizardStates[i] = WizardState.Idle;
				continue;
			}
			if (wizardStates[i] != WizardState.Moving)
			{
				wizardStates[i] = WizardState.Moving;
				wizard.PlayAnimation(BaseGraphics.AnimationType.Move);
			}
			// Flips the sprite whenever the x scale has the same sign as the direction of travel,
			// which keeps the scale sign opposite to the movement.
			if (Mathf.Sign(toTarget.x) == Mathf.Sign(wizard.transform.localScale.x))
			{
				Vector3 localScale = wizard.transform.localScale;
				localScale.x = 0f - localScale.x;
				wizard.transform.localScale = localScale;
			}
			// Beyond 0.25 units the step is normalized to 1 unit per second. Closer in, the raw
			// offset is used, so at 0.1 away it moves 0.1 × dt and slows as it nears the target.
			if (toTarget.magnitude > 0.25f)
			{
				toTarget.Normalize();
			}
			toTarget *= 1f * Time.deltaTime;
			wizard.transform.position += toTarget;
		}
	}
}
