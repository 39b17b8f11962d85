using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries magics over the network. The object linked in Services owns the NetworkView and
/// receives the RPCs; every magic gets its own link (a NetworkMagic on the "Magics" child) which
/// it uses as its INetworkMagicImpl. Without peers nothing is sent; events from peers are handed
/// straight to the magic with the same network index.
/// </summary>
[AddComponentMenu("iMagicka/Network/Network magic")]
public class NetworkMagic : MonoBehaviour, INetworkMagicImpl
{
    private class RemoteInvokation
    {
        public IEntity entity;
        public IMagic.InvokationData data;
        public Vector3 position;
        public NetworkPlayer owner;
    }

    // Root only
    private Dictionary<int, NetworkMagic> links = new Dictionary<int, NetworkMagic>();
    private List<NetworkMagic> allLinks = new List<NetworkMagic>();
    private GameObject linkObject;
    private RpcWrapper<int, int, NetworkViewID, Vector3, byte[]> startRpc;
    private RpcWrapper<int, int, Vector3> updateRpc;
    private RpcWrapper<int, int> stopRpc;
    private RpcWrapper<int, int> cancelRpc;
    private RpcWrapper<int, int, float, float> dataRpc;
    private RpcWrapper<int, int, NetworkViewID> networkIdRpc;
    private RpcWrapper<int, int, int, byte[]> eventRpc;
    private RpcWrapper<int, byte[]> rawEventRpc;
    private RpcWrapper<int, Vector3> showInfoRpc;
    private RpcWrapper<int, NetworkViewID, Vector3, byte[]> quickInvokeRpc;

    // Link only
    private NetworkMagic root;
    private int magicIndex = -1;
    private IMagic magic;
    private Dictionary<int, RemoteInvokation> running = new Dictionary<int, RemoteInvokation>();

    #region Root

    /// <summary>
    /// Makes the network link of a magic.
    /// </summary>
    public INetworkMagicImpl MakeLink(IMagic forMagic)
    {
        if (linkObject == null)
        {
            linkObject = new GameObject("Magics");
            linkObject.transform.parent = transform;
        }

        NetworkMagic link = linkObject.AddComponent<NetworkMagic>();
        link.root = this;
        int index = forMagic.SpawnerObject != null ? forMagic.SpawnerObject.NetworkIndex : -1;
        link.EnableForMagic(index, forMagic);
        allLinks.Add(link);
        return link;
    }

    private void SetupRpcs()
    {
        if (startRpc != null || networkView == null)
        {
            return;
        }

        startRpc = new RpcWrapper<int, int, NetworkViewID, Vector3, byte[]>(networkView, RPC_NetworkMagic_Start);
        updateRpc = new RpcWrapper<int, int, Vector3>(networkView, RPC_NetworkMagic_Update);
        stopRpc = new RpcWrapper<int, int>(networkView, RPC_NetworkMagic_Stop);
        cancelRpc = new RpcWrapper<int, int>(networkView, RPC_NetworkMagic_Cancel);
        dataRpc = new RpcWrapper<int, int, float, float>(networkView, RPC_NetworkMagic_Data);
        networkIdRpc = new RpcWrapper<int, int, NetworkViewID>(networkView, RPC_NetworkMagic_NetworkId);
        eventRpc = new RpcWrapper<int, int, int, byte[]>(networkView, RPC_NetworkMagic_Event);
        rawEventRpc = new RpcWrapper<int, byte[]>(networkView, RPC_NetworkMagic_RawEvent);
        showInfoRpc = new RpcWrapper<int, Vector3>(networkView, RPC_NetworkMagic_ShowInfo);
        quickInvokeRpc = new RpcWrapper<int, NetworkViewID, Vector3, byte[]>(networkView, RPC_NetworkMagic_QuickInvoke);
    }

    private NetworkMagic GetLink(int index)
    {
        NetworkMagic link;
        if (links.TryGetValue(index, out link))
        {
            return link;
        }

        IMagicInfo info = Services.StaticDatabase.GetMagicForId(index);
        if (info == null)
        {
            Debug.LogWarning("Network event for unknown magic " + index);
            return null;
        }

        Services.LogicData.Magics.GetMagicForInfo(info).EnableNetwork();
        links.TryGetValue(index, out link);
        return link;
    }

    private static IEntity GetEntity(NetworkViewID id, out bool found)
    {
        found = true;
        if (id == NetworkEntity.NullId)
        {
            return null;
        }
        IEntity entity = NetworkEntity.GetEntityForId(id).Entity;
        found = entity != null;
        return entity;
    }

    private bool CanSend
    {
        get
        {
            if (magicIndex < 0 || root == null || !Services.NetworkManager.NetworkInUse)
            {
                return false;
            }
            root.SetupRpcs();
            return root.startRpc != null;
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Start(int index, int stateId, NetworkViewID casterId, Vector3 position, byte[] elements, NetworkMessageInfo info)
    {
        NetworkMagic link = GetLink(index);
        bool found;
        IEntity caster = GetEntity(casterId, out found);
        if (link == null || !found)
        {
            return;
        }

        List<Element> elementList = Services.LogicData.Elements.DeserializeElementList(elements);
        IMagic.InvokationData data = link.magic.DoInvoke(caster, position, elementList, true, stateId);
        if (data.mode == MagicContinueMode.Continue || data.mode == MagicContinueMode.AlwaysContinue)
        {
            RemoteInvokation remote = new RemoteInvokation();
            remote.entity = caster;
            remote.data = data;
            remote.data.network = true;
            remote.position = position;
            remote.owner = info.sender;
            link.running[data.magicId] = remote;
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Update(int index, int stateId, Vector3 position)
    {
        NetworkMagic link = GetLink(index);
        RemoteInvokation remote;
        if (link != null && link.running.TryGetValue(stateId, out remote))
        {
            remote.position = position;
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Stop(int index, int stateId)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.EndRemote(stateId, false);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Cancel(int index, int stateId)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.EndRemote(stateId, true);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Data(int index, int id, float data1, float data2)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.magic.ReceiveData(id, data1, data2);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_NetworkId(int index, int id, NetworkViewID viewId)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.magic.RecieveNetworkId(id, viewId);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_Event(int index, int magicId, int id, byte[] data)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.magic.ReceiveEvent(magicId, id, data);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_RawEvent(int index, byte[] data)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.magic.ReceiveRawEvent(data);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_ShowInfo(int index, Vector3 position)
    {
        NetworkMagic link = GetLink(index);
        if (link != null)
        {
            link.magic.ShowInfo(null, position, true);
        }
    }

    [RPC]
    private void RPC_NetworkMagic_QuickInvoke(int index, NetworkViewID casterId, Vector3 position, byte[] elements)
    {
        NetworkMagic link = GetLink(index);
        bool found;
        IEntity caster = GetEntity(casterId, out found);
        if (link == null || caster == null || caster.LogicModifier == null)
        {
            return;
        }

        // The cast itself sends its own effects; the other peers only see the cast hooks.
        caster.LogicModifier.CastMagicHook(link.magic.SpawnerObject, Services.LogicData.Elements.DeserializeElementList(elements));
    }

    private void OnPlayerDisconnected(NetworkPlayer player)
    {
        StopForOwner(player);
    }

    private void FixedUpdate()
    {
        if (root != null || PauseableBehaviour.Paused)
        {
            return;
        }

        foreach (NetworkMagic link in allLinks)
        {
            link.UpdateRemotes();
        }
    }

    #endregion

    #region Link

    private void UpdateRemotes()
    {
        if (running.Count == 0)
        {
            return;
        }

        foreach (RemoteInvokation remote in new List<RemoteInvokation>(running.Values))
        {
            remote.data.dt = Time.deltaTime;
            magic.DoUpdate(remote.entity, remote.position, remote.data);
        }
    }

    private void EndRemote(int stateId, bool cancel)
    {
        RemoteInvokation remote;
        if (!running.TryGetValue(stateId, out remote))
        {
            return;
        }

        running.Remove(stateId);
        if (cancel)
        {
            magic.DoCancel(remote.entity, remote.data);
        }
        else
        {
            magic.DoStop(remote.entity, remote.data);
        }
    }

    #endregion

    #region INetworkMagicImpl

    public void StopForOwner(NetworkPlayer owner)
    {
        if (root == null)
        {
            foreach (NetworkMagic link in allLinks)
            {
                link.StopForOwner(owner);
            }
            return;
        }

        List<int> ended = new List<int>();
        foreach (KeyValuePair<int, RemoteInvokation> pair in running)
        {
            if (pair.Value.owner == owner)
            {
                ended.Add(pair.Key);
            }
        }
        foreach (int id in ended)
        {
            EndRemote(id, true);
        }
    }

    public void EnableForMagic(int newId, IMagic magic)
    {
        this.magicIndex = newId;
        this.magic = magic;
        if (root != null && newId >= 0)
        {
            root.links[newId] = this;
        }
    }

    public void StartMagic(IMagic.InvokationData data, IEntity entity, Vector3 pos, List<Element> elements)
    {
        if (CanSend)
        {
            root.startRpc.Call(RPCMode.Others, magicIndex, data.magicId, NetworkEntity.GetIdForEntity(entity), pos, Services.LogicData.Elements.SerializeElementList(elements));
        }
    }

    public void UpdateMagic(int id, Vector3 pos)
    {
        if (CanSend)
        {
            root.updateRpc.Call(RPCMode.Others, magicIndex, id, pos);
        }
    }

    public void StopMagic(int id)
    {
        if (CanSend)
        {
            root.stopRpc.Call(RPCMode.Others, magicIndex, id);
        }
    }

    public void CancelMagic(int id)
    {
        if (CanSend)
        {
            root.cancelRpc.Call(RPCMode.Others, magicIndex, id);
        }
    }

    public void SendData(int id, float data1, float data2)
    {
        if (CanSend)
        {
            root.dataRpc.Call(RPCMode.Others, magicIndex, id, data1, data2);
        }
    }

    public void SendNetworkId(int id, NetworkViewID viewId)
    {
        if (CanSend)
        {
            root.networkIdRpc.Call(RPCMode.Others, magicIndex, id, viewId);
        }
    }

    public void SendEvent(int magicId, int id, byte[] data)
    {
        if (CanSend)
        {
            root.eventRpc.Call(RPCMode.Others, magicIndex, magicId, id, data);
        }
    }

    public void SendRawEvent(byte[] data)
    {
        if (CanSend)
        {
            root.rawEventRpc.Call(RPCMode.Others, magicIndex, data);
        }
    }

    public void ShowInfo(Vector3 pos)
    {
        if (CanSend)
        {
            root.showInfoRpc.Call(RPCMode.Others, magicIndex, pos);
        }
    }

    public void SignalQuickInvoke(IEntity entity, Vector3 pos, List<Element> elements)
    {
        if (CanSend)
        {
            root.quickInvokeRpc.Call(RPCMode.Others, magicIndex, NetworkEntity.GetIdForEntity(entity), pos, Services.LogicData.Elements.SerializeElementList(elements));
        }
    }

    #endregion
}
