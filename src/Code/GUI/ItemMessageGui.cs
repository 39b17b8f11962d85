/*
 * Shows a timed popup for a collected item, achievement or spellbook entry, queuing later items
 * while the window is visible. ShowItem picks a message by item kind, fetches localized text and
 * plays the window in. When that finishes, AnimDone reveals the item picture with a sound and
 * starts the FixedUpdate timer, which later plays the window out. After play-out, AnimDone shows
 * the next queued item. Clicking opens the spellbook at that item when allowed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ItemMessageGui : MonoBehaviour
{
    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private UIEventListener _clickBox;

    [SerializeField]
    private UILabel _textBox;

    [SerializeField]
    private string _msgString;

    [SerializeField]
    private string _acheivementString;

    [SerializeField]
    private string _itemString;

    [SerializeField]
    private GameObject _itemPicRoot;

    [SerializeField]
    private ConfigSprite _itemPic;

    [SerializeField]
    private SoundClip _itemPicSound;

    private List<ItemId> queuedItems = new List<ItemId>();

    [SerializeField]
    private float _showTime = 5;

    private bool canClick = true;

    private float timer;
    private ItemId item;

    private static bool Disable
    {
        get { return Cutscene.IsPlaying; }
    }

    /// <summary>
    /// Shared with HudGui's spellbook button: it requires no cutscene playing, a current level
    /// scene, and a level that has not ended.
    /// </summary>
    public static bool CanShowSpellbook
    {
        get { return !Disable && Services.CurrentScene != null && Services.CurrentScene.IsLevelScene && !Services.LevelManager.HasEnded; }
    }

    private void Awake()
    {
        _window.OnAnimationDone += AnimDone;
        _clickBox.onClick += ClickedBox;

        // Kept disabled so FixedUpdate does not run until an animation finishes.
        enabled = false;
    }

    private void OnDestroy()
    {
        if (_window != null)
        {
            _window.OnAnimationDone -= AnimDone;
        }

        if (_clickBox != null)
        {
            _clickBox.onClick -= ClickedBox;
        }
    }

    private void ClickedBox(GameObject obj)
    {
        if(CanShowSpellbook && canClick)
        {
            PauseGui.ShowSpellbook(item);
        }
    }

    private void AnimDone(bool playedIn)
    {
        // Both play-in and play-out completions restart the timer and turn FixedUpdate back on.
        timer = _showTime;
        enabled = true;
        if (!playedIn)
        {
            if (queuedItems.Count > 0)
            {
                ItemId item = queuedItems[0];
                queuedItems.RemoveAt(0);
                // force skips the visibility check, so the queued item plays in even while the
                // window still reports visible.
                ShowItem(item, true);
            }
        }
        else
        {
            string image = item.Image;

            if (!string.IsNullOrEmpty(image))
            {
                _itemPic.Sprite = image;
                NGUITools.SetActive(_itemPicRoot, true);

                // Achievements play their own unlock sound, if they have one, instead of the
                // default picture sound.
                if (item is ItemIdAchievement)
                {
                    SoundClip clip = ((ItemIdAchievement)item).UnlockSound;
                    if (clip != null)
                        Services.SoundManager.CreateSound(clip, true);
                }
                else if (_itemPicSound != null)
                {
                    Services.SoundManager.CreateSound(_itemPicSound, true);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;

        if (queuedItems.Count > 0)
        {
            // With items waiting, the timer drains 2.5 times as fast, so a show time of 5 lasts 2
            // seconds.
            timer -= Time.deltaTime * 1.5f;
        }

        if (timer <= 0)
        {
            _window.PlayOut();
            enabled = false;
        }
    }

    private bool IsSpellbook(ItemId item)
    {
        return item is ItemIdMagic || item is ItemIdEnemy;
    }

    public void ShowItem(ItemId item, bool force = false)
    {
        // While the window is visible, unforced items are queued, and an item already in the queue
        // is not added again.
        if (_window.Visible && !force)
        {
            if (!queuedItems.Contains(item))
            {
                queuedItems.Add(item);
            }
            return;
        }

        string description = _msgString;

        // Only achievements and magic or enemy items keep the popup clickable; other items use the
        // item string and block clicks.
        canClick = true;

        if (item is ItemIdAchievement)
        {
            description = _acheivementString;
        }
        else if(!IsSpellbook(item))
        {
            description = _itemString;
            canClick = false;
        }

        this.item = item;

        timer = _showTime;

        // The item's name key is fetched first and passed as an argument when fetching the
        // description text.
        _textBox.text = Services.TextFetcher.Fetch(description, Services.TextFetcher.Fetch(item.ItemName));

        _window.PlayIn();

        // The picture stays hidden until play-in finishes and AnimDone reveals it.
        NGUITools.SetActive(_itemPicRoot, false);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
