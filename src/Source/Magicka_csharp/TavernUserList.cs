/*
 * Shows buddies as items in a grid and supports dragging items between lists. UpdateList rebuilds
 * the grid from a buddy sequence, optionally with a Facebook item first, and records each item's
 * drag component in myDrags. OnDragDrop uses myDrags to accept only items dropped from another
 * list and reports them through OnItemDropped. RemoveItem and AddItem keep myDrags and both grids'
 * layout in step as items move, and items forward clicks through ItemActivated.
 */
using System;
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class TavernUserList : MonoBehaviour
{
	public delegate void BuddyFunc(IBuddy buddy);

	public delegate void ItemDropFunc(TavernUserListItem item);

	[SerializeField]
	private TavernUserListItem _itemPrefab;

	[SerializeField]
	private UIGrid _grid;

	[SerializeField]
	private UIDragPanelContents _panelDrag;

	[SerializeField]
	private TavernFacebookListItem _facebookItemPrefab;

	/// <summary>
	/// Drag components of items that belong to this list, used to tell this list's own items from
	/// dropped ones.
	/// </summary>
	private List<GuiDragItem> myDrags = new List<GuiDragItem>();

	public event BuddyFunc OnItemClicked;

	public event ItemDropFunc OnItemDropped;

	public UIPanel Panel
	{
		get
		{
			return _panelDrag.panel;
		}
	}

	public UIGrid Grid
	{
		get
		{
			return _grid;
		}
	}

	private void OnDragDrop(GuiDragDropResults result)
	{
		// Dropping one of this list's own items does nothing; a foreign user item marks the drop
		// as handled and raises OnItemDropped.
		if (!myDrags.Contains(result.item))
		{
			TavernUserListItem tavernUserListItem = result.item.GetComponent<TavernUserListItem>();
			if (tavernUserListItem != null)
			{
				result.responded = true;
				if (this.OnItemDropped != null)
				{
					this.OnItemDropped(tavernUserListItem);
				}
			}
		}
	}

	public void UpdateList(IEnumerable<IBuddy> newList, bool addFacebookButtonFirst = false, TavernFacebookListItem.OnClickFunc onClickFunc = null)
	{
		while (_grid.transform.childCount > 0)
		{
			Transform child = _grid.transform.GetChild(0);
			// Detaching first makes childCount drop right away, since Destroy only takes effect at
			// the end of the frame; without it the loop would never end.
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
		if (addFacebookButtonFirst)
		{
			TavernFacebookListItem tavernFacebookListItem = (TavernFacebookListItem)UnityEngine.Object.Instantiate(_facebookItemPrefab);
			tavernFacebookListItem.onClickFunc = onClickFunc;
			tavernFacebookListItem.transform.parent = _grid.transform;
			tavernFacebookListItem.transform.localPosition = _itemPrefab.transform.position;
			tavernFacebookListItem.transform.localScale = _itemPrefab.transform.localScale;
			myDrags.Add(tavernFacebookListItem.GetComponent<GuiDragItem>());
		}
		foreach (IBuddy newListItem in newList)
		{
			TavernUserListItem tavernUserListItem = (TavernUserListItem)UnityEngine.Object.Instantiate(_itemPrefab);
			tavernUserListItem.transform.parent = _grid.transform;
			tavernUserListItem.transform.localPosition = _itemPrefab.transform.position;
			tavernUserListItem.transform.localScale = _itemPrefab.transform.localScale;
			myDrags.Add(tavernUserListItem.GetComponent<GuiDragItem>());
			tavernUserListItem.SetInfo(this, newListItem);
		}
		_panelDrag.ResetPosition();
		_grid.repositionNow = true;
		_grid.Reposition();
	}

	public static bool RemoveItem(TavernUserListItem item)
	{
		GuiDragItem component = item.GetComponent<GuiDragItem>();
		// Static, so it works through the item's own Parent list; returns whether that list was
		// tracking the item's drag component.
		bool result = item.Parent.myDrags.Remove(component);
		TavernUserList parent = item.Parent;
		UnityEngine.Object.Destroy(item.gameObject);
		parent._grid.repositionNow = true;
		parent._grid.Reposition();
		return result;
	}

	public void AddItem(TavernUserListItem item)
	{
		TavernUserList parent = item.Parent;
		GuiDragItem component = item.GetComponent<GuiDragItem>();
		// The item leaves the old list's tracking and joins this one, and both grids are laid out
		// again.
		parent.myDrags.Remove(component);
		item.transform.parent = _grid.transform;
		item.Parent = this;
		item.transform.localPosition = _itemPrefab.transform.position;
		myDrags.Add(component);
		_grid.repositionNow = true;
		_grid.Reposition();
		parent._grid.repositionNow = true;
		parent._grid.Reposition();
	}

	internal void ItemActivated(IBuddy buddy)
	{
		// Items call this when clicked so listeners receive the buddy, not the item.
		if (this.OnItemClicked != null)
		{
			this.OnItemClicked(buddy);
		}
	}
}
