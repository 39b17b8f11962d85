using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Raw level event")]
public class AEvent_RawEvent : AchievementEventSimple
{
    [SerializeField]
    private int _eventId = -1;

    private void GotEvent(int eventId, params object[] args)
    {
        if (eventId == _eventId)
        {
            SendUnlocked();
        }
    }

    private void SceneLoaded(SceneId scene)
    {
        if (Services.LevelManager.LevelData != null)
            Services.LevelManager.LevelData.OnRaw += GotEvent;
    }

    protected override bool DoEnable()
    {
        Services.SceneLoaded += SceneLoaded;
        if (Services.CurrentScene != null)
        {
            SceneLoaded(Services.CurrentScene);
        }
        return true;
    }

    protected override void DoDisable(bool fromParent)
    {
        Services.SceneLoaded -= SceneLoaded;
    }
}
