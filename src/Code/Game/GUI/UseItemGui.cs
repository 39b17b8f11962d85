/*
 * Drives a HUD button for using items: with one usable item the button fires it directly, and with
 * several it opens a radial wheel of choices around the local wizard's screen position.
 * ActivateItems filters the item list and CheckItems sets the button's sprite and count, while
 * clicks go through GUI_ImageClicked and GUI_ListClicked to the OnClick callback. A click starts a
 * cooldown that dims the button, and a false result from the callback plays a selection animation
 * on the wheel. FixedUpdate advances the wheel animation and the cooldown only while the
 * enableWheel and enableCool flags are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UseItemGui : MonoBehaviour
{
    /// <summary>
    /// Returns false when the item should be shown as used up; GUI_ListClicked then calls
    /// DeactivateForItem.
    /// </summary>
    public delegate bool OnClickFunc(ItemIdUse clickedItem);
    public OnClickFunc OnClick { get; set; }

    /// <summary>
    /// The editor counts as PC, so the right-click shortcut in Update works there too.
    /// </summary>
    static private bool IsPC
    {
        get { return Application.isEditor ||
            (Application.platform == RuntimePlatform.WindowsPlayer ||
             Application.platform == RuntimePlatform.OSXPlayer ||
             Application.platform == RuntimePlatform.LinuxPlayer); }
    }

    // Config

    [SerializeField]
    private ConfigSprite _image;
    [SerializeField]
    private ConfigText _count;
    [SerializeField]
    private float _cooldownTime = 5.0f;
    [SerializeField]
    private UnityEngine.GameObject _listPrototype;
    [SerializeField]
    private UnityEngine.Transform _listRoot;
    [SerializeField]
    private UnityEngine.ParticleSystem _switchParticle;
    [SerializeField]
    private string _cooldownSprite;
    [SerializeField]
    private string _multiSprite;
    [SerializeField]
    private float _switchTime = 0.25f;
    [SerializeField]
    private float _showTime = 0.25f;
    [SerializeField]
    private float _showOutTime = 0.2f;
    [SerializeField]
    private float _listBaseSize = 64.0f;
    [SerializeField]
    private float _listIncSize = 16.0f;
    [SerializeField]
    private int _maxNumBeforeInc = 5;
    [SerializeField]
    private float _heightOffset = 0.5f;
    [SerializeField]
    private float _screenWidthClamp = 0.175f;
    [SerializeField]
    private SoundClip _showSnd;
    [SerializeField]
    private SoundClip _hideSnd;

    [SerializeField]
    private GameObject _hotBtnIcon;

    // Data

    private Vector3 baseItemTransform = Vector3.one;
    /// <summary>
    /// Maps each clickable object to its item; holds wheel entries after SetupList, or only the
    /// main image after CheckItems finds a single item.
    /// </summary>
    private Dictionary<GameObject, ItemIdUse> itemLookup = new Dictionary<GameObject, ItemIdUse>();
    private List<Transform> allItemImgs = new List<Transform>();
    private List<ItemIdUse> allItems = new List<ItemIdUse>();
    /// <summary>
    /// Set by DeactivateForItem to the wheel entry that plays the selection animation; Activate
    /// hides the main image while it is null.
    /// </summary>
    private Transform activeItem = null;
    private float showTimer = 0.0f;
    private float cooldownTimer = 0.0f;
    private UIEventListener.VoidDelegate onClickFunc = null;
    private bool showOut = false;
    /// <summary>
    /// showOut marks the selection animation and showBack the closing animation; when both are
    /// false, the opening animation plays.
    /// </summary>
    private bool showBack = false;
    private bool enableWheel = false;
    private bool enableCool = false;

    private void Awake()
    {
        UIEventListener imgListener = UIEventListener.Add(_image.gameObject);
        imgListener.onClick = GUI_ImageClicked;
        onClickFunc = GUI_ListClicked;
        baseItemTransform = _listPrototype.transform.localScale;

        // On PC the component stays enabled so Update can poll the right mouse button; elsewhere
        // FixedUpdate disables it when idle and the hot-button icon is removed.
        if (IsPC)
        {
            enabled = true;
        }
        else
        {
            if (_hotBtnIcon != null)
            {
                UnityEngine.Object.Destroy(_hotBtnIcon);
            }
        }
    }

    /// <summary>
    /// Radius of the wheel, which grows once there are more than _maxNumBeforeInc entries. With the
    /// defaults and 7 entries: 64 + 2 * 16 * 0.5 / π ≈ 69.1.
    /// </summary>
    private float ListSize
    {
        get { return _listBaseSize + Mathf.Max(allItemImgs.Count - _maxNumBeforeInc, 0) * _listIncSize * 0.5f / (float)Math.PI; }
    }

    private void UpdateSelectWheel()
    {
        showTimer -= Time.deltaTime;
        if (showOut)
        {
            // Goes from 0 to 1 as the timer runs out. At the halfway point inc = 1.5 and dec =
            // 0.5, so the chosen entry is narrow and tall and the others are wide and flat.
            float increase = 1.0f - Mathf.Max(0.0f, (showTimer / _showOutTime));
            float inc = 1.0f + increase, dec = 1.0f - increase;
            foreach(Transform item in allItemImgs)
            {
                if (item == activeItem)
                { item.localScale = new Vector3(dec * baseItemTransform.x, inc * baseItemTransform.y, 1.0f); }
                else
                { item.localScale = new Vector3(inc * baseItemTransform.x, dec * baseItemTransform.y, 1.0f); }
            }
        }
        else
        {
            // For opening, mul goes from 0 to 1; closing reverses it, and the extra decrement
            // below makes the closing animation run at twice the rate.
            float mul = 1.0f - Mathf.Max(0.0f, (showTimer / _showTime));
            if (showBack)
            {
                showTimer -= Time.deltaTime;
                mul = 1.0f - mul;
            }
            // The whole wheel turns half a circle, from -π/2 to π/2, while its radius grows from
            // zero to ListSize, and the entries are spaced evenly by 2π / count.
            float rot = (float)Math.PI * (mul - 0.5f);
            float listSize = ListSize * mul;

            float itemRot = (2.0f * (float)Math.PI) / allItemImgs.Count;
            for (int i = 0; i < allItemImgs.Count; ++i)
            {
                float wheelRot = rot + itemRot * i;
                allItemImgs[i].localPosition = new Vector3(
                    Mathf.Cos(wheelRot) * listSize,
                    Mathf.Sin(wheelRot) * listSize,
                    0.0f);
            }
        }
        // At the end of the closing or selection animation the wheel is hidden. After a selection,
        // CheckItems runs now only if no cooldown is running, because UpdateCooldown calls it when
        // the cooldown ends.
        if (showTimer <= 0.0f)
        {
            enableWheel = false;
            if (showBack)
            {
                NGUITools.SetActive(_listRoot.gameObject, false);
            }
            if (showOut)
            {
                NGUITools.SetActive(_listRoot.gameObject, false);
                if (!enableCool)
                {
                    CheckItems();
                }
            }
        }
    }

    private void UpdateCooldown()
    {
        // The cooldown is frozen while the game is paused.
        if (!PauseableBehaviour.Paused)
        {
            cooldownTimer -= Time.deltaTime;
        }
        if (cooldownTimer <= 0.0f)
        {
            // After the timer passes zero, the alpha fades from 0.5 to 1 over _switchTime. With
            // _switchTime 0.25 and a timer of -0.125, the alpha is 0.75.
            float spriteColor = Mathf.Min((-cooldownTimer / _switchTime), 1.0f);
            Color col = _image.Color;
            col.a = 0.5f + 0.5f * spriteColor;
            _image.Color = col;
            // Once the fade is done, CheckItems restores the item sprite and count, which
            // StartCooldown replaced.
            if (-cooldownTimer >= _switchTime)
            {
                CheckItems();
                if (_switchParticle != null)
                {
                    _switchParticle.Play();
                }
                enableCool = false;
            }
        }
    }

    private void FixedUpdate()
    {
        if (enableWheel)
        {
            UpdateSelectWheel();
        }
        if (enableCool)
        {
            UpdateCooldown();
        }
        // On PC the component is never disabled here, because Update must keep polling input.
        if (!IsPC && !enableWheel && !enableCool)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Rebuilds the wheel entries from the prototype and skips consumables with no charges left.
    /// Each entry's click goes to GUI_ListClicked through itemLookup.
    /// </summary>
    private void SetupList(ItemIdUse[] items)
    {
        itemLookup.Clear();
        allItemImgs.Clear();
        if (_listPrototype == null)
        {
            _listPrototype = _image.gameObject;
        }
        NGUITools.SetActive(_listRoot.gameObject, true);
        Utility.GUIResetList(_listRoot);
        foreach (ItemIdUse item in items)
        {
            if (item.IsConsumable && item.ConsumeCount <= 0)
            {
                continue;
            }
            GameObject obj = Utility.GUIGetNextListItemObject(_listRoot, _listPrototype);
            obj.transform.parent = _listRoot;
            obj.transform.localScale = baseItemTransform;
            obj.transform.localPosition = Vector3.zero;
            ConfigSprite spr = obj.GetComponentInChildren<ConfigSprite>();
            spr.Sprite = item.Image;
            ConfigText cnt = obj.GetComponentInChildren<ConfigText>();
            if (item.IsConsumable)
            {
                cnt.RealString = item.ConsumeCount.ToString(Services.PresentationCulture);
            }
            else
            {
                cnt.RealString = item.ConsumeCount.ToString(Services.PresentationCulture);
            }
            UIEventListener listener = UIEventListener.Add(obj);
            listener.onClick = onClickFunc;
            itemLookup.Add(obj, item);
            allItemImgs.Add(obj.transform);
        }
    }
    /// <summary>
    /// Handles both the main button and the right-click shortcut. With one item it uses that item
    /// at once, otherwise it toggles the wheel.
    /// </summary>
    private void GUI_ImageClicked(GameObject obj)
    {
        if (Cutscene.IsPlaying)
        {
            return;
        }
        if (cooldownTimer > 0.0f)
        {
            return;
        }
        if (allItems.Count == 1)
        {
            GUI_ListClicked(obj);
            return;
        }
        if (IsOpen)
        {
            Close();
            return;
        }

        // Place wheel at proper position on screen
        Vector3 wPos = (Vector3)Services.GetLocalWizard().Position;
        // The wheel is placed just above the wizard. Its viewport x is clamped so the wheel stays
        // inside the screen edges, and it is converted through the GUI camera while the list root
        // keeps its own depth.
        wPos.y += _heightOffset;
        Vector3 screenPos = Services.Camera.UnityCamera.WorldToViewportPoint(wPos);
        screenPos.x = Mathf.Clamp(screenPos.x, _screenWidthClamp, 1.0f - _screenWidthClamp);
        Camera guiCam = NGUITools.FindCameraForLayer(gameObject.layer, transform);
        Vector3 wheelPos = guiCam.ViewportToWorldPoint(screenPos);
        wheelPos.z = _listRoot.transform.position.z;
        _listRoot.transform.position = wheelPos;

        // Start open animation
        SetupList(allItems.ToArray());
        showTimer = _showTime;
        enabled = true;
        enableWheel = true;
        showOut = false;
        showBack = false;

        if (_showSnd != null)
        {
            Services.SoundManager.CreateSound(_showSnd, true);
        }
    }
    private void Update()
    {
        if (IsPC && Input.GetMouseButtonDown(1))
        {
            GUI_ImageClicked(_image.gameObject);
        }
    }
    private void StartCooldown()
    {
        // With nothing usable left, no cooldown starts and the button keeps its current look.
        if (NoItemsLeft)
        {
            return;
        }
        cooldownTimer = _cooldownTime;
        _image.Sprite = _cooldownSprite;
        Color col = _image.Color;
        col.a = 0.5f;
        _image.Color = col;
        NGUITools.SetActive(_count.gameObject, false);
        enabled = true;
        enableCool = true;
    }
    /// <summary>
    /// Clicks are ignored while a selection animation plays or while the cooldown runs. Only
    /// objects in itemLookup trigger OnClick, and the cooldown starts before the callback runs.
    /// </summary>
    private void GUI_ListClicked(GameObject obj)
    {
        if (enableWheel && showOut)
        {
            return;
        }
        if (cooldownTimer > 0.0f)
        {
            return;
        }
        ItemIdUse item;
        if (OnClick != null && itemLookup.TryGetValue(obj, out item))
        {
            StartCooldown();
            if (!OnClick(item))
            {
                DeactivateForItem(obj.transform);
            }
        }
    }

    /// <summary>
    /// True when every item is a consumable with zero or fewer charges, and also when the list is
    /// empty.
    /// </summary>
    private bool NoItemsLeft
    {
        get
        {
            for (int i = allItems.Count - 1; i >= 0; --i)
            {
                ItemIdUse item = allItems[i];
                if (!item.IsConsumable || item.ConsumeCount > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Prunes spent consumables and sets the main button's look from what remains; it hides the
    /// button and count when nothing remains.
    /// </summary>
    private void CheckItems()
    {
        // Remove items with too few charges
        for (int i = allItems.Count - 1; i >= 0; --i)
        {
            ItemIdUse item = allItems[i];
            if (item.IsConsumable && item.ConsumeCount <= 0)
            {
                allItems.RemoveAt(i);
            }
        }

        // Handle remaining items
        if (allItems.Count > 0)
        {
            ItemIdUse onlyItem = allItems[0];
            _image.Sprite = onlyItem.Image;
            NGUITools.SetActive(_image.gameObject, true);
            if (allItems.Count == 1)
            {
                if (onlyItem.IsConsumable)
                {
                    _count.RealString = onlyItem.ConsumeCount.ToString(Services.PresentationCulture);
                    NGUITools.SetActive(_count.gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(_count.gameObject, false);
                }
                // The main image itself becomes the only clickable item, so GUI_ListClicked
                // resolves clicks on the button to this item.
                itemLookup.Clear();
                itemLookup.Add(_image.gameObject, onlyItem);
            }
            else
            {
                if (!String.IsNullOrEmpty(_multiSprite))
                {
                    _image.Sprite = _multiSprite;
                }
                NGUITools.SetActive(_count.gameObject, false);
            }
        }
        else
        {
            NGUITools.SetActive(_image.gameObject, false);
            NGUITools.SetActive(_count.gameObject, false);
        }
    }

    /// <summary>
    /// Replaces the whole item set; items filtered out here never reach the wheel.
    /// </summary>
    public void ActivateItems(IEnumerable<ItemIdUse> items)
    {
        allItems.Clear();
        foreach (ItemIdUse item in items)
        {
            if (!item.IsConsumable || item.ConsumeCount > 0)
            {
                allItems.Add(item);
            }
        }

        CheckItems();
    }

    /// <summary>
    /// With a single item only the count display changes, and the button is hidden when no charges
    /// are left. With several items the chosen entry plays the selection animation, and
    /// UpdateSelectWheel hides the wheel afterwards.
    /// </summary>
    public void DeactivateForItem(Transform item)
    {
        if (allItems.Count == 1)
        {
            ItemIdUse onlyItem = allItems[0];
            if (onlyItem.IsConsumable)
            {
                int count = onlyItem.ConsumeCount;
                if (count > 0)
                {
                    _count.RealString = count.ToString(Services.PresentationCulture);
                }
                else
                {
                    NGUITools.SetActive(_image.gameObject, false);
                    NGUITools.SetActive(_count.gameObject, false);
                }
            }
        }
        else
        {
            activeItem = item;
            showTimer = _showOutTime;
            enabled = true;
            enableWheel = true;
            showOut = true;
            showBack = false;
        }
    }
    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);
        if (activeItem == null)
        {
            NGUITools.SetActive(_image.gameObject, false);
        }
        NGUITools.SetActive(_listRoot.gameObject, false);
    }
    /// <summary>
    /// Clearing the timer lets the button be used at once after the next activation.
    /// </summary>
    public void Deactivate()
    {
        cooldownTimer = 0.0f;
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Starts the reverse of the opening animation; UpdateSelectWheel hides the list when it ends.
    /// </summary>
    public void Close()
    {
        showTimer = _showTime;
        enabled = true;
        enableWheel = true;
        showOut = false;
        showBack = true;

        if (_hideSnd != null)
        {
            Services.SoundManager.CreateSound(_hideSnd, true);
        }
    }

    /// <summary>
    /// A single-item button never counts as open, even if the list root is still active.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            return allItems.Count > 1 && _listRoot.gameObject.active;
        }
    }
}
