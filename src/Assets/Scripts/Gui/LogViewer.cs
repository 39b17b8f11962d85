/*
 * Renders a log file as coloured, line-numbered text split across several label items stacked down
 * a drag panel. SetLog colours the first four lines as a header and then classifies each later
 * line by its leading word. A new colour code opens only when the severity changes. When the
 * buffer reaches MaxCharacters, it is closed and handed to AddItem, which places a new item below
 * the last one using the running lastItemBottom.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

public class LogViewer : MonoBehaviour
{
    /// <summary>
    /// NGUI markup that ends the most recently opened colour code.
    /// </summary>
    private const string ColorCodeEnd = "[-]";
    /// <summary>
    /// The limit is checked only after a whole line is appended, so a chunk can go past it by up to
    /// one line.
    /// </summary>
    private const int MaxCharacters = 15500;
    // Max characters in an NGUI label is a depth dependent number, so we need a couple of labels

    [SerializeField]
    private LogViewerItem _viewerItemPrefab;
    [SerializeField]
    private Transform _itemParent;
    [SerializeField]
    private UIDragPanelContents _dragPanel;
    [SerializeField]
    private Color32 _headerColor;
    [SerializeField]
    private Color32 _logColor;
    [SerializeField]
    private Color32 _warningColor;
    [SerializeField]
    private Color32 _errorColor;
    [SerializeField]
    private Color32 _assertColor;
    [SerializeField]
    private Color32 _exceptionColor;

    private int itemCount;
    /// <summary>
    /// The running vertical offset for the next item. SetLog resets it to zero along with
    /// itemCount.
    /// </summary>
    private float lastItemBottom;

    private enum LineType { Text, Log, Warning, Error, Assert, Exception } // LineType

    #region INITIALIZATION
    private void Awake()
    {

    }
    #endregion

    #region INTERNAL FUNCTIONALITY

    private string GetColorCode(LineType type)
    {
        switch (type)
        {
            case LineType.Log:
                return GetColorCode(_logColor);
            case LineType.Warning:
                return GetColorCode(_warningColor);
            case LineType.Error:
                return GetColorCode(_errorColor);
            case LineType.Assert:
                return GetColorCode(_assertColor);
            case LineType.Exception:
                return GetColorCode(_exceptionColor);
            // no default
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds an NGUI colour code from six hex digits, with alpha ignored. For example, r=255,
    /// g=128, b=0 gives "[ff8000]".
    /// </summary>
    private static string GetColorCode(Color32 color)
    {
        return "[" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2") + "]";
    }

    private static string GetLineNumber(int number)
    {
        // For example, 7 gives "0007: ", and numbers above 9999 simply print more digits.
        return number.ToString("0000") + ": ";
    }

    /// <summary>
    /// The split point is the first space, despite the variable name. A line counts as a severity
    /// line only if the space is not at index 0, the text from the space to the end is exactly 13
    /// characters, and the word before the space is one of the five severities.
    /// </summary>
    private static LineType GetLineType(string line)
    {
        int firstColon = line.IndexOf(' ');

        if (firstColon <= 0)
        {
            return LineType.Text;
        }

        // the time is always a constant length
        if (line.Length - firstColon != 13)
        {
            return LineType.Text;
        }

        switch (line.Substring(0, firstColon))
        {
            case "Log":
                return LineType.Log;
            case "Warning":
                return LineType.Warning;
            case "Error":
                return LineType.Error;
            case "Assert":
                return LineType.Assert;
            case "Exception":
                return LineType.Exception;
            default:
                return LineType.Text;
        }
    }
    #endregion

    public void SetLog(string logFilePath)
    {
        string[] lines = File.ReadAllLines(logFilePath, Encoding.UTF8);
        StringBuilder builder = new StringBuilder();

        builder.Append(GetColorCode(_headerColor));
        // These direct indexes need the file to have at least four lines, and a shorter file
        // throws here.
        builder.Append(GetLineNumber(1)); builder.AppendLine(lines[0]); // OS
        builder.Append(GetLineNumber(2)); builder.AppendLine(lines[1]); // Game version
        builder.Append(GetLineNumber(3)); builder.AppendLine(lines[2]); // BE
        builder.Append(GetLineNumber(4)); builder.AppendLine(lines[3]); // SI
        builder.Append(ColorCodeEnd);

        itemCount = 0;
        lastItemBottom = 0f;

        LineType currentType = LineType.Text;

        for (int i = 4; i < lines.Length; ++i)
        {
            LineType type = GetLineType(lines[i]);
            // Lines of type Text never switch colour, so they continue in whatever severity colour
            // is currently open.
            if (type != currentType && type != LineType.Text)
            {
                if (currentType != LineType.Text)
                {
                    builder.Append(ColorCodeEnd);
                }
                builder.Append(GetColorCode(type));
                currentType = type;
            }

            builder.Append(GetLineNumber(i + 1)); // line numbers start at 1
            builder.AppendLine(lines[i]);

            // The chunk closes its colour and currentType resets, so Text lines at the start of
            // the next chunk are uncoloured until the next severity line.
            if (builder.Length >= MaxCharacters)
            {
                if (currentType != LineType.Text)
                {
                    builder.Append(ColorCodeEnd);
                }
                AddItem(builder.ToString());
                builder.Length = 0;
                currentType = LineType.Text;
            }
        }

        // Flushes whatever is left after the last full chunk.
        if (builder.Length > 0)
        {
            if (currentType != LineType.Text)
            {
                builder.Append(ColorCodeEnd);
            }
            AddItem(builder.ToString());
        }
        _dragPanel.ResetPosition();
    }

    private void AddItem(string text)
    {
        LogViewerItem item = (LogViewerItem)Instantiate(_viewerItemPrefab);

        item.transform.parent = _itemParent;
        item.transform.localPosition = new Vector3(0f, -lastItemBottom, 0f);
        item.transform.localScale = _viewerItemPrefab.transform.localScale;

        // Setup returns the item's scaled height, and adding it places the next item directly
        // below this one.
        lastItemBottom += item.Setup(text, itemCount++, _dragPanel.panel);

        Debug.Log(text);
    }

    #region EVENT HANDLERS
    private void GUI_Close()
    {
        Destroy(this.gameObject);
    }
    #endregion
    #region HELPER PROPERTIES
    #endregion
}
