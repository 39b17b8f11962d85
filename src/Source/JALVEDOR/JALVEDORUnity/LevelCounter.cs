using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple level updatable generic counter.
/// 
/// Dynamically updates all clients during a network session.
/// </summary>
[AddComponentMenu("iMagicka/Level/Generic counter")]
public class LevelCounter : MonoBehaviour
{

    /// <summary>
    /// How to compare values.
    /// </summary>
    public enum CompareMode
    {
        Equal,
        NotEqual,
        Less,
        LessEqual,
        Greater,
        GreaterEqual,
        Between,
        BetweenInclusive,
    }

    /// <summary>
    /// How to update the value.
    /// </summary>
    public enum UpdateMode
    {
        Add,
        Sub,
        Mul,
        Div,
        Mod,
        Set,
    }

    // Persistent delegate for update events.
    public delegate void OnUpdateFunc(int value);
    public event OnUpdateFunc OnUpdate;

    /// <summary>
    /// Static, so entries outlive scenes; a stored counter whose object was destroyed compares
    /// equal to null and is looked up again.
    /// </summary>
    private static Dictionary<string, LevelCounter> foundCounters = new Dictionary<string, LevelCounter>();

    // Reset the counter also when the level is reloaded.
    [SerializeField]
    private bool _resetOnReload = true;

    // The starting state of the counter.
    [SerializeField]
    private int _startCount = 0;

    // Optional network view to use, if not set uses the same view as the level script.
    [SerializeField]
    private NetworkView _useNetworkView = null;


    private int value;
    private RpcWrapper<int> onUpdateRpc;


    private void Awake()
    {
        value = _startCount;
        NetworkView netView = _useNetworkView;
        if (netView == null)
            netView = networkView;

        // Without an active network session, updates stay local and no RPC is sent.
        if (netView != null && Services.NetworkManager.NetworkInUse)
        {
            netView.group = 3;
            onUpdateRpc = new RpcWrapper<int>(netView, LevelCounter_OnUpdated);
        }
    }

    /// <summary>
    /// Resets the object when the play state is reset.
    /// </summary>
    /// <param name="wasReload">Was this a reload or a restart</param>
    private void OnShouldReset(bool wasReload)
    {
        if (_resetOnReload || !wasReload)
        {
            // Awake reassigns value to _startCount and rebuilds onUpdateRpc, so a reload with
            // _resetOnReload false keeps the current count.
            Awake();
        }
    }

    /// <summary>
    /// RPC called when the counter changes.
    /// </summary>
    /// <param name="newValue">New value</param>
    [RPC]
    private void LevelCounter_OnUpdated(int newValue)
    {
        // Repeated values are ignored, so OnUpdate fires only on a real change from a remote peer.
        if (newValue != value)
        {
            value = newValue;
            if (OnUpdate != null)
                OnUpdate(value);
        }
    }

    /// <summary>
    /// Updates the counter.
    /// </summary>
    /// <param name="amount">Amount to update value with.</param>
    /// <param name="mode">How to update the value</param>
    public virtual void UpdateCounter(int amount, UpdateMode mode = UpdateMode.Add)
    {
        switch (mode)
        {
            case UpdateMode.Add:
                value += amount;
                break;

            case UpdateMode.Sub:
                value -= amount;
                break;

            case UpdateMode.Mul:
                value *= amount;
                break;

            case UpdateMode.Div:
                // An amount of zero throws DivideByZeroException here and in Mod, before any
                // client is updated.
                value /= amount;
                break;

            case UpdateMode.Mod:
                value %= amount;
                break;

            case UpdateMode.Set:
                value = amount;
                break;
        }

        // Update clients
        if (onUpdateRpc != null)
            onUpdateRpc.Call(RPCMode.Others, value);

        // RPCMode.Others skips this peer, so local listeners are raised here; unlike the RPC path,
        // this fires even when the value did not change.
        if (OnUpdate != null)
            OnUpdate(value);
    }

    /// <summary>
    /// General purpose comparsion function.
    /// </summary>
    /// <param name="mode">Function to use</param>
    /// <param name="value0">First value to use</param>
    /// <param name="value1">Second value to use</param>
    /// <returns>Result of comparsion function.</returns>
    public bool Compare(CompareMode mode, int value0, int value1)
    {
        switch (mode)
        {
            case CompareMode.Equal:
                return this.value == value0;
            case CompareMode.NotEqual:
                return this.value != value0;
            case CompareMode.Less:
                return this.value < value0;
            case CompareMode.LessEqual:
                return this.value <= value0;
            case CompareMode.Greater:
                return this.value > value0;
            case CompareMode.GreaterEqual:
                return this.value >= value0;
            // Exclusive at both ends; value1 is read only by the two Between modes.
            case CompareMode.Between:
                return this.value > value0 && this.value < value1;
            case CompareMode.BetweenInclusive:
                return this.value >= value0 && this.value <= value1;
        }

        // Any mode outside the listed ones compares as false.
        return false;
    }

    /// <summary>
    ///  Gets current value of the counter.
    /// </summary>
    public int CurrentValue { get { return value; } }

    private static LevelCounter FindCounterInScene(string name)
    {
        GameObject obj = GameObject.Find(name);
        if (obj != null)
            return obj.GetComponent<LevelCounter>();

        return null;
    }

    /// <summary>
    /// Finds a level counter.
    /// </summary>
    /// <param name="name">Name of the counter</param>
    /// <returns>Return a counter of the given name or null if not found</returns>
    public static LevelCounter FindCounter(string name)
    {        
        LevelCounter counter;
        if (!foundCounters.TryGetValue(name, out counter) || counter == null)
        {
            // Only a destroyed cached entry needs removing; the key must be gone before Add, which
            // throws on duplicates.
            if (counter == null)
                foundCounters.Remove(name);

            counter = FindCounterInScene(name);
            if (counter != null)
                foundCounters.Add(name, counter);
            else
                Debug.LogWarning("Counter " + name + " not found in scene.");
        }
        
        return counter;
    }

}
