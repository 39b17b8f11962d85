/*
 * Pushes the Color property onto this object's UIWidget, and onto every widget found below it when
 * _allChildren is set. This happens only on frames where the colour differs from the one last
 * applied.
 */
using UnityEngine;

public class GuiColorUpdater : MonoBehaviour
{
    [SerializeField]
    private Color _color = Color.white;
    [SerializeField]
    private bool _allChildren;

    /// <summary>
    /// Starts as the default all-zero colour, so any other _color is applied on the first Update.
    /// </summary>
    private Color oldColor;

    private UIWidget widget;
    private UIWidget[] widgets;

    private void Awake()
    {
        widget = GetComponent<UIWidget>();
        if (_allChildren) {
            // Children are gathered once here, so widgets added later are not tinted; the list
            // also includes this object's own widget.
            widgets = GetComponentsInChildren<UIWidget>();
        }
    }

    public Color Color {
        get {
            return _color;
        } set {
            _color = value;
        }
    }

    private void Update()
    {
        if (_color != oldColor) {
            if (widget != null) {
                widget.color = _color;
            }
            if (widgets != null) {
                foreach (UIWidget widget in widgets) {
                    widget.color = _color;
                }
            }
            oldColor = _color;
        }
    }
}
