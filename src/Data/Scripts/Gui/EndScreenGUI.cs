using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Controls the End screen, that shows statistics and reawards in the form of text.
/// </summary>
public class EndScreenGUI : MonoBehaviour
{
    [SerializeField]
    private UIGrid _rewardHolder;
    [SerializeField]
    private EndScreenReward _rewardPrototype;

    [SerializeField]
    private UILabel _goldCounter;

    [SerializeField]
    private AnimationClip _showClip;
    [SerializeField]
    private AnimationClip _hideClip;

    [SerializeField]
    private ConfigText _levelNameText;

    [SerializeField]
    private GameObject _contButton;

    [SerializeField]
    private GameObject[] _stars;

    [SerializeField]
    private float _goldCountTime = 1.5f;

    [SerializeField]
    private SoundClip _moneyCountSnd, _moneyCountDoneSnd;

    [SerializeField]
    private SoundClip _rewardItemSound;

    [SerializeField]
    private SoundClip _starSound;

    [SerializeField]
    private float _starFadeTime = 0.25f;

    private int targetGold;
    private float currentGold;
    private bool countMoney;
    private float countSpeed;

    private List<EndScreenReward> allRewards = new List<EndScreenReward>();

    private GuiColorUpdater starColor;

    private ISound moneySound;

    private int lastReward;
    private float rewardAnimTime;

    private bool shuttingDown = false;


    private bool fadeStars;
    private float starFadeTimer;

    /// <summary>
    /// Gets a value indicating whether screen buisness is done and the level can continue shutting down.
    /// </summary>
    /// <value>
    /// <c>true</c> if the level can start shutting down; otherwise, <c>false</c>.
    /// </value>
    public bool IsDone { get; private set; }

    /// <summary>
    /// Invoked when the GameObject is created.
    /// </summary>
    private void Awake()
    {
        IsDone = false;

        if (_stars.Length > 0)
        {
            starColor = NGUITools.FindInParents<GuiColorUpdater>(_stars[0]);
        }
    }

    /// <summary>
    /// Called from the *_ShowClip AnimationClip. 
    /// Causes the animation to jump directly to where an item should start animation. Used when continuing the animation.
    /// </summary>
    /// <param name="time">The time to jump an animation to.</param>
    private void Animation_SetSkipPoint(float time)
    {
        rewardAnimTime = time;
    }

    /// <summary>
    /// Shows a reward with the specified index <paramref name="reward"/> in the Reward list. Called from the *_ShowClip AnimationClip.
    /// </summary>
    /// <param name="reward">The reward to show.</param>
    private void Animation_ShowReward(int reward)
    {
        // Indexes past the reward list show nothing.
        if (reward < allRewards.Count)
        {
            lastReward = reward;
            allRewards[reward].Activate();

            if (_rewardItemSound != null)
            {
                Services.SoundManager.CreateSound(_rewardItemSound);
            }

            // Saves the clip time at which this reward appeared, so Animation_RepeatReward can
            // rewind to it for the next reward.
            rewardAnimTime = animation[_showClip.name].time;

            if (reward == 0)
            {
                // The star fade starts together with the first reward.
                fadeStars = true;
                starFadeTimer = _starFadeTime;
            }
        }
        else if (reward == 0)
        {
            // If the clip is shorter than the reward we prevent 
            //  an skip point set even if no reward is shown, thus
            //  we pause there.
            animation[_showClip.name].time = rewardAnimTime;
        }
    }

    /// <summary>
    /// Moves on to the next reward and replays the same section of the clip. After the last reward,
    /// the clip is left to run on.
    /// </summary>
    private void Animation_RepeatReward()
    {
        ++lastReward;

        if (lastReward < allRewards.Count)
        {
            animation[_showClip.name].time = rewardAnimTime;

            Animation_ShowReward(lastReward);
        }
    }

    private void Animation_PlayStarSound()
    {
        // The sound plays only if at least one star was switched on in SetReward.
        bool hasStar = false;
        foreach (var star in _stars)
        {
            if (star.active)
            {
                hasStar = true;
                break;
            }
        }

        if (hasStar && _starSound != null)
        {
            Services.SoundManager.CreateSound(_starSound);
        }
    }

    /// <summary>
    /// Invoked when the GameObject is initialized.
    /// </summary>
    private void Start()
    {
        transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Sets the reward.
    /// </summary>
    /// <param name="reward">The reward to show.</param>
    public void SetReward(LevelRewads.Reward reward, int realMoney, bool[] stars = null)
    {
        var rewards = reward.GetRewards();
        allRewards.Clear();

        // With no rewards or no prototype, allRewards stays empty. Animation_ShowReward(0) then
        // takes its else branch.
        if (rewards == null || rewards.Length == 0 || _rewardPrototype == null)
        {
            if (_rewardPrototype != null)
            {
                NGUITools.SetActive(_rewardPrototype.gameObject, false);
            }
        }
        else
        {
            NGUITools.SetActive(_rewardPrototype.gameObject, true);

            int itemIndex = 0;
            foreach (var item in rewards)
            {
                // The first reward reuses the prototype itself, so the prototype always ends up as
                // entry 0 of allRewards. Later items are clones that take the prototype's
                // position, parent and scale.
                EndScreenReward newReward = _rewardPrototype;
                if (itemIndex > 0)
                {
                    newReward = (EndScreenReward)UnityEngine.Object.Instantiate(_rewardPrototype);

                    newReward.transform.position = _rewardPrototype.transform.position;
                    newReward.transform.parent = _rewardPrototype.transform.parent;
                    newReward.transform.localScale = _rewardPrototype.transform.localScale;
                }
                newReward.SetItem(item);

                allRewards.Add(newReward);

                ++itemIndex;
            }

            // The grid is laid out while every entry is still active. Afterwards all entries are
            // hidden until the show clip activates each one in turn.
            _rewardHolder.Reposition();

            foreach (var reward2 in allRewards)
            {
                NGUITools.SetActive(reward2.gameObject, false);
            }
        }

        targetGold = realMoney;
        currentGold = 0;
        // Gold per second, so the count always takes _goldCountTime. For example, 300 gold over
        // 1.5 s gives 200 per second. With 0 gold the speed is 0, and counting ends on the first
        // tick because 0 >= 0.
        countSpeed = (float)targetGold / _goldCountTime;

        foreach (var star in _stars)
        {
            NGUITools.SetActive(star, false);
        }

        if (stars != null)
        {
            // Flags beyond the number of star objects are ignored. A null array leaves every star
            // hidden.
            for (int i = 0; i < stars.Length; ++i)
            {
                if (i < _stars.Length && stars[i])
                {
                    NGUITools.SetActive(_stars[i], true);
                }
            }
        }
    }

    /// <summary>
    /// Shows the this GUI.
    /// </summary>
    public void Show()
    {
        if (_levelNameText != null)
        {
            _levelNameText.String = Services.CurrentScene.DisplayLevelName;
        }

        animation.Play(_showClip.name);

        if (_goldCounter != null)
        {
            _goldCounter.text = "0";
        }

        // Clients never see the continue button, so only the other side can start the hide clip.
        if (Services.NetworkManager.IsClient)
        {
            NGUITools.SetActive(_contButton, false);
        }
    }

    /// <summary>
    /// Called from the *_ShowClip AnimationClip. Start the counting of the total gold earned.
    /// </summary>
    private void Animation_StartMoneyCounter()
    {
        countMoney = true;
        if (_moneyCountSnd != null)
        {
            moneySound = Services.SoundManager.CreateSound(_moneyCountSnd);
        }
    }

    private void FixedUpdate()
    {
        if (fadeStars)
        {
            // In FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
            starFadeTimer -= Time.deltaTime;
            // Alpha falls linearly from 1.0 to 0.25 over _starFadeTime. Halfway through, t is 0.5
            // and alpha is 0.625.
            float t = Mathf.Max(0.0f, starFadeTimer / _starFadeTime);
            Color tStarColor = starColor.Color;
            tStarColor.a = 0.25f + t * 0.75f;
            starColor.Color = tStarColor;

            if (starFadeTimer <= 0.0f)
            {
                fadeStars = false;
            }
        }

        if (countMoney)
        {
            currentGold += countSpeed * Time.deltaTime;
            int gold = (int)(currentGold);
            // The last tick can overshoot the target, so the shown value is clamped to it.
            int start = Math.Min(gold, targetGold);

            if (_goldCounter != null)
            {
                _goldCounter.text = start.ToString(Services.PresentationCulture);
            }

            if (gold >= targetGold)
            {
                countMoney = false;

                // Stop looping money counting sound effect
                if (moneySound != null)
                {
                    moneySound.Stop();
                    moneySound = null;
                }

                if (_moneyCountDoneSnd != null)
                {
                    Services.SoundManager.CreateSound(_moneyCountDoneSnd);
                }
            }
        }

        // The screen counts as done only after the hide clip has finished. A money sound that is
        // still looping is stopped, and disabling the component ends these updates.
        if (shuttingDown && !animation.isPlaying)
        {
            if (moneySound != null)
            {
                moneySound.Stop();
            }

            IsDone = true;
            enabled = false;
        }
    }

    /// <summary>
    /// Called from the Continue button when clicked. Shuts down the screen.
    /// </summary>
    private void GUI_OnNext()
    {
        animation.Play(_hideClip.name);
        shuttingDown = true;
    }

    /// <summary>
    /// Hides this instance.
    /// </summary>
    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
