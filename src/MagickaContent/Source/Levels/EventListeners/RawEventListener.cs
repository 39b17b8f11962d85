/*
 * Fires OnFire each time the level data raises a raw event with the configured id while the child
 * conditions hold. Unlike the other listeners, it has no count window and never destroys itself.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Event listeners/Raw event")]
public class RawEventListener : LevelEventListenerBase
{
    [SerializeField]
    private int _eventId;

    public override event FireFunc OnFire;

    private void Start()
    {
        Services.LevelManager.LevelData.OnRaw += OnRaw;
    }

    private void OnShouldReset()
    {
        Start();
    }

    private void OnDestroy()
    {
        if (Services.LevelManager.LevelData != null)
            Services.LevelManager.LevelData.OnRaw -= OnRaw;
    }

    private void OnRaw(int id, params object[] args)
    {
        if (id == _eventId && OnFire != null && CanFire)
            OnFire();
    }
}
