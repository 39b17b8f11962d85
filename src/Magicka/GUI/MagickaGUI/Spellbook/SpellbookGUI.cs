/*
 * Shows a spellbook window whose tabs list magicks, enemies, elements, protips and achievements,
 * with a detail panel for the selected entry. Activate picks which tabs are visible and chooses
 * one. ActivateTab then calls a Setup method, and each of those feeds an item array into
 * SetupItems. SetupItems builds one list row per item and wires each row's click to ActivateItem,
 * which fills the detail panel according to the item's runtime type. Awake must run before any of
 * this, because it caches the orb arrays, drag panel and prototype scale used later. GetBook keeps
 * one instance per prefab in a static map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpellbookGui : MonoBehaviour
{
	/// <summary>
	/// Pairs a tab's label with its background. Show toggles both, while SetEnabled only tints the
	/// label white or gray so that ActivateTab can mark the current tab.
	/// </summary>
	[Serializable]
	public class TabData
	{
		[SerializeField]
		private ConfigText _tabText;

		[SerializeField]
		private Transform _background;

		[SerializeField]
		private TabType _type;

		public ConfigText TabText => _tabText;

		public Transform Background => _background;

		public TabType Type => _type;

		public void Show(bool show)
		{
			NGUITools.SetActive(_tabText.gameObject, show);
			NGUITools.SetActive(_background.gameObject, show);
		}

		public void SetEnabled(bool enabled)
		{
			_tabText.Color = enabled ? Color.white : Color.gray;
		}
	}

	/// <summary>
	/// Maps one element flag to a sprite name. SpriteForElement scans these entries in order.
	/// </summary>
	[Serializable]
	public class ElementSprite
	{
		[SerializeField]
		private Elements _element;

		[SerializeField]
		private string _spriteName;

		public Elements Element => _element;

		public string SpriteName => _spriteName;
	}

	/// <summary>
	/// ActivateTab switches on these values to choose which Setup method fills the list.
	/// </summary>
	public enum TabType
	{
		Magicks = 0,
		Enemies = 1,
		Elements = 2,
		Protips = 3,
		Achievements = 4
	}

	/// <summary>
	/// Maps each prefab to the instance created from it. Entries whose instance Unity has since
	/// destroyed are dropped lazily in GetBook.
	/// </summary>
	private static Dictionary<SpellbookGui, SpellbookGui> ActiveBooks = new Dictionary<SpellbookGui, SpellbookGui>();

	[SerializeField]
	private AnimationActivator _window;

	[SerializeField]
	private UITable _magicList;

	[SerializeField]
	private GameObject _magicItemPrototype;

	[SerializeField]
	private ConfigText _magicDescription;

	[SerializeField]
	private ConfigSprite _magicPicture;

	[SerializeField]
	private ConfigText _magicName;

	[SerializeField]
	private UIGrid _infoOrbContainer;

	[SerializeField]
	private GraphicsPreviewGui _infoGraphics;

	[SerializeField]
	private TabData[] _tabs;

	/// <summary>
	/// These tabs are shown only when Activate is called with special set. In that case Activate
	/// reads element 0, so the array must not be empty.
	/// </summary>
	[SerializeField]
	private TabType[] _specialTabs;

	[SerializeField]
	public ElementSprite[] _elementSprites;

	[SerializeField]
	public ItemId[] _elementItems;

	[SerializeField]
	public ItemId[] _protipItems;

	[SerializeField]
	private UIGrid _enemyStats;

	[SerializeField]
	private Transform _weakImgHolder;

	[SerializeField]
	private Transform _resistImgHolder;

	[SerializeField]
	private ConfigText _hpText;

	[SerializeField]
	private float _magicTextY;

	[SerializeField]
	private float _basicTextY;

	/// <summary>
	/// Horizontal spacing between orbs laid out by SetupOrbs. Orbs within a combined element sit
	/// half this apart.
	/// </summary>
	[SerializeField]
	private float _imgSpace = 15f;

	[SerializeField]
	private float _magicTextScale = 30f;

	[SerializeField]
	private float _basicTextScale = 48f;

	[SerializeField]
	private float _basicItemScale = 1f;

	private UIDragPanelContents panelDrag;

	/// <summary>
	/// Maps each item to its row and is rebuilt by every SetupItems call. ActivateItem uses it to
	/// check and scroll to the row, and Activate treats an empty map as an empty list.
	/// </summary>
	private Dictionary<ItemId, GameObject> allListItems = new Dictionary<ItemId, GameObject>();

	private ConfigSprite[] infoOrbs;

	private ConfigSprite[] weakImgs;

	private ConfigSprite[] resistImgs;

	/// <summary>
	/// The prototype row's Y scale, captured in Awake. Magic rows keep it; other rows use
	/// _basicItemScale and scale their label to compensate.
	/// </summary>
	private float magicItemScale;

	public bool Active => _window.Visible;

	/// <summary>
	/// Returns the first matching entry's sprite name, or null when no entry exists. Callers either
	/// skip null or assign it as the sprite.
	/// </summary>
	private string SpriteForElement(Elements element)
	{
		ElementSprite[] elementSprites = _elementSprites;
		foreach (ElementSprite elementSprite in elementSprites)
		{
			if (elementSprite.Element == element)
			{
				return elementSprite.SpriteName;
			}
		}
		return null;
	}

	/// <summary>
	/// Hides every orb, then places sprites left to right and returns whether any were shown, so
	/// the caller can hide the empty holder. A combined element (nonzero BaseTypes) expands into
	/// each set bit among the low 13, placed half a space apart and followed by another half space.
	/// With _imgSpace 15 and two bases, the orbs sit at x 0 and 7.5 and the next element starts at
	/// 22.5. A plain element advances by a full 15.
	/// </summary>
	private bool SetupOrbs(List<Element> elements, ConfigSprite[] orbs)
	{
		foreach (ConfigSprite orbSprite in orbs)
		{
			NGUITools.SetActive(orbSprite.gameObject, false);
		}
		int usedOrbs = 0;
		float posX = 0f;
		foreach (Element element in elements)
		{
			if (element.BaseTypes != 0)
			{
				List<Elements> baseTypes = new List<Elements>();
				for (int j = 0; j < 13; j++)
				{
					if (((int)element.BaseTypes & (1 << j)) != 0)
					{
						baseTypes.Add((Elements)(1 << j));
					}
				}
				// A group is placed only if all of its bases fit in the remaining orbs, so a
				// combined element is never shown partially.
				if (baseTypes.Count > 0 && usedOrbs + baseTypes.Count <= orbs.Length)
				{
					float halfSpace = _imgSpace * 0.5f;
					foreach (Elements baseType in baseTypes)
					{
						string spriteName = SpriteForElement(baseType);
						if (spriteName != null)
						{
							ConfigSprite orb = orbs[usedOrbs];
							orb.Sprite = spriteName;
							NGUITools.SetActive(orb.gameObject, true);
							Vector3 localPosition = orb.transform.localPosition;
							localPosition.x = posX;
							orb.transform.localPosition = localPosition;
							posX += halfSpace;
							usedOrbs++;
						}
					}
					posX += halfSpace;
				}
			}
			else
			{
				string spriteName = SpriteForElement(element.ElementType);
				if (spriteName != null)
				{
					ConfigSprite orb = orbs[usedOrbs];
					orb.Sprite = spriteName;
					NGUITools.SetActive(orb.gameObject, true);
					Vector3 localPosition = orb.transform.localPosition;
					localPosition.x = posX;
					orb.transform.localPosition = localPosition;
					posX += _imgSpace;
					usedOrbs++;
				}
			}
			// Stops once every orb slot is filled, even if elements remain.
			if (usedOrbs >= orbs.Length)
			{
				break;
			}
		}
		return usedOrbs > 0;
	}

	/// <summary>
	/// Shows picture and orb row. Orbs up to NumElements get that element's sprite and the rest are
	/// hidden. Reposition afterwards lets the grid close the gaps left by hidden orbs.
	/// </summary>
	private void ActivateMagic(ItemIdMagic item)
	{
		NGUITools.SetActive(_enemyStats.gameObject, false);
		NGUITools.SetActive(_infoOrbContainer.gameObject, true);
		_magicName.String = item.ItemName;
		_magicDescription.String = item.ItemDesc;
		NGUITools.SetActive(_magicPicture.gameObject, true);
		_magicPicture.Sprite = item.Image;
		int numElements = item.NumElements;
		for (int i = 0; i < infoOrbs.Length; i++)
		{
			ConfigSprite orb = infoOrbs[i];
			if (i < numElements)
			{
				NGUITools.SetActive(orb.gameObject, true);
				orb.Sprite = SpriteForElement(item.GetElement(i));
			}
			else
			{
				NGUITools.SetActive(orb.gameObject, false);
			}
		}
		_infoOrbContainer.Reposition();
		_infoGraphics.Visible = false;
	}

	/// <summary>
	/// A locked enemy (for example one passed straight to Activate) shows only the hidden-name key.
	/// An unlocked one gets its animation and material loaded from Resources by path, and a stats
	/// block with weak orbs, immune orbs and max health.
	/// </summary>
	private void ActivateEnemy(ItemIdEnemy item)
	{
		NGUITools.SetActive(_magicPicture.gameObject, false);
		NGUITools.SetActive(_infoOrbContainer.gameObject, false);
		if (!Services.LocalProfile.IsUnlocked(item))
		{
			_magicName.String = "spellbook_enemy_hidden";
			_magicDescription.String = string.Empty;
			_infoGraphics.Visible = false;
			NGUITools.SetActive(_enemyStats.gameObject, false);
			return;
		}
		_magicName.String = item.ItemName;
		_magicDescription.String = item.ItemDesc;
		_infoGraphics.Visible = true;
		Animation graphics = (Animation)Resources.Load(item.GraphicsPath, typeof(Animation));
		Material material = (Material)Resources.Load(item.MaterialPath, typeof(Material));
		_infoGraphics.SetGraphics(graphics, material, item);
		NGUITools.SetActive(_enemyStats.gameObject, true);
		// Moves the stats grid below the description: world y drops by (relative height + 0.5)
		// times the world Y scale. With height 3 and scale 0.01, that is 0.035 lower than the
		// description.
		Vector2 relativeSize = _magicDescription.GetComponent<UIWidget>().relativeSize;
		Vector3 position = _magicDescription.transform.position;
		position.y -= (relativeSize.y + 0.5f) * _magicDescription.transform.lossyScale.y;
		_enemyStats.transform.position = position;
		List<Element> weakElements = Services.LogicData.Elements.GetElementsForTypes(item.GetWeak());
		NGUITools.SetActive(_weakImgHolder.gameObject, true);
		// The holder is shown before SetupOrbs and hidden again when no weakness orb could be
		// displayed. The resist block below follows the same pattern.
		if (!SetupOrbs(weakElements, weakImgs))
		{
			NGUITools.SetActive(_weakImgHolder.gameObject, false);
		}
		List<Element> immuneElements = Services.LogicData.Elements.GetElementsForTypes(item.GetImmune());
		NGUITools.SetActive(_resistImgHolder.gameObject, true);
		if (!SetupOrbs(immuneElements, resistImgs))
		{
			NGUITools.SetActive(_resistImgHolder.gameObject, false);
		}
		// Formats max health with the presentation culture and inserts it into the fetched text of
		// the label's start string.
		_hpText.RealString = Services.TextFetcher.Fetch(_hpText.StartString, item.MaxHealth.ToString(Services.PresentationCulture));
		_enemyStats.Reposition();
	}

	/// <summary>
	/// Name and description are always shown, but the picture appears only once the achievement is
	/// unlocked.
	/// </summary>
	private void ActivateAchievement(ItemIdAchievement item)
	{
		NGUITools.SetActive(_magicPicture.gameObject, true);
		NGUITools.SetActive(_enemyStats.gameObject, false);
		NGUITools.SetActive(_infoOrbContainer.gameObject, false);
		_magicName.String = item.ItemName;
		_magicDescription.String = item.ItemDesc;
		if (!Services.LocalProfile.IsUnlocked(item))
		{
			NGUITools.SetActive(_magicPicture.gameObject, false);
		}
		else
		{
			NGUITools.SetActive(_magicPicture.gameObject, true);
			_magicPicture.Sprite = item.Image;
		}
		_infoGraphics.Visible = false;
	}

	/// <summary>
	/// Fallback for items of no more specific type, such as element and protip entries: name,
	/// description and picture.
	/// </summary>
	private void ActivateBaseItem(ItemId item)
	{
		NGUITools.SetActive(_magicPicture.gameObject, true);
		NGUITools.SetActive(_enemyStats.gameObject, false);
		NGUITools.SetActive(_infoOrbContainer.gameObject, false);
		_magicName.String = item.ItemName;
		_magicDescription.String = item.ItemDesc;
		_magicPicture.Sprite = item.Image;
		_infoGraphics.Visible = false;
	}

	/// <summary>
	/// Fills the detail panel by type, then checks the item's row if it is in the current list. An
	/// item outside the list, for instance one from another tab, updates only the panel. With
	/// scrolling, the panel is moved to the negated row Y so that row comes to the top.
	/// </summary>
	private void ActivateItem(ItemId item, bool withScroll = false)
	{
		if (item is ItemIdMagic)
		{
			ActivateMagic((ItemIdMagic)item);
		}
		else if (item is ItemIdEnemy)
		{
			ActivateEnemy((ItemIdEnemy)item);
		}
		else if (item is ItemIdAchievement)
		{
			ActivateAchievement((ItemIdAchievement)item);
		}
		else
		{
			ActivateBaseItem(item);
		}
		if (allListItems.TryGetValue(item, out var listItem))
		{
			UICheckbox checkbox = listItem.GetComponentInChildren<UICheckbox>();
			if (checkbox != null)
			{
				checkbox.isChecked = true;
			}
			if (withScroll)
			{
				Vector3 localPosition = listItem.transform.localPosition;
				localPosition.x = (localPosition.z = 0f);
				localPosition.y = 0f - listItem.transform.localPosition.y;
				panelDrag.SetRelativePosition(localPosition);
			}
		}
	}

	/// <summary>
	/// Clears the detail panel, used when the selected tab has nothing to show.
	/// </summary>
	private void HideInfo()
	{
		NGUITools.SetActive(_magicPicture.gameObject, true);
		NGUITools.SetActive(_enemyStats.gameObject, false);
		NGUITools.SetActive(_magicPicture.gameObject, false);
		NGUITools.SetActive(_infoOrbContainer.gameObject, false);
		_infoGraphics.Visible = false;
		_magicDescription.RealString = string.Empty;
		_magicName.RealString = string.Empty;
	}

	/// <summary>
	/// Magic rows keep the prototype's Y scale and use the magic text scale and offset. Child
	/// sprites up to NumElements show the recipe's elements and the rest are hidden. Always returns
	/// true, so the row is clickable.
	/// </summary>
	private bool SetupMagicItem(ItemIdMagic item, GameObject itemInfo)
	{
		ConfigText label = itemInfo.GetComponentInChildren<ConfigText>();
		label.transform.localScale = new Vector3(_magicTextScale, _magicTextScale, 1f);
		Vector3 localPosition = label.transform.localPosition;
		localPosition.y = _magicTextY;
		label.transform.localPosition = localPosition;
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.y = magicItemScale;
		itemInfo.transform.localScale = localScale;
		List<ConfigSprite> sprites = new List<ConfigSprite>(itemInfo.GetComponentsInChildren<ConfigSprite>());
		label.String = item.ItemName;
		label.Color = Color.white;
		for (int j = 0; j < sprites.Count; j++)
		{
			if (j < item.NumElements)
			{
				sprites[j].Sprite = SpriteForElement(item.GetElement(j));
			}
			else
			{
				NGUITools.SetActive(sprites[j].gameObject, false);
			}
		}
		UICheckbox checkbox = itemInfo.GetComponentInChildren<UICheckbox>();
		if (checkbox != null)
		{
			checkbox.isChecked = false;
		}
		return true;
	}

	/// <summary>
	/// Hides every row sprite and sets the row to _basicItemScale. The label's Y scale is divided
	/// by that and multiplied by magicItemScale, so its on-screen height matches magic rows: with
	/// 48, row scale 2 and prototype 1, the label gets 24, rendered as 48.
	/// </summary>
	private bool SetupEnemyItem(ItemIdEnemy item, GameObject itemInfo)
	{
		ConfigSprite[] sprites = itemInfo.GetComponentsInChildren<ConfigSprite>();
		for (int i = 0; i < sprites.Length; i++)
		{
			NGUITools.SetActive(sprites[i].gameObject, false);
		}
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.y = _basicItemScale;
		itemInfo.transform.localScale = localScale;
		ConfigText label = itemInfo.GetComponentInChildren<ConfigText>();
		label.Color = Color.white;
		label.transform.localScale = new Vector3(_basicTextScale, _basicTextScale / _basicItemScale * magicItemScale, 1f);
		Vector3 localPosition = label.transform.localPosition;
		localPosition.y = _basicTextY;
		label.transform.localPosition = localPosition;
		// A locked enemy row still returns true, so it stays clickable and shows the hidden entry.
		if (!Services.LocalProfile.IsUnlocked(item))
		{
			label.String = "spellbook_enemy_hidden";
			return true;
		}
		label.String = item.ItemName;
		return true;
	}

	/// <summary>
	/// Generic rows: achievements use the magic text scale and are grayed while locked. Any other
	/// item uses the basic text scale.
	/// </summary>
	private bool SetupItem(ItemId item, GameObject itemInfo)
	{
		ConfigSprite[] sprites = itemInfo.GetComponentsInChildren<ConfigSprite>();
		for (int i = 0; i < sprites.Length; i++)
		{
			NGUITools.SetActive(sprites[i].gameObject, false);
		}
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.y = _basicItemScale;
		itemInfo.transform.localScale = localScale;
		ConfigText label = itemInfo.GetComponentInChildren<ConfigText>();
		label.Color = Color.white;
		if (item is ItemIdAchievement)
		{
			label.transform.localScale = new Vector3(_magicTextScale, _magicTextScale / _basicItemScale * magicItemScale, 1f);
			if (!Services.LocalProfile.IsUnlocked(item))
			{
				label.Color = Color.gray;
			}
		}
		else
		{
			label.transform.localScale = new Vector3(_basicTextScale, _basicTextScale / _basicItemScale * magicItemScale, 1f);
		}
		Vector3 localPosition = label.transform.localPosition;
		localPosition.y = _basicTextY;
		label.transform.localPosition = localPosition;
		label.String = item.ItemName;
		return true;
	}

	/// <summary>
	/// Resets the list and map, then creates a row from the prototype for each item, dispatches by
	/// type, unchecks it and attaches a click handler. Afterwards the drag panel is reset and the
	/// table laid out. The first item is selected with scrolling; with no items the panel is
	/// cleared.
	/// </summary>
	private void SetupItems(ItemId[] items)
	{
		_magicDescription.String = string.Empty;
		Utility.GUIResetList(_magicList.transform);
		allListItems.Clear();
		if (items != null && items.Length != 0)
		{
			foreach (ItemId itemId in items)
			{
				GameObject listItem = Utility.GUIGetNextListItemObject(_magicList.transform, _magicItemPrototype);
				// Dictionary.Add throws if the same item appears twice in the array.
				allListItems.Add(itemId, listItem);
				bool isSetUp = false;
				if (itemId is ItemIdMagic)
				{
					isSetUp = SetupMagicItem((ItemIdMagic)itemId, listItem);
				}
				else if (itemId is ItemIdEnemy)
				{
					isSetUp = SetupEnemyItem((ItemIdEnemy)itemId, listItem);
				}
				else if (itemId is ItemId)
				{
					isSetUp = SetupItem(itemId, listItem);
				}
				UICheckbox checkbox = listItem.GetComponentInChildren<UICheckbox>();
				if (checkbox != null)
				{
					checkbox.Uncheck();
				}
				if (isSetUp)
				{
					UIEventListener listener = UIEventListener.Add(listItem.gameObject);
					// The handler closes over this local, so each row activates its own item.
					ItemId tItem = itemId;
					listener.onClick = delegate
					{
						ActivateItem(tItem);
					};
				}
			}
		}
		panelDrag.ResetPosition();
		_magicList.Reposition();
		if (items.Length > 0)
		{
			ActivateItem(items[0], withScroll: true);
		}
		else
		{
			HideInfo();
		}
	}

	private void SetupMagics()
	{
		SetupItems(Services.LocalProfile.GetUnlockedMagics().ToArray());
	}

	/// <summary>
	/// Orders enemies by ascending EnemyNo.
	/// </summary>
	private static int EnemySorter(ItemIdEnemy a, ItemIdEnemy b)
	{
		return a.EnemyNo - b.EnemyNo;
	}

	/// <summary>
	/// Lists only enemies the profile has unlocked, taken from the static database and sorted by
	/// number.
	/// </summary>
	private void SetupEnemies()
	{
		List<ItemIdEnemy> enemies = new List<ItemIdEnemy>();
		foreach (ItemId item in Services.StaticDatabase.GetItems())
		{
			if (item is ItemIdEnemy && Services.LocalProfile.IsUnlocked(item))
			{
				enemies.Add((ItemIdEnemy)item);
			}
		}
		enemies.Sort(EnemySorter);
		SetupItems(enemies.ToArray());
	}

	private void SetupElements()
	{
		SetupItems(_elementItems);
	}

	private void SetupProtips()
	{
		SetupItems(_protipItems);
	}

	/// <summary>
	/// Unlocked achievements come first in profile order. Locked ones from the database follow
	/// unless marked Hidden, and the Contains check keeps each achievement listed once.
	/// </summary>
	private void SetupAchievements()
	{
		List<ItemId> achievements = new List<ItemId>();
		foreach (ItemId unlockedItem in Services.LocalProfile.GetAllUnlockedItems())
		{
			if (unlockedItem is ItemIdAchievement)
			{
				achievements.Add(unlockedItem);
			}
		}
		foreach (ItemId item in Services.StaticDatabase.GetItems())
		{
			if (item is ItemIdAchievement && !achievements.Contains(item))
			{
				ItemIdAchievement achievement = (ItemIdAchievement)item;
				if (!achievement.Hidden)
				{
					achievements.Add(item);
				}
			}
		}
		SetupItems(achievements.ToArray());
	}

	/// <summary>
	/// Registers Deactivate as the back action and shows the window. Special mode hides every tab
	/// and then shows and marks each special tab without loading items. Otherwise all tabs are
	/// shown and special ones hidden again. A magic, enemy or achievement forItem opens its tab;
	/// with no forItem the first special or first regular tab opens. Other item types keep the
	/// current list, but the item is still shown with scrolling before the in-animation plays.
	/// </summary>
	public void Activate(ItemId forItem = null, bool special = false)
	{
		Services.PushBackAction(Deactivate);
		NGUITools.SetActive(_window.gameObject, true);
		if (special)
		{
			TabData[] tabs = _tabs;
			foreach (TabData tabData in tabs)
			{
				tabData.Show(show: false);
			}
			TabType[] specialTabs = _specialTabs;
			for (int i = 0; i < specialTabs.Length; i++)
			{
				// Each call enables only its own tab and grays the rest, so only the last special
				// tab ends up white.
				ActivateTab(specialTabs[i], withItems: false);
			}
		}
		else
		{
			foreach (TabData tabData in _tabs)
			{
				tabData.Show(show: true);
			}
			TabType[] specialTabs = _specialTabs;
			for (int i = 0; i < specialTabs.Length; i++)
			{
				DeactivateTab(specialTabs[i]);
			}
		}
		if (forItem != null)
		{
			if (forItem is ItemIdMagic)
			{
				GUI_ActivateMagics();
			}
			else if (forItem is ItemIdEnemy)
			{
				GUI_ActivateEnemies();
			}
			else if (forItem is ItemIdAchievement)
			{
				GUI_ActivateAchievements();
			}
		}
		else if (special)
		{
			ActivateTab(_specialTabs[0]);
		}
		else
		{
			ActivateTab(_tabs[0].Type);
		}
		if (allListItems.Count == 0)
		{
			HideInfo();
		}
		if (forItem != null)
		{
			ActivateItem(forItem, withScroll: true);
		}
		_window.PlayIn();
	}

	/// <summary>
	/// Plays the out-animation and removes the back action that Activate pushed. OnDestroy removes
	/// it too, in case the book is destroyed while open.
	/// </summary>
	public void Deactivate()
	{
		_window.PlayOut();
		Services.PopBackAction(Deactivate);
	}

	private void GUI_Back()
	{
		Deactivate();
	}

	/// <summary>
	/// Shows and tints the matching tab and grays the others without hiding them. With withItems
	/// false, only the tab states change and the list stays as it was.
	/// </summary>
	private void ActivateTab(TabType type, bool withItems = true)
	{
		for (int i = 0; i < _tabs.Length; i++)
		{
			TabData tabData = _tabs[i];
			if (tabData.Type == type)
			{
				tabData.Show(show: true);
				tabData.SetEnabled(enabled: true);
				continue;
			}
			tabData.SetEnabled(enabled: false);
		}
		if (withItems)
		{
			switch (type)
			{
			case TabType.Magicks:
				SetupMagics();
				break;
			case TabType.Enemies:
				SetupEnemies();
				break;
			case TabType.Elements:
				SetupElements();
				break;
			case TabType.Protips:
				SetupProtips();
				break;
			case TabType.Achievements:
				SetupAchievements();
				break;
			}
		}
	}

	/// <summary>
	/// Hides every tab of this type. Its enabled tint is left unchanged.
	/// </summary>
	private void DeactivateTab(TabType type)
	{
		TabData[] tabs = _tabs;
		foreach (TabData tabData in tabs)
		{
			if (tabData.Type == type)
			{
				tabData.Show(show: false);
			}
		}
	}

	private void GUI_ActivateMagics()
	{
		ActivateTab(TabType.Magicks);
	}

	private void GUI_ActivateEnemies()
	{
		ActivateTab(TabType.Enemies);
	}

	private void GUI_ActivateElements()
	{
		ActivateTab(TabType.Elements);
	}

	private void GUI_ActivateProtips()
	{
		ActivateTab(TabType.Protips);
	}

	private void GUI_ActivateAchievements()
	{
		ActivateTab(TabType.Achievements);
	}

	/// <summary>
	/// Caches what the Setup and Activate methods rely on, including the orb sprites under each
	/// holder.
	/// </summary>
	private void Awake()
	{
		magicItemScale = _magicItemPrototype.transform.localScale.y;
		panelDrag = _magicList.gameObject.GetComponent<UIDragPanelContents>();
		infoOrbs = _infoOrbContainer.GetComponentsInChildren<ConfigSprite>();
		weakImgs = _weakImgHolder.gameObject.GetComponentsInChildren<ConfigSprite>();
		resistImgs = _resistImgHolder.gameObject.GetComponentsInChildren<ConfigSprite>();
	}

	private void OnDestroy()
	{
		Services.PopBackAction(Deactivate);
	}

	/// <summary>
	/// Returns the live instance for this prefab. If the cached instance was destroyed, it compares
	/// equal to null under Unity's equality, so the entry is removed and a new instance is attached
	/// at the center anchor and left inactive until shown.
	/// </summary>
	public static SpellbookGui GetBook(SpellbookGui prefab)
	{
		if (ActiveBooks.TryGetValue(prefab, out var book))
		{
			if (book != null)
			{
				return book;
			}
			ActiveBooks.Remove(prefab);
		}
		book = Services.GuiRoot.AttachPrefab(prefab, GUIRoot.Anchor.Center);
		NGUITools.SetActive(book.gameObject, false);
		ActiveBooks.Add(prefab, book);
		return book;
	}
}
