/*
 * A debug panel that starts hidden. Its buttons open the list of saved logs, mail the current log
 * or the selected one with a note and address taken from two input fields, or ask the store for
 * saved purchases. Results come back through the message handler, and mail results carry a
 * timestamp. Any exception from mailing is caught and shown as its message instead of propagating.
 */
using System;
using System.Text;

using UnityEngine;

public class DebugMenu : MonoBehaviour
{
    [SerializeField]
    private LogList _logList;
    [SerializeField]
    private UIInput _logMessage;
    [SerializeField]
    private UIInput _logAddress;

    #region PUBLIC INTERFACE

    #region INITIALIZATION

    private void Awake()
    {
        NGUITools.SetActive(this.gameObject, false);
    }
    #endregion


    #region EVENT HANDLERS
    /// <summary>
    /// The log list is hidden on each Show, so the menu always opens with the list collapsed.
    /// </summary>
    public void Show()
    {
        NGUITools.SetActive(this.gameObject, true);
        NGUITools.SetActive(_logList.gameObject, false);
        Services.ShowDebugMessage();
    }

    private void GUI_ShowLogList()
    {
        _logList.Show();
    }

    private void GUI_Close()
    {
        // Destroys the whole menu rather than hiding it.
        Destroy(gameObject);
    }

    private void GUI_TestStoreTransactions()
    {
        IStore store = Services.MoneyStore;
        store.GetSavedItems(OnGetStoreResults);
    }

    /// <summary>
    /// On success, lists each restored item's name on its own line under a heading. On any error,
    /// only a generic message is shown.
    /// </summary>
    private static void OnGetStoreResults(ItemId[] items, StoreError error)
    {
        if (error == StoreError.NoError)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Restored the following items:");
            foreach (var item in items)
            {
                sb.AppendLine(item.name);
            }

            Services.MessageHandler.ShowMessage(sb.ToString(), null);
        }
        else
        {
            Services.MessageHandler.ShowMessage("There was an error get the data. Check the log.", null);
        }
    }
    #endregion

    /// <summary>
    /// Local time as month/day/two-digit year, then a 24-hour clock whose hour has no leading zero,
    /// and the UTC offset.
    /// </summary>
    private static string CurrentTime
    {
        get
        {
            return DateTime.Now.ToString("MM/dd/yy H:mm:ss zzz");
        }
    }

    private void GUI_DumpLog()
    {
        try
        {
            string message = _logMessage.text;
            Services.DumpCurrentLogToMail(message, _logAddress.text);
            // The note is cleared only after a successful send, so a failed attempt keeps the
            // typed text for a retry.
            _logMessage.text = string.Empty;

            Services.MessageHandler.ShowMessage("Current log mailed at " + CurrentTime);
        }
        catch (Exception e)
        {
            Services.MessageHandler.ShowMessage("Log not mailed because: " + e.Message);
        }
    }

    private void GUI_DumpSelectedLog()
    {
        // SelectedFilename is null until a row in the log list has been checked.
        if (!string.IsNullOrEmpty(_logList.SelectedFilename))
        {
            try
            {
                string message = _logMessage.text;
                Services.DumpLogToMail(_logList.SelectedFilename, message, _logAddress.text);
                _logMessage.text = string.Empty;

                Services.MessageHandler.ShowMessage("Log mailed at " + CurrentTime);
            }
            catch (Exception e)
            {
                Services.MessageHandler.ShowMessage("Log not mailed because: " + e.Message);
            }
        }
        else
        {
            Services.MessageHandler.ShowMessage("No log selected");
        }
    }
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
