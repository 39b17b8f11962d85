using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Level event listener")]
public class AEvent_LevelListener : AchievementEventSimple
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    private void GotFire()
    {
        SendUnlocked();
    }

    protected override bool DoEnable()
    {
        _listener.OnFire += GotFire;
        return true;
    }

    protected override void DoDisable(bool fromParent)
    {
        _listener.OnFire -= GotFire;
    }
}
