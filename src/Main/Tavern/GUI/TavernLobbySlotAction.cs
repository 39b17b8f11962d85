/*
 * Pick list of choices built from matching arrays of labels and callbacks. Setup checks that the
 * two arrays have the same length, rebuilds the grid items from the prototype and then hides the
 * list. Four lists (text, object, callback, checkbox) stay aligned by position. A click finds the
 * item's position in the object list and runs the callback at that position, and Activate ticks
 * the checkbox whose text matches a value and shows the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TavernLobbySlotAction : MonoBehaviour
{
    [SerializeField]
    private UIGrid _list;

    [SerializeField]
    private GameObject _listItemPrototype;
    /// <summary>
    /// Found on the grid in Awake and used to reset the scroll position after each rebuild.
    /// </summary>
    private UIDragPanelContents panelDrag;
    private List<ConfigText> allTexts = new List<ConfigText>();
    private List<GameObject> allObjs = new List<GameObject>();
    private List<SelectFunc> allFuncs = new List<SelectFunc>();
    private List<UICheckbox> allCheckbox = new List<UICheckbox>();

    private void Awake()
    {
        this.panelDrag = this._list.GetComponent<UIDragPanelContents>();
    }

    private void ClickedItem(GameObject obj)
    {
        // Linear search; an object not in the list runs nothing.
        for (int i = 0; i < this.allObjs.Count; i++)
        {
            if (this.allObjs[i] == obj)
            {
                SelectFunc sf = this.allFuncs[i];
                sf();
            }
        }
    }

    private void SetupList(string[] strings, SelectFunc[] selectActions)
    {
        // The grid and all four lists are cleared together, so indices stay matched for
        // ClickedItem and Activate.
        Utility.GUIResetList(this._list.transform);
        this.allTexts.Clear();
        this.allFuncs.Clear();
        this.allObjs.Clear();
        this.allCheckbox.Clear();

        for (int i = 0; i < strings.Length; i++)
        {
            GameObject obj = Utility.GUIGetNextListItemObject(this._list.transform, this._listItemPrototype);
            ConfigText t = obj.GetComponentInChildren<ConfigText>();
            t.String = strings[i];
            UICheckbox ch = obj.GetComponentInChildren<UICheckbox>();
            this.allTexts.Add(t);
            // Callback i pairs with label i, which is why Setup requires equal lengths.
            this.allFuncs.Add(selectActions[i]);
            this.allObjs.Add(obj);
            this.allCheckbox.Add(ch);
            var listener = UIEventListener.Add(obj);
            listener.onClick = ClickedItem;
        }

        this.panelDrag.ResetPosition();
        this._list.Reposition();
    }

    public void Setup(string[] strings, SelectFunc[] selectActions)
    {
        if (strings.Length != selectActions.Length)
        {
            // Thrown before anything is rebuilt, so a mismatch leaves the earlier items in place.
            throw new Exception("String and function array length mismatch");
        }

        this.SetupList(strings, selectActions);
        this.Hide();
    }

    public void Activate(string currentValue)
    {
        for (int i = 0; i < this.allTexts.Count; i++)
        {
            // Matches on StartString and skips items without a checkbox; checkboxes that don't
            // match are not unchecked here.
            if (this.allTexts[i].StartString == currentValue && this.allCheckbox[i] != null)
            {
                this.allCheckbox[i].isChecked = true;
            }
        }
        this.enabled = false;
        NGUITools.SetActive(this.gameObject, true);
    }
    
    public void Deactivate()
    {
        // Only turns the component off; the list stays visible until Hide.
        this.enabled = false;
    }

    public void Hide()
    {
        NGUITools.SetActive(this.gameObject, false);
    }

    public delegate void SelectFunc();
}
