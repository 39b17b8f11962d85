/*
 * Keeps at most one locally created weather effect alive and mirrors it over the network. Create
 * destroys every active weather first, then instantiates the prefab and starts it. When networking
 * is in use it instantiates through Network.Instantiate plus an enable RPC. Remote peers start
 * their copy in the RPC handler with attackIdVar 0. Destroying through DoDestroy sends a destroy
 * RPC so peers remove their copies too.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MagicWeatherObject : MagicObject
{
    private RpcWrapper<Vector3, float, int> enableRpc;
    private RpcWrapper destroyRpc;
    private static List<MagicWeatherObject> AllActiveWeathers = new List<MagicWeatherObject>();

    public abstract void StartWeather(Vector3 pos, float lifetime, int attackId, byte attackIdVar, bool network);

    protected override void Awake()
    {
        base.Awake();
        networkView.group = (int)NetworkGroup.All;
        // The RPC wrappers exist only while networking is in use; SendDestroy checks for that, and
        // SendEnable is only called on that path.
        if (Services.NetworkManager.NetworkInUse)
        {
            enableRpc = new RpcWrapper<Vector3, float, int>(networkView, RPC_Weather_Enabled);
            destroyRpc = new RpcWrapper(networkView, RPC_Weather_Destroyed);
        }
    }

    [RPC]
    private void RPC_Weather_Enabled(Vector3 pos, float lifetime, int attackId)
    {
        StartWeather(pos, lifetime, attackId, 0, true);
    }

    [RPC]
    private void RPC_Weather_Destroyed()
    {
        Destroy(gameObject);
    }

    private void SendEnable(Vector3 pos, float lifetime, int attackId)
    {
        enableRpc.Call(RPCMode.Others, pos, lifetime, attackId);
    }

    protected void SendDestroy()
    {
        if (destroyRpc != null)
        {
            destroyRpc.Call(RPCMode.Others);
        }
    }

    protected void DoDestroy()
    {
        AllActiveWeathers.Remove(this);
        SendDestroy();
        Destroy(gameObject);
    }

    protected override void OnDestroy()
    {
        // Covers objects destroyed without DoDestroy, such as by the destroy RPC.
        if (AllActiveWeathers.Contains(this))
        {
            AllActiveWeathers.Remove(this);
        }
        base.OnDestroy();
    }

    public static void Create(MagicWeatherObject prefab, Vector3 pos, int attackId, byte attackIdVar, float lifetime, bool network)
    {
        if (!network)
        {
            // Walks backwards because DoDestroy removes entries from this list.
            for (int i = AllActiveWeathers.Count - 1; i >= 0; i--)
            {
                if (AllActiveWeathers[i] != null)
                {
                    AllActiveWeathers[i].DoDestroy();
                }
                else
                {
                    Debug.LogWarning("AllActiveWeathers[" + i + "] is null");
                }
            }
        }
        MagicWeatherObject obj = null;
        if (!network && Services.NetworkManager.NetworkInUse)
        {
            obj = (MagicWeatherObject)Network.Instantiate(prefab, pos, Quaternion.identity, (int)NetworkGroup.All);
            obj.SendEnable(pos, lifetime, attackId);
        }
        else if (!network)
        {
            obj = (MagicWeatherObject)UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
        }
        // With network set, no object is made here, since remote copies are started by
        // RPC_Weather_Enabled.
        if (obj != null)
        {
            obj.StartWeather(pos, lifetime, attackId, attackIdVar, network);
            AllActiveWeathers.Add(obj);
        }
    }
}
