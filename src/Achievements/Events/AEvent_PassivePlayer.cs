using UnityEngine;

[AddComponentMenu("iMagicka/Acheivements/Events/Passive player")]
public class AEvent_PassivePlayer : AchievementEventSimple
{
    [SerializeField]
    private int _index;
    private bool gotWizard;
    private bool isActive;
    private SceneId previousScene;

    private bool hasPlayerDoneSomething;

    private void OnMagic(int id, IEntity entity, IMagicInfo magic, System.Collections.Generic.List<Element> elements)
    {
        IEntity assignedEntity = null;
        if (Services.GetWizard(_index) != null)
        {
            assignedEntity = Services.GetWizard(_index).ActualEntity;
        }

        if (magic != null && entity == assignedEntity)
        {
            hasPlayerDoneSomething = true;
        }
    }

    private void UserDisconnected(NetworkUserId player)
    {
        if (player.Index == _index)
        {
            hasPlayerDoneSomething = true;
        }
    }

    private void OnWizardCreation(IWizard wizard)
    {
        if (wizard.Index == _index)
        {
            gameObject.active = true;
            gotWizard = true;
            LevelData levelData = Services.LevelManager.LevelData;
            levelData.OnMagic += OnMagic;
        }
    }

    private void SceneLoaded(SceneId scene)
    {
        bool repeatRun = scene == previousScene;
        previousScene = scene;
        if (!isActive)
        {
            gameObject.active = false;
            return;
        }

        if (scene.IsLevelScene)
        {
            if (!repeatRun)
            {
                hasPlayerDoneSomething = false;
            }
            if (!gotWizard)
            {
                gameObject.active = false;
            }
        }
        else
        {
            hasPlayerDoneSomething = true;
            gotWizard = false;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Services.SceneLoaded += SceneLoaded;
        Services.NetworkManager.UserDisconnected += UserDisconnected;
        LocalWizard.OnWizardCreation += OnWizardCreation;
    }

    protected override void OnDestroy()
    {
        Services.NetworkManager.UserDisconnected -= UserDisconnected;
        Services.SceneLoaded -= SceneLoaded;
        LocalWizard.OnWizardCreation -= OnWizardCreation;
        base.OnDestroy();
    }

    protected override bool DoEnable()
    {
        isActive = true;
        return true;
    }

    protected override void DoDisable(bool fromParent)
    {
        isActive = false;
        gameObject.active = false;
    }

    private void FixedUpdate()
    {
        if (Services.CurrentScene != null && Services.CurrentScene.IsLevelScene)
        {
            if (Services.LevelManager.HasEnded && !hasPlayerDoneSomething && gotWizard)
            {
                SendUnlocked();
                return;
            }
        }
        else
        {
            NGUITools.SetActive(gameObject, false);
            gotWizard = false;
        }

        if (hasPlayerDoneSomething)
        {
            LevelData levelData = Services.LevelManager.LevelData;
            levelData.OnMagic -= OnMagic;
            gameObject.active = false;
            gotWizard = false;
        }
    }
}
