/*
 * Builds the HUD by attaching money, use-item, item message and sign message prefabs to GuiRoot
 * anchors in Awake, plus an optional spellbook button, and exposes the instances through
 * properties. Activate and Deactivate switch the parts on and off. The world chat is created on
 * Activate and destroyed on Deactivate. Static Cutscene events hide and show the spellbook button,
 * and every attached instance is destroyed when this object is.
 */
using UnityEngine;

public class HudGui : MonoBehaviour
{
    [SerializeField]
    private MoneyGui _moneyGui;

    [SerializeField]
    private UseItemGui _useItemGui;

    [SerializeField]
    private ItemMessageGui _itemMsgGui;

    [SerializeField]
    private SignMessageGui _signMsgGui;

    [SerializeField]
    private WorldChatGui _worldChatGui;

    [SerializeField]
    private UIEventListener _spellbookButtonPrefab;

    /// <summary>
    /// Each anchor chooses where on GuiRoot its prefab is attached; they are read in Awake, or in
    /// Activate for the world chat.
    /// </summary>
    [SerializeField]
    private GUIRoot.Anchor _moneyAnchor = GUIRoot.Anchor.TopLeft;

    [SerializeField]
    private GUIRoot.Anchor _useItemAnchor = GUIRoot.Anchor.TopRight;

    [SerializeField]
    private GUIRoot.Anchor _itemMsgAnchor = GUIRoot.Anchor.Top;

    [SerializeField]
    private GUIRoot.Anchor _signMsgAnchor = GUIRoot.Anchor.Top;

    [SerializeField]
    private GUIRoot.Anchor _worldChatAnchor = GUIRoot.Anchor.Top;

    [SerializeField]
    private GUIRoot.Anchor _spellbookButtonAnchor = GUIRoot.Anchor.TopRight;

    /// <summary>
    /// Runtime instances made from the serialized prefabs; the properties return these, not the
    /// prefabs.
    /// </summary>
    private MoneyGui moneyGui;
    private UseItemGui useItemGui;
    private ItemMessageGui itemMsgGui;
    private SignMessageGui signMsgGui;
    private WorldChatGui worldChatGui;
    private UIEventListener spellbookButton;

    public MoneyGui MoneyGui
    {
        get { return moneyGui; }
    }

    public UseItemGui UseItemGui
    {
        get { return useItemGui; }
    }

    public ItemMessageGui ItemMsgGui
    {
        get { return itemMsgGui; }
    }

    public SignMessageGui SignMsgGui
    {
        get { return signMsgGui; }
    }

    public WorldChatGui WorldChatGui
    {
        get { return worldChatGui; }
    }

    private void Awake()
    {
        moneyGui = Services.GuiRoot.AttachPrefab<MoneyGui>(_moneyGui, _moneyAnchor);
        useItemGui = Services.GuiRoot.AttachPrefab<UseItemGui>(_useItemGui, _useItemAnchor);
        itemMsgGui = Services.GuiRoot.AttachPrefab<ItemMessageGui>(_itemMsgGui, _itemMsgAnchor);
        signMsgGui = Services.GuiRoot.AttachPrefab<SignMessageGui>(_signMsgGui, _signMsgAnchor);

        // The spellbook button is optional; it starts hidden and appears on Activate or when a
        // cutscene ends.
        if (_spellbookButtonPrefab != null)
        {
            spellbookButton = Services.GuiRoot.AttachPrefab(_spellbookButtonPrefab, _spellbookButtonAnchor);
            spellbookButton.onClick += ClickedSpellbook;

            NGUITools.SetActive(spellbookButton.gameObject, false);
        }

        // The item message instance is switched off at once; its Deactivate deactivates its game
        // object.
        itemMsgGui.Deactivate();

        Cutscene.OnCutsceneStart += CutsceneStarted;
        Cutscene.OnCutsceneEnd += CutsceneEnded;
    }

    private void CutsceneStarted()
    {
        if (spellbookButton != null)
            NGUITools.SetActive(spellbookButton.gameObject, false);
    }

    private void CutsceneEnded()
    {
        // This does not check whether the HUD is active; the button is shown whenever a cutscene
        // ends.
        if (spellbookButton != null)
            NGUITools.SetActive(spellbookButton.gameObject, true);
    }

    private void ClickedSpellbook(GameObject obj)
    {
        // Clicks do nothing during cutscenes, outside level scenes or after the level has ended.
        if (ItemMessageGui.CanShowSpellbook)
        {
            // Opens the spellbook with no item, whereas ItemMessageGui passes the item it is
            // showing.
            PauseGui.ShowSpellbook(null);
        }
    }

    private void OnDestroy()
    {
        // Removing the handlers from the static events stops them from calling into this destroyed
        // component.
        Cutscene.OnCutsceneStart -= CutsceneStarted;
        Cutscene.OnCutsceneEnd -= CutsceneEnded;
        
        if (moneyGui != null)
            Destroy(moneyGui.gameObject);

        if (useItemGui != null)
            Destroy(useItemGui.gameObject);

        if (itemMsgGui != null)
            Destroy(itemMsgGui.gameObject);

        if (signMsgGui != null)
            Destroy(signMsgGui.gameObject);

        if (worldChatGui != null)
            Destroy(worldChatGui.gameObject);

        if (spellbookButton != null)
            Destroy(spellbookButton.gameObject);
    }

    public void Activate()
    {
        moneyGui.Activate();
        useItemGui.Activate();

        // Unity's overloaded null check makes a destroyed chat compare equal to null, so each
        // Activate after a Deactivate attaches a fresh one.
        if (worldChatGui == null)
        {
            worldChatGui = Services.GuiRoot.AttachPrefab<WorldChatGui>(_worldChatGui, _worldChatAnchor);
        }

        if (spellbookButton != null)
            NGUITools.SetActive(spellbookButton.gameObject, true);
    }

    public void Deactivate()
    {
        moneyGui.Deactivate();
        useItemGui.Deactivate();
        // Sign messages are switched off here but not back on by Activate, and the item message is
        // left as it is.
        signMsgGui.Deactivate();
        if (worldChatGui != null)
        {
            Destroy(worldChatGui.gameObject);
        }

        if (spellbookButton != null)
            NGUITools.SetActive(spellbookButton.gameObject, false);
    }
}
