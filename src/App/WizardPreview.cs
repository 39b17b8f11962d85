/*
 * Builds a character preview from a BaseGraphics in the children plus equipment instances spawned
 * from prefabs. items and itemPrefabs are parallel lists ordered by Priority, so index j of each
 * refers to the same equip. ApplyEquips rebuilds the whole set, while ReplaceItem and RemoveItem
 * edit it in place. hideTypes keeps chosen types hidden across these rebuilds. Show and Hide
 * toggle the preview renderer together with the item graphics, and Awake starts the preview
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class WizardPreview : MonoBehaviour
{
    [SerializeField]
    private Renderer _previewRenderer;
    [SerializeField]
    private LocalWizard _localWizardPrefab;
    private BaseGraphics graphics;
    private List<EquipableItem> itemPrefabs = new List<EquipableItem>();
    /// <summary>
    /// Must stay index-aligned with itemPrefabs, because every insert, replace and remove touches
    /// both lists.
    /// </summary>
    private List<EquipableItem> items = new List<EquipableItem>();
    /// <summary>
    /// Types kept hidden; this class only ever adds to it.
    /// </summary>
    private HashSet<EquipableItem.ItemType> hideTypes = new HashSet<EquipableItem.ItemType>();

    public BaseGraphics Graphics
    {
        get
        {
            return this.graphics;
        }
    }

    private void AddItem(EquipableItem itemPrefab)
    {
        // Appends to the end of both lists, so the caller must keep Priority order.
        EquipableItem item = Instantiate(itemPrefab) as EquipableItem;
        item.EnableGraphics(this.graphics);
        if (this.hideTypes.Contains(item.Type))
        {
            item.ShowGraphics(false);
        }
        this.items.Add(item);
        this.itemPrefabs.Add(itemPrefab);
    }

    public void ReplaceItem(EquipableItem.ItemType itemType, EquipableItem itemPrefab)
    {
        // All item graphics are reset first, then every item is re-enabled below in list order, so
        // the layered graphics are rebuilt from scratch.
        for (int i = this.items.Count - 1; i >= 0; i--)
        {
            this.items[i].ResetGraphics();
        }
        bool hasType = false;
        foreach (EquipableItem item in this.items)
        {
            if (item.Type == itemType)
            {
                hasType = true;
                break;
            }
        }
        // Every item of the given type is destroyed and replaced at the same index, which keeps
        // both the order and the list alignment.
        if (hasType)
        {
            for (int j = 0; j < this.items.Count; j++)
            {
                if (this.items[j].Type == itemType)
                {
                    Destroy(this.items[j].gameObject);
                    EquipableItem replacement = Instantiate(itemPrefab) as EquipableItem;
                    this.items[j] = replacement;
                    this.itemPrefabs[j] = itemPrefab;
                }
                this.items[j].EnableGraphics(this.graphics);
                if (this.hideTypes.Contains(this.items[j].Type))
                {
                    this.items[j].ShowGraphics(false);
                }
            }
        }
        else
        {
            // A new type goes before the first item with equal or higher Priority: with priorities
            // [1,3,5], a new 4 lands at index 2. The loop then re-enables the inserted item and
            // the shifted ones after it.
            bool inserted = false;
            for (int k = 0; k < this.items.Count; k++)
            {
                if (!inserted && this.items[k].Priority >= itemPrefab.Priority)
                {
                    EquipableItem insertedItem = Instantiate(itemPrefab) as EquipableItem;
                    this.items.Insert(k, insertedItem);
                    this.itemPrefabs.Insert(k, itemPrefab);
                    inserted = true;
                }
                this.items[k].EnableGraphics(this.graphics);
                if (this.hideTypes.Contains(this.items[k].Type))
                {
                    this.items[k].ShowGraphics(false);
                }
            }
            // If no item has a high enough Priority, AddItem appends the prefab and enables it.
            if (!inserted)
            {
                this.AddItem(itemPrefab);
            }
        }
    }

    public void RemoveItem(EquipableItem.ItemType itemType)
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            EquipableItem item = this.items[i];
            if (item.Type == itemType)
            {
                // Only the first item of that type is handled; its graphics are disabled and it is
                // dropped from both lists.
                item.DisableGraphics();
                this.items.RemoveAt(i);
                this.itemPrefabs.RemoveAt(i);
                return;
            }
        }
    }

    public void HideItem(EquipableItem.ItemType itemType)
    {
        // Recorded so that later additions and Show also keep this type hidden.
        this.hideTypes.Add(itemType);
        foreach (EquipableItem item in this.items)
        {
            if (item.Type == itemType)
            {
                item.ShowGraphics(false);
            }
        }
    }

    public bool HasEquip(EquipableItem itemPrefab)
    {
        // Compares prefab references, not spawned instances.
        return this.itemPrefabs.Contains(itemPrefab);
    }

    public void ApplyEquips(IEnumerable<ItemIdEquip> activeEquips, int colorReplace = -1, bool ignoreFamiliar = false)
    {
        // Tears down every current item before the new set is built.
        for (int i = this.items.Count - 1; i >= 0; i--)
        {
            this.items[i].DisableGraphics();
            Destroy(this.items[i].gameObject);
        }
        this.items.Clear();
        this.itemPrefabs.Clear();
        List<EquipableItem> prefabs = new List<EquipableItem>();
        foreach (ItemIdEquip equip in activeEquips)
        {
            if (ignoreFamiliar && equip.ItemPrefab.Type == EquipableItem.ItemType.Familiar)
            {
                continue;
            }
            // In a networked game with a nonnegative colorReplace, the Color item is swapped for
            // that multiplayer colour's prefab; the default -1 keeps the equip's own colour.
            if (colorReplace >= 0 && Services.NetworkManager.NetworkInUse && equip.ItemPrefab.Type == EquipableItem.ItemType.Color)
            {
                prefabs.Add(this._localWizardPrefab.GetMultiplayerColor(colorReplace).ItemPrefab);
            }
            else
            {
                prefabs.Add(equip.ItemPrefab);
            }
        }
        // Sorts by ascending Priority: priorities 2 and 5 compare as -3, so 2 comes first.
        prefabs.Sort((EquipableItem a, EquipableItem b) => a.Priority - b.Priority);
        foreach (EquipableItem itemPrefab in prefabs)
        {
            this.AddItem(itemPrefab);
        }
        // A disabled renderer means the preview was hidden, so Idle is started before Show enables
        // it.
        if (!this._previewRenderer.enabled)
        {
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Idle, 0, null);
        }
        this.Show();
    }

    private void Awake()
    {
        // Requires a BaseGraphics in the children; it is aimed at this transform, and the preview
        // starts hidden.
        this.graphics = base.GetComponentInChildren<BaseGraphics>();
        this.graphics.Target = base.transform;
        this.Hide();
    }

    private void OnDestroy()
    {
        for (int i = this.items.Count - 1; i >= 0; i--)
        {
            // Items whose objects Unity has already destroyed compare equal to null and are
            // skipped.
            if (this.items[i] != null)
            {
                this.items[i].DisableGraphics();
                Destroy(this.items[i].gameObject);
            }
        }
        this.items.Clear();
        this.itemPrefabs.Clear();
        if (this.graphics != null)
        {
            this.graphics.Remove();
        }
    }

    public void Hide()
    {
        // Hides every item, including those not in hideTypes, before turning off the renderer.
        for (int i = this.items.Count - 1; i >= 0; i--)
        {
            this.items[i].ShowGraphics(false);
        }
        this._previewRenderer.enabled = false;
    }

    public void Show()
    {
        // Turns the renderer on first, then shows every item except the hidden types.
        this._previewRenderer.enabled = true;
        for (int i = 0; i < this.items.Count; i++)
        {
            if (!this.hideTypes.Contains(this.items[i].Type))
            {
                this.items[i].ShowGraphics(true);
            }
        }
    }

    public void PlayAnimation(BaseGraphics.AnimationType type, int variation = 0)
    {
        this.graphics.PlayAnimation(type, variation, null);
    }
}
