/*
 * Lists the .txt files in the iMagickaLogs folder under the persistent data path as rows in a
 * draggable grid. Rows report themselves through ItemSelected, and the last selected row can be
 * opened in a LogViewer or read through SelectedFilename. Closing hides the list and destroys
 * every row, so each Show rebuilds the list from disk.
 */
using System;
using System.IO;

using UnityEngine;

public class LogList : MonoBehaviour
{
    [SerializeField]
    private LogViewer _logViewerPrefab;
    [SerializeField]
    private LogListItem _listItemPrefab;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private UIDragPanelContents _panelDrag;

    private LogListItem selectedItem;

    #region PUBLIC INTERFACE

    #region INITIALIZATION

    public UIPanel Panel
    {
        get
        {
            return _panelDrag.panel;
        }
    }

    private void Awake()
    {
        NGUITools.SetActive(this.gameObject, false);
    }
    #endregion

    #region EVENT HANDLERS
    public void Show()
    {
        NGUITools.SetActive(this.gameObject, true);
        string logDir = Path.Combine(Application.persistentDataPath, "iMagickaLogs");
        DirectoryInfo dir = new DirectoryInfo(logDir);
        FileInfo[] logFiles = dir.GetFiles("*.txt");

        Debug.Log("search dir " + dir.FullName + ". found " + logFiles.Length);

        foreach (FileInfo file in logFiles)
        {
            // Skips the file the debug listener is writing right now, compared as a full path
            // ignoring case.
            if (StringComparer.OrdinalIgnoreCase.Equals(file.FullName, Services.DebugLogListener.CurrentFileName))
            {
                continue;
            }
            LogListItem item = (LogListItem)Instantiate(_listItemPrefab);
            item.transform.parent = _grid.transform;
            item.transform.localPosition = _listItemPrefab.transform.position;
            item.transform.localScale = _listItemPrefab.transform.localScale;
            item.Setup(this, file);
        }
        // The panel is reset and the grid repositioned only after all rows exist, so the layout
        // covers every row.
        _panelDrag.ResetPosition();
        _grid.Reposition();
    }

    internal void ItemSelected(LogListItem logListItem)
    {
        selectedItem = logListItem;
    }

    private void GUI_OpenSelectedLog()
    {
        if (selectedItem != null)
        {
            LogViewer viewer = Services.GuiRoot.AttachPrefab<LogViewer>(_logViewerPrefab, GUIRoot.Anchor.Bottom);
            viewer.SetLog(selectedItem.FileName);
        }
    }

    private void GUI_Close()
    {
        NGUITools.SetActive(this.gameObject, false);

        // Each child is detached before being destroyed. Destroy only takes effect at the end of
        // the frame, so without the detach childCount would never drop and the loop would not end.
        while (_grid.transform.childCount > 0)
        {
            Transform child = _grid.transform.GetChild(0);

            child.parent = null;
            Destroy(child.gameObject);
        }
    }
    #endregion
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    /// <summary>
    /// Null while nothing is selected, and DebugMenu checks for this before mailing.
    /// </summary>
    public string SelectedFilename
    {
        get
        {
            if (selectedItem == null)
            {
                return null;
            }
            return selectedItem.FileName;
        }
    }
    #endregion
}
