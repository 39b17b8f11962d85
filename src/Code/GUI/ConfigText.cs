using UnityEngine;

/// <summary>
/// A label that shows localised text: String takes a text id and shows what the TextFetcher
/// has for it in the current language; RealString shows a text as it is.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class ConfigText : MonoBehaviour
{
    // The text id shown when the label starts.
    [SerializeField]
    private string _string = string.Empty;

    private UILabel label;
    private bool textSet;

    private UILabel Label
    {
        get
        {
            if (label == null)
            {
                label = GetComponent<UILabel>();
            }
            return label;
        }
    }

    /// <summary>
    /// The text id this label was set up with.
    /// </summary>
    public string StartString
    {
        get { return _string; }
    }

    public string String
    {
        get { return _string; }
        set
        {
            _string = value;
            textSet = true;
            Label.text = string.IsNullOrEmpty(value) ? string.Empty : Services.TextFetcher.Fetch(value);
        }
    }

    public string RealString
    {
        get { return Label.text; }
        set
        {
            textSet = true;
            Label.text = value;
        }
    }

    public Color Color
    {
        get { return Label.color; }
        set { Label.color = value; }
    }

    private void Start()
    {
        if (!textSet && !string.IsNullOrEmpty(_string))
        {
            String = _string;
        }
    }
}
