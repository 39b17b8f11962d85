/*
 * Drives a row of element buttons and a set of secret buttons, keeping their visibility, enabled
 * state and click handlers in step and mapping buttons to game elements. Awake copies the
 * serialized element buttons into the read-only Buttons list, so every member that walks Buttons
 * needs Awake to have run first. A secret button follows the element buttons only while
 * ShouldEnable holds; otherwise it is forced hidden through HardVisible. Each button resolves its
 * Element objects lazily through Services.LogicData and caches them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicButtons : MonoBehaviour
{
    [SerializeField]
    private MagicButtons.ElementButton[] _buttons;

    [SerializeField]
    private MagicButtons.SecretButton[] _secretButtons;

    [SerializeField]
    private BaseQuickEffect _clickButtonEffect;

    /// <summary>
    /// Start moves this object to this world Y, keeping its x and z.
    /// </summary>
    public float HeightPos;

    /// <summary>
    /// Backing store for Visible; the setter also pushes the value to every button.
    /// </summary>
    private bool visible;

    public BaseQuickEffect ClickButtonEffect
    {
        get
        {
            return this._clickButtonEffect;
        }
    }

    /// <summary>
    /// With true, every button is disabled and hidden; with false, shown and enabled. Locked secret
    /// buttons are hard-hidden either way.
    /// </summary>
    public void HideAndDisable(bool disable)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            elementButton.Button.Disable = disable;
            elementButton.Button.Visible = !disable;
        }
        MagicButtons.SecretButton[] array = this._secretButtons;
        for (int i = 0; i < array.Length; i++)
        {
            MagicButtons.SecretButton secretButton = array[i];
            if (!secretButton.ShouldEnable)
            {
                secretButton.Button.HardVisible = false;
            }
            else
            {
                secretButton.Button.Disable = disable;
                secretButton.Button.Visible = !disable;
            }
        }
    }

    /// <summary>
    /// Element buttons typed None are skipped, and locked secret buttons keep whatever handlers
    /// they already had.
    /// </summary>
    public void SetClickFunctions(GUIButton.OnClickFunc onPress, GUIButton.OnClickFunc onRelease)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            if (elementButton.ElementType != Elements.None)
            {
                elementButton.Button.OnClick = onPress;
                elementButton.Button.OnRelease = onRelease;
            }
        }
        for (int i = 0; i < this._secretButtons.Length; i++)
        {
            MagicButtons.SecretButton secretButton = this._secretButtons[i];
            if (secretButton.ShouldEnable)
            {
                secretButton.Button.OnClick = onPress;
                secretButton.Button.OnRelease = onRelease;
            }
        }
    }

    /// <summary>
    /// The element types are tested bitwise, so a button is disabled when its type shares any flag
    /// with the mask. Nothing is re-enabled here, and once any flag is given, every secret button
    /// is disabled and hard-hidden, whatever elements it holds.
    /// </summary>
    public void DisableElements(Elements disableElements)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            if ((elementButton.ElementType & disableElements) != Elements.None)
            {
                elementButton.Button.Disable = true;
            }
        }
        // A None mask matches no element button and leaves the secret buttons untouched.
        if (disableElements == Elements.None)
        {
            return;
        }
        for (int i = 0; i < this._secretButtons.Length; i++)
        {
            MagicButtons.SecretButton secretButton = this._secretButtons[i];
            secretButton.Button.Disable = true;
            secretButton.Button.HardVisible = false;
        }
    }

    public IList<MagicButtons.ElementButton> Buttons { get; private set; }

    public bool Visible
    {
        get
        {
            return this.visible;
        }
        set
        {
            this.visible = value;
            foreach (MagicButtons.ElementButton elementButton in this.Buttons)
            {
                elementButton.Button.Visible = value;
            }
            // When the secret array is null, only the element buttons are updated.
            if (this._secretButtons != null)
            {
                for (int i = 0; i < this._secretButtons.Length; i++)
                {
                    MagicButtons.SecretButton secretButton = this._secretButtons[i];
                    // Showing uses Visible for unlocked buttons; hiding, or any locked button,
                    // goes through HardVisible instead.
                    if (value && secretButton.ShouldEnable)
                    {
                        secretButton.Button.Visible = true;
                    }
                    else
                    {
                        secretButton.Button.HardVisible = false;
                    }
                }
            }
        }
    }

    private void Awake()
    {
        // The list copies the array, and the read-only wrapper stops callers from adding or
        // removing buttons.
        List<MagicButtons.ElementButton> list = new List<MagicButtons.ElementButton>(this._buttons);
        this.Buttons = list.AsReadOnly();
    }

    private void Start()
    {
        Vector3 position = base.transform.position;
        // Vector3 is a struct, so the modified copy has to be assigned back to the transform.
        position.Set(position.x, this.HeightPos, position.z);
        base.transform.position = position;
    }

    /// <summary>
    /// Compares types for equality, not bitwise, and returns the first match or null.
    /// </summary>
    public MagicButtons.ElementButton GetButtonForElement(Elements element)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            if (elementButton.ElementType == element)
            {
                return elementButton;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by button reference and returns that button's resolved Element, or null if the
    /// button is not in the list.
    /// </summary>
    public Element GetElementForButton(GUIButton button)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            if (elementButton.Button == button)
            {
                return elementButton.Element;
            }
        }
        return null;
    }

    /// <summary>
    /// Each comparison reads Element, so this resolves and caches every button's Element up to the
    /// match.
    /// </summary>
    public GUIButton GetButtonForElement(Element element)
    {
        foreach (MagicButtons.ElementButton elementButton in this.Buttons)
        {
            if (elementButton.Element == element)
            {
                return elementButton.Button;
            }
        }
        return null;
    }

    /// <summary>
    /// A matching but locked secret button still yields null.
    /// </summary>
    public MagicButtons.SecretButton GetSecretButton(GUIButton button)
    {
        foreach (MagicButtons.SecretButton secretButton in this._secretButtons)
        {
            if (secretButton.Button == button && secretButton.ShouldEnable)
            {
                return secretButton;
            }
        }
        return null;
    }

    [Serializable]
    public class ElementButton
    {
        [SerializeField]
        private GUIButton _button;

        [SerializeField]
        private Elements _element;

        private Element realElement;

        public GUIButton Button
        {
            get
            {
                return this._button;
            }
        }

        public Elements ElementType
        {
            get
            {
                return this._element;
            }
        }

        public Element Element
        {
            get
            {
                // Looked up on first access; a null result is looked up again next time.
                if (this.realElement == null)
                {
                    this.realElement = Services.LogicData.Elements.GetElementForType(this._element);
                }
                return this.realElement;
            }
        }
    }

    [Serializable]
    public class SecretButton
    {
        [SerializeField]
        private GUIButton _button;

        [SerializeField]
        private Elements[] _elements;

        [SerializeField]
        private ItemIdMagic _enableForMagic;

        private Element[] savedElements;

        public bool ShouldEnable
        {
            get
            {
                // No required magic means always enabled; otherwise the local profile is asked on
                // every read, nothing is cached.
                return this._enableForMagic == null || Services.LocalProfile.IsUnlocked(this._enableForMagic);
            }
        }

        public GUIButton Button
        {
            get
            {
                return this._button;
            }
        }

        public Element[] GetElements()
        {
            // Built once, in the same order as _elements.
            if (this.savedElements == null)
            {
                this.savedElements = new Element[this._elements.Length];
                for (int i = 0; i < this._elements.Length; i++)
                {
                    this.savedElements[i] = Services.LogicData.Elements.GetElementForType(this._elements[i]);
                }
            }
            return this.savedElements;
        }
    }
}
