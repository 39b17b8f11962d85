/*
 * Fills and shows a level-information window with the level texts, the difficulty label, the
 * leaderboard button and scoreboard, the item and money rewards, and per-star scores. Activate
 * registers Deactivate as a back action and hides the OK, cancel and difficulty controls for
 * network clients. It then runs SetupInfo and stores the scene so later button handlers can reuse
 * it. SetupInfo reads the level state from the local profile and drives SetupRewards and
 * SetupStars from it. Start and cancel clicks are only forwarded to the OnStartClicked and
 * OnCancelClicked events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoGui : MonoBehaviour
{
  [SerializeField]
  private AnimationActivator _window;
  [SerializeField]
  private ConfigText _levelNameText;
  [SerializeField]
  private ConfigText _levelInfoText;
  [SerializeField]
  private ConfigText _questName;

  [SerializeField]
  private UILabel _survivalText;
  [SerializeField]
  private string _survivalTextString;
  
  [SerializeField]
  private UIGrid _rewardsHolder;
  [SerializeField]
  private LevelRewardGui _rewardPrototype;
  [SerializeField]
  private GameObject _okButton;
  [SerializeField]
  private GameObject _cancelButton;
  [SerializeField]
  private GameObject _difficultyRoot;
  [SerializeField]
  private UILabel _moneyRewardText;
  [SerializeField]
  private StarData[] _stars;
  [SerializeField]
  private string _secretRewardText;

  [SerializeField]
  private UILabel _difficultyButtonLabel;

  [SerializeField]
  private GameObject _rewardContainer;
  [SerializeField]
  private GameObject _moneyContainer;

  [SerializeField]
  private GameObject _leaderboardBtnRoot;

  [SerializeField]
  private ScoreboardGui _scoreboard;

  /// <summary>
  /// Set by Activate after SetupInfo and read by the leaderboard and difficulty handlers, so they
  /// act on the last activated level.
  /// </summary>
  private SceneId currentScene;

  /// <summary>
  /// These are the container positions before any offsets are applied, and Vector3.zero means not
  /// yet recorded. SetupRewards restores them before shifting, so repeated calls do not stack
  /// offsets.
  /// </summary>
  private Vector3 _rewardContainerLocalPos = Vector3.zero;
  private Vector3 _moneyContainerLocalPos = Vector3.zero;

  /// <summary>
  /// One star slot, which shows the score change for a star and which difficulty checkmark applies.
  /// </summary>
  [Serializable]
  public class StarData
  {
    [SerializeField]
    private GameObject _root;
    [SerializeField]
    private UILabel _text;
    [SerializeField]
    private GameObject _checkbox;
    [SerializeField]
    private GameObject _hardCheck;

    [SerializeField]
    private Color _getColor = Color.gray;
    [SerializeField]
    private Color _notGetColor = Color.green;

    public void Show(int money, bool gotIt, bool gotEasy, bool gotHard)
    {
      NGUITools.SetActive(_root, true);
      // A zero score hides the label. Otherwise the sign is written apart from the magnitude, so
      // -5 becomes "-5" and 12 becomes "+12".
      if (money == 0)
        NGUITools.SetActive(_text.gameObject, false);
      else
      {
        string sig = money > 0 ? "+" : "-";
        _text.text = sig + Math.Abs(money).ToString(Services.PresentationCulture);
        _text.color = gotIt ? _getColor : _notGetColor;
      }

      // At most one checkmark shows, and the hard check wins over the normal checkbox when both
      // are earned.
      NGUITools.SetActive(_checkbox, !gotHard && gotEasy);
      NGUITools.SetActive(_hardCheck, gotHard);
    }

    public void Hide()
    {
      NGUITools.SetActive(_root, false);
    }
  }

  public bool Active { get { return _window.Visible; } }

  public event System.Action OnStartClicked;
  public event System.Action OnCancelClicked;

  /// <summary>
  /// Removes the back action pushed by Activate in case the object is destroyed while the window is
  /// open.
  /// </summary>
  private void OnDestroy()
  {
    Services.PopBackAction(Deactivate);
  }

  private void GUI_StartClicked()
  {
    if (OnStartClicked != null)
      OnStartClicked();
  }

  private void GUI_CancelClicked()
  {
    if (OnCancelClicked != null)
      OnCancelClicked();
  }

  /// <summary>
  /// Logs each returned entry as "name: value", or logs a warning on failure. It has no caller in
  /// this class.
  /// </summary>
  private void GotLeaderboards(bool success, List<LeaderboardEntry> entries)
  {
    if (success)
    {
      foreach (LeaderboardEntry entry in entries)
      {
        Debug.Log(entry.name + ": " + entry.value);
      }
    }
    else
    {
      Debug.LogWarning("Failed getting leaderboard entries");
    }
  }

  /// <summary>
  /// Uses the hard or normal board for the last activated level, depending on the current
  /// difficulty. It does nothing without a leaderboard service or board.
  /// </summary>
  private void GUI_Leaderboards()
  {
    LeaderboardId id = GetLeaderboardForLevel(currentScene);
    if (Services.Leaderboards != null && id != null)
    {
      Services.Leaderboards.OpenLeaderboards(id);
    }
  }

  /// <summary>
  /// Shows the money reward scaled by the clear count, rebuilds one entry per reward item and
  /// shifts the reward and money containers to fit the item count.
  /// </summary>
  public void SetupRewards(int clearCount, LevelRewads.Reward reward, bool canHaveSecrets)
  {
    if (_moneyRewardText != null)
    {
      // The money is multiplied by the logic data's multiplier for this clear count and truncated
      // to an int.
      int realMoneyReward = (int)(reward.Money * Services.LogicData.GetLevelScoreMultipler(clearCount));
      _moneyRewardText.text = realMoneyReward.ToString(Services.PresentationCulture);
    }

    // Every child of the rewards grid except the first is destroyed. Children are collected first
    // because detaching them shifts the child indices during the loop.
    List<Transform> CollectedRewards = new List<Transform>();
    for (int i = 1; i < _rewardsHolder.transform.childCount; i++)
    {
      CollectedRewards.Add(_rewardsHolder.transform.GetChild(i));
    }

    foreach (Transform rewardLabel in CollectedRewards)
    {
      // Detaching before Destroy keeps these entries out of the Reposition below, since Destroy
      // only takes effect at the end of the frame.
      rewardLabel.parent = null;
      GameObject.Destroy(rewardLabel.gameObject);
    }

    ItemId[] items = reward.GetRewards();
    if (items == null || items.Length == 0)
    {
      NGUITools.SetActive(_rewardPrototype.gameObject, false);

      // Restores the recorded layout, records it again, then shifts the money container by -9 per
      // character beyond the first, so a text of "250" moves it by -18.
      if (_rewardContainerLocalPos != Vector3.zero)
      {
        _rewardContainer.transform.localPosition = _rewardContainerLocalPos;
      }
      if (_moneyContainerLocalPos != Vector3.zero)
      {
        _moneyContainer.transform.localPosition = _moneyContainerLocalPos;
      }
      _rewardContainerLocalPos = _rewardContainer.transform.localPosition;
      _moneyContainerLocalPos = _moneyContainer.transform.localPosition;
      _moneyContainer.transform.localPosition += new Vector3(-9 * (_moneyRewardText.text.Length - 1), 0, 0);
    }
    else
    {
      NGUITools.SetActive(_rewardPrototype.gameObject, true);

      int i = 0;
      foreach (ItemId item in items)
      {
        // The first item reuses the prototype itself. Each later item is a clone placed under the
        // same parent, with the prototype's position and scale.
        LevelRewardGui reward_gui = _rewardPrototype;

        if (i > 0)
        {
          reward_gui = (LevelRewardGui)Instantiate(_rewardPrototype);
          reward_gui.transform.position = _rewardPrototype.transform.position;
          reward_gui.transform.parent = _rewardPrototype.transform.parent;
          reward_gui.transform.localScale = _rewardPrototype.transform.localScale;
        }

        // Secret items show _secretRewardText instead of their name, but only when the caller
        // allows secrets.
        if (canHaveSecrets && reward.IsRewardSecret(item))
          reward_gui.ItemName = _secretRewardText;
        else
          reward_gui.ItemName = item.ItemName;
        
        reward_gui.ItemImage = item.Image;

        ++i;
      }

      if (_rewardContainerLocalPos != Vector3.zero)
      {
        _rewardContainer.transform.localPosition = _rewardContainerLocalPos;
      }
      if (_moneyContainerLocalPos != Vector3.zero)
      {
        _moneyContainer.transform.localPosition = _moneyContainerLocalPos;
      }
      _rewardContainerLocalPos = _rewardContainer.transform.localPosition;
      _moneyContainerLocalPos = _moneyContainer.transform.localPosition;

      // The offsets depend on the item count i. With 3 items and money text "250", the money
      // container moves by -45*3+6 = -129 and then by -18, which is -147 in total.
      _rewardContainer.transform.localPosition += new Vector3(51f, 0, 0);
      _moneyContainer.transform.localPosition += new Vector3(-45 * i + 6, 0, 0);
      _moneyContainer.transform.localPosition += new Vector3(-9 * (_moneyRewardText.text.Length - 1), 0, 0);
    }


    // Lets the grid lay out the entries that remain and the newly cloned ones.
    _rewardsHolder.Reposition();
  }

  /// <summary>
  /// Shows each star slot the level has and hides the rest. With 2 normal stars and 1 hard star,
  /// star 0 shows the hard check, star 1 the normal checkbox and star 2 no check.
  /// </summary>
  private void SetupStars(SceneId level, SceneId.ItemState levelState)
  {
    int cleared_levels = SceneId.StarNumberForState(levelState, false);
    int cleared_levels_hard = SceneId.StarNumberForState(levelState, true);

    for (int i = 0; i < _stars.Length; ++i)
    {
      if (level.Rewards.MaxStars > i)
      {
        bool is_bought = i < cleared_levels || i < cleared_levels_hard;
        int score = level.Rewards.ScoreForStar(i);
        _stars[i].Show(score, is_bought, i < cleared_levels, i < cleared_levels_hard);
      }
      else
      {
        _stars[i].Hide();
      }
    }
  }

  /// <summary>
  /// Picks the hard board whenever the difficulty setting is Hard, and the normal board otherwise.
  /// Either may be null.
  /// </summary>
  private LeaderboardId GetLeaderboardForLevel(SceneId level)
  {
    if (Services.GameSettings.Difficulty == DifficultySetting.Hard)
    {
      return level.HardLeaderboard;
    }
    return level.Leaderboard;
  }

  private bool ShouldShowLeaderboards(SceneId scene)
  {
    return Services.Leaderboards != null && GetLeaderboardForLevel(scene) != null;
  }

  /// <summary>
  /// Refreshes all window content for a level. GUI_SetHard also calls it again after a difficulty
  /// change.
  /// </summary>
  public void SetupInfo(SceneId level)
  {
    _levelNameText.String = level.DisplayLevelName;
    _levelInfoText.String = level.DisplayLevelDesc;
    _questName.String = level.DisplayLevelQuest;

    SceneId.ItemState levelState = Services.LocalProfile.GetLevelState(level);
    int clear_count = SceneId.ClearCountForState(levelState);

    NGUITools.SetActive(_survivalText.gameObject, false);

    switch (level.Size)
    {
      case LevelSize.Small:
      case LevelSize.Medium:
      case LevelSize.Large:
        break;

      case LevelSize.Survival:
        // Survival levels ignore the clear count, so rewards use the multiplier for zero clears.
        // The label shows the survival count taken from the level state.
        clear_count = 0;
        NGUITools.SetActive(_survivalText.gameObject, true);
        _survivalText.text = Services.TextFetcher.Fetch(_survivalTextString, SceneId.SurvivalCountForState(levelState).ToString(Services.PresentationCulture));
        break;
      default:
        break;
    }

    // The label only updates while the difficulty root is active. Activate turns that root off for
    // network clients and for levels that hide difficulty.
    if (_difficultyRoot.active)
    {
      if (Services.GameSettings.Difficulty == DifficultySetting.Hard)
      {
        _difficultyButtonLabel.text = Services.TextFetcher.Fetch("main_difficulty_Hard");
      }
      else{
        _difficultyButtonLabel.text = Services.TextFetcher.Fetch("main_difficulty_Normal");
      }
    }

    bool show_leaderboards = ShouldShowLeaderboards(level);

    if (_leaderboardBtnRoot != null)
    {
      NGUITools.SetActive(_leaderboardBtnRoot, show_leaderboards);
    }

    if (_scoreboard != null)
    {
      if (show_leaderboards)
      {
        _scoreboard.Activate(Services.Leaderboards, GetLeaderboardForLevel(level));
      }
      else
      {
        _scoreboard.Deactivate();
      }
    }

    

    // Secret rewards may only be hidden while the level state lacks the Clear flag.
    SetupRewards(clear_count, level.Rewards,
                 (levelState & SceneId.ItemState.Clear) == 0);
    SetupStars(level, levelState);
  }

  public void Activate(SceneId level)
  {
    // Pushed first so that the back action closes this window. Deactivate and OnDestroy pop it.
    Services.PushBackAction(Deactivate);
    NGUITools.SetActive(_window.gameObject, true);

    bool isClient = Services.NetworkManager.IsClient;
    NGUITools.SetActive(_okButton, !isClient);
    NGUITools.SetActive(_cancelButton, !isClient);
    NGUITools.SetActive(_difficultyRoot, !isClient && !level.HideDifficulty);
    
    SetupInfo(level);

    // Stored only after SetupInfo, and the click handlers read it from here.
    currentScene = level;

    _window.PlayIn();
  }

  public void Deactivate()
  {
    _window.PlayOut();
    Services.PopBackAction(Deactivate);
  }

  /// <summary>
  /// Toggles between Normal and Hard and redraws the window for the same level. This also switches
  /// the leaderboard button and scoreboard to the matching board.
  /// </summary>
  private void GUI_SetHard()
  {
    if (Services.GameSettings.Difficulty == DifficultySetting.Normal)
    {
      Services.GameSettings.Difficulty = DifficultySetting.Hard;
    }
    else
    {
      Services.GameSettings.Difficulty = DifficultySetting.Normal;
    }

    SetupInfo(currentScene);
  }
}
