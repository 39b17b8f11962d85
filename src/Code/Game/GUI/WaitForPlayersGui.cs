/*
 * Shows a countdown panel that lists the players being waited on and reports when the wait ends.
 * Activate resets the timer, shows the object and rebuilds the list from network user ids 1 to 3,
 * reusing existing child rows before cloning the prototype. allItems is indexed by player index,
 * with slot 0 and absent players left null. PlayerReady plays a row's animation and lowers
 * readyCounter. FixedUpdate counts the timer down, scales the progress bar and, when it reaches
 * zero, disables the component and raises OnDone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaitForPlayersGui : MonoBehaviour
{
    public delegate void OnDoneFunc();
    public event OnDoneFunc OnDone;

    [SerializeField]
    private UIGrid _playerList;
    [SerializeField]
    private GameObject _listItemPrototype;
    [SerializeField]
    private float _waitTime = 15.0f;
    [SerializeField]
    private Transform _progressBar = null;
    [SerializeField]
    private Color[] _networkColors = null;


    private float timer = 0.0f;
    private int readyCounter = 0;
    private List<GameObject> allItems = new List<GameObject>();

    private void Awake()
    {
        // Starts hidden; Activate is what shows it.
        NGUITools.SetActive(gameObject, false);
    }

    private void SetupItem(GameObject item, NetworkUserId id)
    {
        UILabel lbl = item.GetComponentInChildren<UILabel>();
        lbl.text = Utility.ReplaceWithFacebookBuddy(id.Profile.Buddy).Nick;
        // Friends share one color; everyone else is colored by network index, so _networkColors
        // needs an entry for every id.Index that can occur.
        lbl.color = Utility.IsFacebookFriend(id.Profile.Buddy.Id.Id) ? Utility.FacebookColor : _networkColors[id.Index];
        IEnumerable<ItemIdEquip> equips = id.Profile.GetActiveEquips();
        ItemIdEquip robeItem = null;
        // The first Robe equip wins; with none, a reused row keeps whatever sprite it showed
        // before.
        foreach (ItemIdEquip equip in equips)
        {
            if (equip.ItemPrefab.Type == EquipableItem.ItemType.Robe)
            {
                robeItem = equip;
                break;
            }
        }
        if (robeItem != null)
        {
            ConfigSprite spr = item.GetComponentInChildren<ConfigSprite>();
            spr.Sprite = robeItem.Image;
        }

        Animation anim = item.GetComponentInChildren<Animation>();
        if (anim != null)
        {
            // Rewinds to the first frame and samples it, so a reused row shows its starting pose
            // instead of a finished animation.
            anim[anim.clip.name].time = 0.0f;
            anim.Sample();
        }
    }

    private void SetupPlayerList()
    {
        // Existing rows are snapshotted so they can be reused in order before any new clone is
        // made.
        List<GameObject> prevItems = new List<GameObject>();
        for (int i = 0; i < _playerList.transform.GetChildCount(); i++)
        {
            prevItems.Add(_playerList.transform.GetChild(i).gameObject);
        }
        allItems.Clear();

        // Placeholder so allItems[i] lines up with network index i.
        allItems.Add(null);
        int itemIndex = 0;
        // Example: users present at 1 and 3 give allItems = [null, row0, null, row1], with row0
        // and row1 taken from the first two old rows.
        for (int i = 1; i < 4; ++i)
        {
            NetworkUserId id = Services.NetworkManager.GetUserId(i);
            GameObject item = null;
            if (id != null)
            {
                if (prevItems.Count > itemIndex)
                {
                    SetupItem(prevItems[itemIndex], id);
                    item = prevItems[itemIndex];
                }
                else
                {
                    GameObject obj = (GameObject)UnityEngine.Object.Instantiate(_listItemPrototype);
                    obj.transform.parent = _listItemPrototype.transform.parent;
                    obj.transform.position = _listItemPrototype.transform.position;
                    obj.transform.localScale = _listItemPrototype.transform.localScale;
                    SetupItem(obj, id);
                    item = obj;
                }
                itemIndex++;
            }
            allItems.Add(item);
        }

        // Leftover rows are hidden, not destroyed, so a later call can reuse them.
        for (; itemIndex < prevItems.Count; itemIndex++)
        {
            NGUITools.SetActive(prevItems[itemIndex], false);
        }
        _playerList.Reposition();
        // allItems always holds four entries here, null slots included, so the counter starts at
        // 4.
        readyCounter = allItems.Count;
    }

    public void PlayerReady(int index)
    {
        // Out-of-range or empty slots are ignored; repeated calls for the same index lower the
        // counter again.
        if (index < allItems.Count && allItems[index] != null)
        {
            AnimationActivator select = allItems[index].GetComponentInChildren<AnimationActivator>();
            if (select != null)
            {
                select.PlayIn();
            }
            readyCounter--;
        }
    }

    public void Activate()
    {
        enabled = true;
        timer = _waitTime;
        NGUITools.SetActive(gameObject, true);
        SetupPlayerList();
    }
    public void Deactivate()
    {
        enabled = false;
        NGUITools.SetActive(gameObject, false);
    }

    public float WaitTime
    {
        get { return _waitTime; }
    }
    public float TimeLeft
    {
        get { return timer; }
    }

    public bool Active
    {
        get { return gameObject.active; }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed timestep.
        timer -= Time.deltaTime;
        if (_progressBar != null)
        {
            // Example: waitTime 15 and timer 5 give 0.667; the clamp keeps a negative timer at 1.
            float progress = Mathf.Clamp(1.0f - (timer / _waitTime), 0.0f, 1.0f);
            Vector3 scale = _progressBar.localScale;
            scale.x = progress;
            _progressBar.localScale = scale;
        }
        if (timer <= 0.0f)
        {
            // Turning the component off stops FixedUpdate, so OnDone fires once per Activate.
            enabled = false;
            if (OnDone != null)
            {
                OnDone();
            }
        }
    }
}
