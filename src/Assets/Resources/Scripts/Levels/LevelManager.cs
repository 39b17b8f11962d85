/*
 * Tracks the current level's horizontal and vertical bounds and drives the end-of-level sequence,
 * with its rewards and network sync. SceneLoaded must run for each new scene: it finds the scene's
 * LevelData, picks the camera, computes the bounds and applies any overlay material. EndLevel
 * locks the view, runs the local wizard off screen, updates the local profile and requests the
 * levelEnd sync point; FixedUpdate then shows the end screen once that point unlocks and the
 * wizard has left the view. Deaths and score changes travel as simple network events whose
 * handlers are registered in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour, ILevelManager
{
    /// <summary>
    /// Name of the sync point requested in EndLevel and cleared when a new scene loads.
    /// </summary>
    public static readonly string SyncPointId = "levelEnd";

    [SerializeField]
    private WorldPressentation _worldPressentation;
    [SerializeField]
    private EndScreen _endScreenPrefab;
    [SerializeField]
    private EndScreen _alternateEndScreenPrefab;

    /// <summary>
    /// Stack of (min, max) horizontal limits; the top entry replaces the X range of bounds while
    /// the Y range stays unchanged.
    /// </summary>
    private Stack<Vector2> boundsStack = new Stack<Vector2>();
    private Rect bounds;
    private Rect infiniteBounds;
    private LevelData levelData;
    private Material oldCameraOverlay;
    private NetworkSync.SyncPoint endSyncPoint;
    /// <summary>
    /// Guards EndLevel against a second run until SceneLoaded resets it; endScreenStarted stops
    /// FixedUpdate from creating a second end screen.
    /// </summary>
    private bool levelEndStarted = false;
    private bool endScreenStarted = false;
    private bool boundsDisabled;
    /// <summary>
    /// Set when the end arrives over the network, which skips running the wizard off screen and
    /// lets the end screen appear without waiting for it.
    /// </summary>
    private bool dontSendWizard = false;
    private bool showAlternateEnd = false;
    /// <summary>
    /// Player deaths carried over from earlier attempts, added to this level's count at the end and
    /// reset when the end screen is shown or ClearAccumulatedDeaths is called.
    /// </summary>
    private int accumulatedWizardDeaths = 0;
    /// <summary>
    /// This and oldClearCount hold the profile's star and clear counts from before this run,
    /// captured in EndLevel and read by GetRewardMoney.
    /// </summary>
    private int oldStars;

    private int oldClearCount;

    public void DisableBounds(bool disable)
    {
        boundsDisabled = disable;
    }

    /// <summary>
    /// Disabled bounds win over everything, then an empty stack gives bounds. Example: with bounds
    /// spanning y 0 to 10 and (5, 25) on top of the stack, the result spans x 5 to 25 and y 0 to
    /// 10.
    /// </summary>
    public Rect LevelBounds
    {
        get
        {
            if (boundsDisabled)
            {
                return infiniteBounds;
            }
            if (boundsStack.Count == 0)
            {
                return bounds;
            }
            Vector2 wallBound = boundsStack.Peek();
            return new Rect(wallBound.x, bounds.yMin, wallBound.y - wallBound.x, bounds.height);
        }
    }

    public LevelData LevelData
    {
        get 
        {
            return levelData; 
        }
    }

    /// <summary>
    /// Returns a straight two-point path from the current to the target position, with no obstacle
    /// handling.
    /// </summary>
    public IWalkPath GetMovementPath(WorldPosition currentPosition, WorldPosition targetPosition)
    {
        WalkPath path = new WalkPath();
        path.AddPoint(currentPosition);
        path.AddPoint(targetPosition);
        return path;
    }

    public void PushBounds(float min, float max)
    {
        boundsStack.Push(new Vector2(min, max));
    }

    /// <summary>
    /// Popping an empty stack does nothing, so extra pops leave the bounds as they are.
    /// </summary>
    public void PopBounds()
    {
        if (boundsStack.Count > 0)
        {
            boundsStack.Pop();
        }
    }

    public void SceneLoaded(SceneId newScene)
    {
        // Removes any levelEnd sync point left from the previous scene before the new level is set
        // up.
        if (Services.NetworkManager != null &&
            Services.NetworkManager.SyncPointOwner != null)
        {
            Services.NetworkManager.SyncPointOwner.ClearSyncPoint(SyncPointId);
        }
        // Puts back the material saved when the previous level applied its own overlay; if the
        // renderer is missing, the saved material is kept for a later scene load.
        if (oldCameraOverlay != null)
        {
            if (Services.Camera.OverlayRenderer != null)
            {
                Services.Camera.OverlayRenderer.material = oldCameraOverlay;
                oldCameraOverlay = null;
            }
        }

        boundsStack.Clear();
        levelData = (LevelData)FindObjectOfType(typeof(LevelData));
        boundsDisabled = false;
        // Used while bounds are disabled: x from -1000 to 1000, y from -20 to 20.
        infiniteBounds = new Rect(-1000, -20, 2000, 40);

        if (levelData != null)
        {
            //Do camera swicheroo before measuring so that the measurement will be correct.
            if (levelData.UseMapCamera)
            {
                Services.LevelCamera2D.gameObject.SetActiveRecursively(false);
                Services.MapCamera2D.gameObject.SetActiveRecursively(true);
                Services.Camera = Services.MapCamera2D;
            }
            else
            {
                Services.LevelCamera2D.gameObject.SetActiveRecursively(true);
                Services.MapCamera2D.gameObject.SetActiveRecursively(false);
                Services.Camera = Services.LevelCamera2D;
            }

            // The X range starts half a gameplay width left of zero and ends half a width past the
            // level length: with width 20 and length 100 it runs from -10 to 110.
            float gameArea = _worldPressentation.GameAreaMaxY - _worldPressentation.GameAreaMinY;
            float levelLength = levelData.LevelLength + _worldPressentation.GameplayAreaWidth;
            bounds = new Rect(-_worldPressentation.GameplayAreaWidth / 2, _worldPressentation.GameAreaMinY, levelLength, gameArea);
            //Do funcy overlay materials.

            if (Services.Camera.OverlayRenderer != null)
            {
                if (levelData.CameraOverlayMaterial != null)
                {
                    // Saves the shared material so the next SceneLoaded can restore it.
                    oldCameraOverlay = Services.Camera.OverlayRenderer.sharedMaterial;
                    Services.Camera.OverlayRenderer.material = levelData.CameraOverlayMaterial;
                }
            }
        }
        // Lets EndLevel run again in the new scene.
        levelEndStarted = false;
        dontSendWizard = false;

        // Only the server or a single-player game records the visit and start level and pushes the
        // profile update.
        if (newScene.IsLevelScene &&
            Services.NetworkManager.IsServerOrSingle)
        {
            Services.LocalProfile.VisitLevel(newScene);
            Services.LocalProfile.StartLevel = newScene;
            Services.ServerProfile.SendUpdate();
        }
    }

    public void ClearAccumulatedDeaths()
    {
        accumulatedWizardDeaths = 0;
    }

    /// <summary>
    /// Broadcasts an endLevel event; receivers handle it in NetworkEndLevel.
    /// </summary>
    public void SendLevelEnd()
    {
        Services.NetworkManager.SendSimpleEvent("endLevel", string.Empty);
    }

    void NetworkEndLevel(string data, NetworkMessageInfo info)
    {
        dontSendWizard = true;
        EndLevel();
    }

    /// <summary>
    /// Sends the total so far, carried-over plus this level's player deaths, formatted with the
    /// data culture; receivers overwrite their count with it rather than adding.
    /// </summary>
    public void AccumulateWizardDeaths()
    {
        int sum = accumulatedWizardDeaths + levelData.GetDeathsOfType(EntityType.Player);

        Services.NetworkManager.SendSimpleEvent("accWizardDeaths", sum.ToString(Services.DataCulture));
    }

    void NetworkAccumulateDeaths(string data, NetworkMessageInfo info)
    {
        accumulatedWizardDeaths = int.Parse(data, Services.DataCulture);
    }

    /// <summary>
    /// Score changes are sent as network events instead of being applied here; the handlers below
    /// apply them to LevelData.
    /// </summary>
    public void UpdateLevelScore(int amount, LevelData.ScoreSetMode mode)
    {
        string _amount = amount.ToString(Services.DataCulture);
        if (mode == LevelData.ScoreSetMode.Set)
        {
            Services.NetworkManager.SendSimpleEvent("setLevelScore", _amount);
        }
        else if (mode == LevelData.ScoreSetMode.Increase)
        {
            Services.NetworkManager.SendSimpleEvent("incLevelScore", _amount);
        }
    }

    void NetworkSetLevelScore(string data, NetworkMessageInfo info)
    {
        int amount = int.Parse(data, Services.DataCulture);

        levelData.SetScoreCounter(amount, LevelData.ScoreSetMode.Set);
    }
    void NetworkIncreaseLevelScore(string data, NetworkMessageInfo info)
    {
        int amount = int.Parse(data, Services.DataCulture);

        levelData.SetScoreCounter(amount, LevelData.ScoreSetMode.Increase);
    }

    /// <summary>
    /// Stars come from player deaths through the scene rewards unless the level uses its score
    /// counter, in which case they come from its thresholds.
    /// </summary>
    private int GetStarCount()
    {
        int stars = 0;
        if (!levelData.UseScoreCounter)
        {
            stars = Services.CurrentScene.Rewards.StarsForDeaths(accumulatedWizardDeaths);
        }
        else
        {
            stars = levelData.StarsForCurrentScore;
        }
        return stars;
    }

    /// <summary>
    /// Relies on oldStars and oldClearCount captured in EndLevel. Base money is the scene reward
    /// scaled by the multiplier for earlier clears and truncated, replaced by the score table when
    /// it has an entry. Each star index from oldStars up to starCount adds its bonus, so stars
    /// earned before pay nothing: oldStars 1 and starCount 3 add ScoreForStar(1) and
    /// ScoreForStar(2).
    /// </summary>
    private int GetRewardMoney()
    {
        int starCount = GetStarCount();

        SceneId scene = Services.CurrentScene;

        int money = (int)(scene.Rewards.Money * Services.LogicData.GetLevelScoreMultipler(oldClearCount));

        if (levelData.UseScoreCounter && levelData.MoneyForCurrentScore >= 0)
        {
            money = levelData.MoneyForCurrentScore;
        }

        int scoreMoney = money;
        for (int i = 0; i < starCount; i++)
        {
            if (oldStars <= i)
            {
                scoreMoney += scene.Rewards.ScoreForStar(i);
            }
        }
        return scoreMoney;
    }

    public void EndLevel()
    {
        if (levelEndStarted)
        {
            Debug.LogError("EndLevel has already been called!");
            return;
        }

        // Reads the local wizard's result prevention flags; each section below checks its own flag
        // and is skipped when that flag is set.
        ILogicModifier modifier = Services.GetLocalWizard().LogicModifier;
        ResultPreventionMode prevention = modifier.PreventLevelResults();

        levelEndStarted = true;
        endScreenStarted = false;

        Camera2D cam = Services.Camera;
        // Locks LevelBounds to the current view; the entry stays until popped or until the next
        // SceneLoaded clears the stack.
        PushBounds(cam.LeftX, cam.RightX);
        Services.InputManager.CurrentLayer = InputLayers.EndScreen;
        
        Services.WizardInput.StartScriptedMovement(true, true);
        
        if (!dontSendWizard)
        {
            IWizard w = Services.GetLocalWizard();
            // Target is 10 units past the view's right edge, so the wizard leaves the screen,
            // which ShouldShowEndScreen waits for.
            WorldPosition pos = new WorldPosition(cam.RightX + 10, w.Position.Y);
            w.RunTo(pos);
        }


        //Send the OnLevelEnd message to all entities.
        foreach (BaseEntity entity in BaseEntity.AllEntities())
        {
            // DontRequireReceiver lets entities without an OnLevelEnd method ignore the message;
            // LevelData subscribers are notified right after.
            entity.gameObject.SendMessage("OnLevelEnd", SendMessageOptions.DontRequireReceiver);
        }
        levelData.FireEndEvent();

        //Update the LocalProfile
        if (Services.NetworkManager.IsServerOrSingle)
        {
            // Level and town unlocks and the clear flag are written only on the server or in
            // single player; the item rewards after this block are not limited that way.
            foreach (var levels in Services.CurrentScene.LevelsToUnlock)
            {
                Services.LocalProfile.UnlockLevel(levels);
            }
            if (Services.CurrentScene.TownToUnlock != null)
            {
                Services.LocalProfile.UnlockTown(Services.CurrentScene.TownToUnlock);
            }
            if ((prevention & ResultPreventionMode.PreventClearState) == ResultPreventionMode.NoPrevention)
            {
                SceneId.ItemState state = Services.LocalProfile.GetLevelState(Services.CurrentScene);
                Services.LocalProfile.SetLevelState(Services.CurrentScene, state | SceneId.ItemState.Clear);
            }
        }
        if ((prevention & ResultPreventionMode.PreventItems) == ResultPreventionMode.NoPrevention)
        {
            foreach (ItemId item in Services.CurrentScene.Rewards.GetRewards())
            {
                Services.LocalProfile.UnlockItem(item);
            }
        }

        SceneId scene = Services.CurrentScene;
        SceneId.ItemState cleanState = Services.LocalProfile.GetLevelState(scene);
        // This level's player deaths join those carried over before stars are computed.
        accumulatedWizardDeaths += levelData.GetDeathsOfType(EntityType.Player);

        // Reads the stars stored for the current difficulty before the new result is written; Max
        // keeps the stored count from dropping.
        oldStars = SceneId.StarNumberForState(cleanState, Services.GameSettings.Difficulty == DifficultySetting.Hard);
        oldClearCount = SceneId.ClearCountForState(cleanState);

        int newStars = GetStarCount();

        if ((prevention & ResultPreventionMode.PreventStars) == ResultPreventionMode.NoPrevention)
        {
            Services.LocalProfile.SetLevelStarNumber(scene, Mathf.Max(oldStars, newStars), Services.GameSettings.Difficulty == DifficultySetting.Hard);
        }

        // Raises oldStars to the other difficulty's stored count too, so GetRewardMoney pays no
        // bonus for a star already earned on either difficulty.
        oldStars = Mathf.Max(oldStars, SceneId.StarNumberForState(cleanState, Services.GameSettings.Difficulty != DifficultySetting.Hard));

        int survivalCount = levelData.CurrentScoreCount;
        // The stored survival count keeps the best of old and new; the leaderboard upload happens
        // only without network play, using the normal or hard board by difficulty.
        int oldCount = SceneId.SurvivalCountForState(cleanState);
        if ((prevention & ResultPreventionMode.PreventSurvivalWaves) == ResultPreventionMode.NoPrevention)
        {

            Services.LocalProfile.SetLevelSurvivalCount(scene, Mathf.Max(oldCount, survivalCount));

            if (!Services.NetworkManager.NetworkInUse)
            {
                LeaderboardId leaderboardId = (Services.GameSettings.Difficulty == DifficultySetting.Normal ? scene.Leaderboard : scene.HardLeaderboard);
                if (leaderboardId != null)
                {
                    if (Services.Leaderboards != null)
                    {
                        Services.Leaderboards.UploadLeaderboards(leaderboardId, survivalCount);
                    }
                }
            }
        }
        // Computed with the oldClearCount captured above, before the clear count is incremented.
        int money = GetRewardMoney();
        if ((prevention & ResultPreventionMode.PreventMoney) == ResultPreventionMode.NoPrevention)
        {
            Services.LocalProfile.Money += money;
        }

        if ((prevention & ResultPreventionMode.PreventClearState) == ResultPreventionMode.NoPrevention)
        {
            Services.LocalProfile.SetLevelClearCount(scene, oldClearCount + 1);
        }

        // Consumables are gathered first and consumed in a second loop, so ConsumeItem is not
        // called while the active equips are being enumerated.
        List<ItemIdEquip> consumables = new List<ItemIdEquip>();
        foreach (ItemIdEquip i in Services.LocalProfile.GetActiveEquips())
        {
            if (i.IsConsumable)
            {
                consumables.Add(i);
            }
        }

        foreach (ItemIdEquip i in consumables)
        {
            Services.LocalProfile.ConsumeItem(i);
        }

        showAlternateEnd = (prevention & ResultPreventionMode.AlternateEndScreen) != ResultPreventionMode.NoPrevention;

        Services.LocalProfile.Save();
        Services.ServerProfile.SendUpdate();
        // FixedUpdate waits for this sync point to unlock before showing the end screen.
        endSyncPoint = Services.NetworkManager.SyncPointOwner.RequestSyncPoint(SyncPointId, null, null);

        Services.StatsOwner.SendData(new Stats.ClearLevelData(scene.name, true));

        Services.ProfileClouder.TrySendProfile(0f, null);
    }

    private void Awake()
    {
        Services.NetworkManager.RegisterSimpleEvent("endLevel", NetworkEndLevel);
        Services.NetworkManager.RegisterSimpleEvent("accWizardDeaths", NetworkAccumulateDeaths);
        Services.NetworkManager.RegisterSimpleEvent("setLevelScore", NetworkSetLevelScore);
        Services.NetworkManager.RegisterSimpleEvent("incLevelScore", NetworkIncreaseLevelScore);
    }

    private void OnDestroy()
    {
        Services.NetworkManager.UnregisterSimpleEvent("endLevel", NetworkEndLevel);
        Services.NetworkManager.UnregisterSimpleEvent("accWizardDeaths", NetworkAccumulateDeaths);
        Services.NetworkManager.UnregisterSimpleEvent("setLevelScore", NetworkSetLevelScore);
        Services.NetworkManager.UnregisterSimpleEvent("incLevelScore", NetworkIncreaseLevelScore);
    }

    /// <summary>
    /// True at once for a network-driven end or a missing wizard; otherwise only after the wizard's
    /// X passes the camera's right edge.
    /// </summary>
    private bool ShouldShowEndScreen
    {
        get
        {
            if (dontSendWizard ||
                Services.GetLocalWizard() == null)
            {
                if (Services.GetLocalWizard() == null)
                {
                    Debug.LogError("The local wizard has been destroyed for some reason!");
                }
                return true;
            }
            Camera2D cam = Services.Camera;
            
            return Services.GetLocalWizard().Position.X > cam.RightX;
        }
    }

    /// <summary>
    /// Checked every physics step; endScreenStarted and the cleared sync point limit ShowEndScreen
    /// to one call per level end.
    /// </summary>
    private void FixedUpdate()
    {
        if (levelEndStarted &&
            !endScreenStarted &&
            endSyncPoint != null &&
            !endSyncPoint.IsLocked &&
            ShouldShowEndScreen)
        {
            ShowEndScreen();
        }
    }

    private void ShowEndScreen()
    {
        // Clearing the sync point stops FixedUpdate from calling this again.
        endSyncPoint = null;
        EndScreen endScreen;
        if (showAlternateEnd)
        {
            endScreen = (EndScreen)Instantiate(_alternateEndScreenPrefab);
        }
        else
        {
            endScreen = (EndScreen)Instantiate(_endScreenPrefab);
        }
        // Six star slots: on Normal only indexes 3 to 5 can be set, at index starCount + 2, so 2
        // stars mark index 4; otherwise at index starCount - 1 among 0 to 5. At most one slot is
        // true, and 0 stars leaves all false.
        bool[] stars = new bool[6];

        int starCount = GetStarCount();

        if (Services.GameSettings.Difficulty == DifficultySetting.Normal)
        {
            for (int i = 3; i < stars.Length; i++)
            {
                stars[i] = (i - 2 == starCount);
            }
        }
        else
        {
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i] = (i + 1 == starCount);
            }
        }

        endScreen.SetReward(Services.CurrentScene.Rewards, GetRewardMoney(), stars);
        // Reset after use so the next level starts without carried-over deaths.
        accumulatedWizardDeaths = 0;

        endScreenStarted = true;
    }

    /// <summary>
    /// True from EndLevel until the next SceneLoaded.
    /// </summary>
    public bool HasEnded
    {
        get
        {
            return levelEndStarted;
        }
    }
}
