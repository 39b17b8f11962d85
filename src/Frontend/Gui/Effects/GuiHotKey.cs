/*
 * Lets a keyboard key act as a click on this object, and writes the key's name on an optional
 * label.
 */
using UnityEngine;

public class GuiHotKey : MonoBehaviour
{
    [SerializeField]
    private KeyCode _key;
    [SerializeField]
    private UILabel _label;

    private void Start()
    {
        if (_label != null) {
            _label.text = _key.ToString();
        }
    }

    /// <summary>
    /// Returns false only when the selected NGUI object has a UIInput that is selected, so typing
    /// the key into a text field does not trigger a click.
    /// </summary>
    private bool CanUse
    {
        get
        {
            GameObject selObject = UICamera.selectedObject;
            if (selObject == null) { return true; }
            UIInput input = selObject.GetComponentInChildren<UIInput>();
            if (input == null) { return true; }
            return !input.selected;
        }
    }

    private void Update()
    {
        // SendMessage reaches every component on this GameObject with an OnClick method, so they
        // all react as if the object had been clicked.
        if (Input.GetKeyDown(_key) && CanUse) {
            // hack
            SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
