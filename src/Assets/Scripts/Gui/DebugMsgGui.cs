/*
 * Shows one debug line in a label, prefixed with "DBG: " and coloured by severity. Each call
 * replaces the previous text.
 */
using UnityEngine;

public class DebugMsgGui : MonoBehaviour
{
    public enum MsgMode
    {
        Log,
        Warning,
        Error,
        Exception,
    }

    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private Color _logColor = Color.gray;
    [SerializeField]
    private Color _warnColor = Color.yellow;
    [SerializeField]
    private Color _errorColor = Color.red;
    [SerializeField]
    private Color _exceptColor = Color.magenta;

    #region PUBLIC INTERFACE
    #region INITIALIZATION
    #endregion


    #region EVENT HANDLERS
    private Color ColorForMode(MsgMode mode)
    {
        // Log and any value outside the listed cases fall back to _logColor.
        if (mode == MsgMode.Warning)
        {
            return _warnColor;
        }
        else if (mode == MsgMode.Error)
        {
            return _errorColor;
        }
        else if (mode == MsgMode.Exception)
        {
            return _exceptColor;
        }
        return _logColor;
    }

    public void ShowMessage(string msg, MsgMode mode)
    {
        _label.text = "DBG: " + msg;
        _label.color = ColorForMode(mode);
    }
    #endregion
    #endregion

    #region INTERNAL FUNCTIONALITY
    #endregion

    #region HELPER PROPERTIES
    #endregion
}
