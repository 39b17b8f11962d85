/*
 * Wraps Unity's static MasterServer and the Network NAT facilitator settings behind the
 * IMasterServer interface, so callers can register, list and unregister hosts through an instance.
 * Every property and method forwards straight to the static API, so all instances share the same
 * settings. Awake sets the server and facilitator hosts from environment variables, falling back
 * to loopback, and fixes their ports. Unity's master-server message callbacks are re-raised as C#
 * events.
 */
using System;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class UnityMasterServer : MonoBehaviour, IMasterServer
{
    /// <summary>
    /// Raised from the Unity message callbacks at the end of the class.
    /// </summary>
    public event Action<NetworkConnectionError> FailedToConnectToMasterServer;
    public event Action<MasterServerEvent> MasterServerEvent;

    public bool DedicatedServer
    {
        set { MasterServer.dedicatedServer = value; }
        get { return MasterServer.dedicatedServer; }
    }

    public string IpAddress
    {
        set { MasterServer.ipAddress = value; }
        get { return MasterServer.ipAddress; }
    }

    public int Port
    {
        set { MasterServer.port = value; }
        get { return MasterServer.port; }
    }

    public int UpdateRate
    {
        set { MasterServer.updateRate = value; }
        get { return MasterServer.updateRate; }
    }

    public void ClearHostList()
    {
        MasterServer.ClearHostList();
    }

    public HostData[] PollHostList()
    {
        return MasterServer.PollHostList();
    }

    void Awake()
    {
        // The host comes from IMAGICKA_MASTER_SERVER when it is set; the port is fixed whatever
        // the host.
        MasterServer.ipAddress = System.Environment.GetEnvironmentVariable("IMAGICKA_MASTER_SERVER") ?? "127.0.0.1";
        MasterServer.port = 27151;

        Network.natFacilitatorIP = System.Environment.GetEnvironmentVariable("IMAGICKA_NAT_FACILITATOR") ?? "127.0.0.1";
        Network.natFacilitatorPort = 27152;

        MasterServer.updateRate = 0;
    }

    /// <summary>
    /// Removes this machine's host registration when the component goes away.
    /// </summary>
    void OnDestroy()
    {
        MasterServer.UnregisterHost();
    }

    public void RegisterHost(string gameTypeName, string gameName, string comment)
    {
        MasterServer.RegisterHost(gameTypeName, gameName, comment);
    }

    public void RegisterHost(string gameTypeName, string gameName)
    {
        MasterServer.RegisterHost(gameTypeName, gameName);
    }

    public void RequestHostList(string gameTypeName)
    {
        MasterServer.RequestHostList(gameTypeName);
    }

    public void UnregisterHost()
    {
        MasterServer.UnregisterHost();
    }

    /// <summary>
    /// Unity calls this by name; the warning is logged even when no handler is subscribed.
    /// </summary>
    void OnFailedToConnectToMasterServer(NetworkConnectionError error)
    {
        Debug.LogWarning("UnityMasterServer.OnFailedToConnectToMasterServer " + error);

        if (FailedToConnectToMasterServer != null)
            FailedToConnectToMasterServer(error);
    }

    /// <summary>
    /// Nothing happens with the event unless a handler is subscribed.
    /// </summary>
    void OnMasterServerEvent(MasterServerEvent serverEvent)
    {
        if (MasterServerEvent != null)
            MasterServerEvent(serverEvent);
    }
}
