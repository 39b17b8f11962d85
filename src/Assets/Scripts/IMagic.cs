using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A runtime magic made from an IMagicInfo. Callers use Invoke/Update/Stop/Cancel and
/// QuickInvoke; the magics themselves implement the Do* methods and the Receive* methods
/// which rebuild what happens on the other peers.
/// </summary>
public abstract class IMagic
{
    public struct InvokationData
    {
        public int magicId;
        public bool network;
        public MagicContinueMode mode;
        public float dt;
    }

    public struct QuickInvokationData
    {
        public IEntity caster;
        public Vector3 position;
        public List<Element> elements;
        public byte attackIdVar;
    }

    private IMagicInfo spawnerObject;

    private INetworkMagicImpl networkImpl;

    protected IMagic(IMagicInfo spawner)
    {
        spawnerObject = spawner;
    }

    public IMagicInfo SpawnerObject
    {
        get { return spawnerObject; }
    }

    public abstract bool CanSwitchElements { get; }

    public abstract InfoObject NameInfo { get; }

    INetworkMagicImpl NetworkImpl
    {
        get
        {
            if (networkImpl == null)
            {
                NetworkMagic networkMagic = Services.NetworkMagic;
                if (networkMagic == null)
                {
                    return null;
                }
                networkImpl = networkMagic.MakeLink(this);
            }
            return networkImpl;
        }
    }

    /// <summary>
    /// Binds this magic to its network link at once, so that events from other peers find it.
    /// </summary>
    public void EnableNetwork()
    {
        networkImpl = NetworkImpl;
    }

    #region Implementation

    public abstract InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId);

    public virtual bool DoUpdate(IEntity caster, Vector3 position, InvokationData data)
    {
        return false;
    }

    public virtual void DoStop(IEntity caster, InvokationData data)
    {
    }

    public virtual void DoCancel(IEntity caster, InvokationData data)
    {
    }

    public virtual bool CanInvoke(IEntity caster, Vector3 position, List<Element> elements)
    {
        return true;
    }

    public virtual void QuickInvoke(QuickInvokationData data)
    {
        if (data.caster != null && data.caster.LogicModifier != null)
        {
            data.caster.LogicModifier.CastMagicHook(spawnerObject, data.elements);
        }

        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.SignalQuickInvoke(data.caster, data.position, data.elements);
        }
    }

    public virtual void ShowInfo(IEntity caster, Vector3 position, bool network)
    {
        InfoObject prefab = NameInfo;
        if (prefab != null)
        {
            Object.Instantiate(prefab, position, Quaternion.identity);
        }

        if (!network)
        {
            INetworkMagicImpl impl = NetworkImpl;
            if (impl != null)
            {
                impl.ShowInfo(position);
            }
        }
    }

    #endregion

    #region Calls

    public InvokationData Invoke(IEntity caster, Vector3 position, List<Element> elements)
    {
        if (caster != null && caster.LogicModifier != null)
        {
            caster.LogicModifier.CastMagicHook(spawnerObject, elements);
        }

        InvokationData data = DoInvoke(caster, position, elements, false, -1);
        Services.LevelManager.LevelData.FireOnMagicEvent(-1, caster, spawnerObject, elements);

        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.StartMagic(data, caster, position, elements);
        }

        return data;
    }

    public bool Update(IEntity caster, Vector3 position, InvokationData data)
    {
        if (data.dt <= 0f)
        {
            data.dt = Time.deltaTime;
        }

        bool result = DoUpdate(caster, position, data);

        if (!data.network)
        {
            INetworkMagicImpl impl = NetworkImpl;
            if (impl != null)
            {
                impl.UpdateMagic(data.magicId, position);
            }
        }

        return result;
    }

    public void Stop(IEntity caster, InvokationData data)
    {
        DoStop(caster, data);
        Services.LevelManager.LevelData.FireOnStopMagicEvent(-1, caster, spawnerObject, false);

        if (!data.network)
        {
            INetworkMagicImpl impl = NetworkImpl;
            if (impl != null)
            {
                impl.StopMagic(data.magicId);
            }
        }
    }

    public void Cancel(IEntity caster, InvokationData data)
    {
        DoCancel(caster, data);
        Services.LevelManager.LevelData.FireOnStopMagicEvent(-1, caster, spawnerObject, true);

        if (!data.network)
        {
            INetworkMagicImpl impl = NetworkImpl;
            if (impl != null)
            {
                impl.CancelMagic(data.magicId);
            }
        }
    }

    public static QuickInvokationData MakeQuickInvokation(IEntity caster, Vector3 position, List<Element> elements)
    {
        QuickInvokationData data = new QuickInvokationData();
        data.caster = caster;
        data.position = position;
        data.elements = elements;
        data.attackIdVar = 0;
        return data;
    }

    #endregion

    #region Network

    protected void SendRawEvent(byte[] data)
    {
        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.SendRawEvent(data);
        }
    }

    protected void SendData(int id, float data1, float data2)
    {
        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.SendData(id, data1, data2);
        }
    }

    protected void SendEvent(int magicId, int id, byte[] data)
    {
        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.SendEvent(magicId, id, data);
        }
    }

    protected void SendNetworkId(int id, NetworkViewID viewId)
    {
        INetworkMagicImpl impl = NetworkImpl;
        if (impl != null)
        {
            impl.SendNetworkId(id, viewId);
        }
    }

    public virtual void ReceiveRawEvent(byte[] data)
    {
    }

    public virtual void ReceiveData(int id, float data1, float data2)
    {
    }

    public virtual void ReceiveEvent(int magicId, int id, byte[] data)
    {
    }

    public virtual void RecieveNetworkId(int id, NetworkViewID viewId)
    {
    }

    #endregion
}
