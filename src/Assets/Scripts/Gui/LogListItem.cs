/*
 * One row in the log list. Setup stores the file's full path, labels the row with its name and
 * size, and links dragging to the list's panel. A click enables the component for one FixedUpdate,
 * which reports the row to its owner if the checkbox is checked and then disables itself.
 */
using System.IO;

using UnityEngine;

public class LogListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UICheckbox _checkbox;
    [SerializeField]
    private UIDragPanelContents _dragPanel;

    private LogList owner;

    #region PUBLIC INTERFACE

    #region INITIALIZATION
    public string FileName
    {
        get;
        private set;
    }

    public void Setup(LogList owner, FileInfo file)
    {
        this.owner = owner;
        FileName = file.FullName;
        // For example, a 2048-byte file gives 2.00 and is shown as "name   2.00KiB".
        float sizeKb = file.Length / 1024f; // kilo
        string filename = Path.GetFileNameWithoutExtension(file.Name) +
            "   " + sizeKb.ToString("0.00") + "KiB";
        name = _label.text = filename;
        _dragPanel.panel = owner.Panel;
    }
    #endregion


    #region EVENT HANDLERS
    private void OnClick()
    {
        enabled = true;
    }

    private void FixedUpdate()
    {
        if (_checkbox.isChecked)
        {
            owner.ItemSelected(this);
        }
        enabled = false;
    }
    #endregion
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
