/*
 * Setup fills one chunk's label, names the item by its index and joins it to the shared drag
 * panel. It also resizes the box collider to the label's height, with the top at the item origin,
 * and returns the scaled height so LogViewer can stack the next chunk.
 */
using UnityEngine;

public class LogViewerItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UIDragPanelContents _dragPanel;
    [SerializeField]
    private BoxCollider _collider;

    #region PUBLIC INTERFACE

    #region INITIALIZATION
    public float Setup(string text, int index, UIPanel panel)
    {
        _label.text = text;
        name = index.ToString(Services.DataCulture);
        _dragPanel.panel = panel;
        float height = _label.relativeSize.y;
        Vector3 center = _collider.center;
        // A centre at minus half the height makes the collider span from 0 down to -height. For
        // example, a height of 200 gives a centre of -100.
        center.y = -height / 2f;
        _collider.center = center;
        Vector3 size = _collider.size;
        size.y = height;
        _collider.size = size;

        return height * _label.transform.localScale.y;
    }
    #endregion


    #region EVENT HANDLERS
    #endregion
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
