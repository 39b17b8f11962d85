using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The name of a magic floating where it is cast (a prefab each magic names). It shows for a while, or until
/// stopped, then plays out and goes away.
/// </summary>
public class InfoObject : MonoBehaviour
{
    private static List<InfoObject> all = new List<InfoObject>();

    /// <summary>How long it shows before it goes by itself; 0 keeps it until stopped.</summary>
    [SerializeField]
    private float _showTime = 2.0f;

    /// <summary>How long it takes to go once stopped.</summary>
    [SerializeField]
    private float _outTime = 0.5f;

    private float timer;
    private bool stopped;

    /// <summary>Removes every info object there is (when the scene changes).</summary>
    public static void RemoveAll()
    {
        foreach (InfoObject info in all.ToArray())
        {
            if (info != null)
            {
                Destroy(info.gameObject);
            }
        }
        all.Clear();
    }

    public void Stop()
    {
        if (!stopped)
        {
            stopped = true;
            timer = _outTime;
        }
    }

    private void Awake()
    {
        all.Add(this);
        timer = _showTime;
    }

    private void Update()
    {
        if (!stopped && _showTime <= 0f)
        {
            return;
        }
        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            if (stopped)
            {
                Destroy(gameObject);
            }
            else
            {
                Stop();
            }
        }
    }

    private void OnDestroy()
    {
        all.Remove(this);
    }
}
