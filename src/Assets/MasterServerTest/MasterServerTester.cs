/*
 * Stress-tests master server registration by running twenty rounds of starting a local server,
 * registering a host, waiting for a reply, then unregistering and disconnecting. One coroutine on
 * the scheduler's manager drives the rounds by polling two flags. Unity's OnServerInitialized
 * message sets serverStarted. Either master server callback, or the Ignore button, sets
 * operationDone. Each wait yields one frame at a time, so a reply that never arrives stalls the
 * test until the button is pressed.
 */
using Coroutines;
using System.Collections;
using UnityEngine;

public class MasterServerTester : MonoBehaviour
{
	[SerializeField]
	private CoroutineScheduler _coroutineScheduler;

	[SerializeField]
	private UnityMasterServer _masterServer;

	[SerializeField]
	private int _waitDelay = 1;

	private bool serverStarted;

	private bool operationDone;

	private void Start()
	{
		_coroutineScheduler.CoroutineManager.StartCoroutine(ServerTest());
	}

	private static string GetTime()
	{
		System.DateTime now = System.DateTime.Now;
		return $"{now.Hour:00}:{now.Minute:00}:{now.Second:00}.{now.Millisecond:000} ";
	}

	private IEnumerator ServerTest()
	{
		UnityMasterServer server = _masterServer;
		for (int i = 0; i < 20; i++)
		{
			serverStarted = false;
			// Allows two connections on port 27150, with NAT punchthrough requested by the third
			// argument.
			Network.InitializeServer(2, 27150, true);
			while (!serverStarted)
			{
				yield return null;
			}
			Debug.Log(GetTime() + "Server started");
			// The handlers are kept in locals so that these exact instances can be detached after
			// the wait; otherwise handlers from earlier rounds would pile up on the server's
			// events.
			System.Action<NetworkConnectionError> failedToConnectToMasterServerMethod = delegate
			{
				operationDone = true;
			};
			System.Action<MasterServerEvent> masterServerEventMethod = delegate
			{
				operationDone = true;
			};
			server.FailedToConnectToMasterServer += failedToConnectToMasterServerMethod;
			server.MasterServerEvent += masterServerEventMethod;
			// The flag is cleared after subscribing and before RegisterHost, so only a reply to
			// this round's registration ends the wait.
			operationDone = false;
			Debug.Log(GetTime() + "Register " + i);
			server.RegisterHost("MasterServerTest_agAehetk", "game" + i);
			while (!operationDone)
			{
				yield return null;
			}
			server.FailedToConnectToMasterServer -= failedToConnectToMasterServerMethod;
			server.MasterServerEvent -= masterServerEventMethod;
			Debug.Log(GetTime() + "Unregister " + i);
			server.UnregisterHost();
			Network.Disconnect();
			// Pauses _waitDelay frames between rounds (one by default); zero or a negative value
			// skips the pause.
			for (int j = 0; j < _waitDelay; j++)
			{
				yield return null;
			}
		}
		Debug.Log(GetTime() + "Done!");
		yield return null;
	}

	private void OnServerInitialized()
	{
		serverStarted = true;
	}

	private void OnFailedToConnectToMasterServer(NetworkConnectionError error)
	{
		Debug.Log(GetTime() + "UnityMasterServer.OnFailedToConnectToMasterServer " + error);
	}

	private void OnMasterServerEvent(MasterServerEvent serverEvent)
	{
		Debug.Log(GetTime() + "UnityMasterServer.OnMasterServerEvent " + serverEvent);
	}

	private void OnGUI()
	{
		if (GUILayout.Button("Ignore"))
		{
			operationDone = true;
		}
	}
}
