/*
 * On start, finds the widest of several widgets and of labels filled in turn with each of their
 * candidate texts, adds a border, and writes that width into the x scale of other transforms. Each
 * ChangeText takes its candidates from an explicit string list or from the member names of an enum
 * found by name. It prefixes each with a base key and fetches localized text. It measures the
 * label relative to the scaler's transform and then puts the label's original text back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

[AddComponentMenu("iMagicka/GUI/Widget scaler")]
public class GuiWidgetScaler : MonoBehaviour
{
    [Serializable]
    public class ChangeText
    {
        [SerializeField]
        private UILabel _text;

        [SerializeField]
        private string _stringBase;

        [SerializeField]
        private string _enumName;

        [SerializeField]
        private List<string> _ignoreNames;

        [SerializeField]
        private string[] _realStrings;

        /// <summary>
        /// Searches each loaded assembly for the full type name and returns the first match, or
        /// null when none has it.
        /// </summary>
        private static Type TryGetType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            return null;
        }

        private string[] GetStrings()
        {
            // A non-empty explicit list takes precedence over the enum lookup.
            if (_realStrings != null && _realStrings.Length > 0)
                return _realStrings;

            Type type = TryGetType(_enumName);
            if(type == null)
            {
                Debug.LogWarning("Enum " + _enumName + " not found.");
                return null;
            }

            return Enum.GetNames(type);
        }

        public float GetLongest(Transform parent)
        {
            string oldString = _text.text;
            string[] names = GetStrings();

            // With no names this returns zero, so the other widgets decide the width.
            if (names == null || names.Length == 0)
                return 0;

            TextFetcher fetcher = Services.TextFetcher;
            float longestWidth = 0;
            foreach (string name in names)
            {
                string id = _stringBase + name;
                // The ignore list is checked against the bare name, not the prefixed key.
                if (_ignoreNames.Contains(name))
                    continue;

                _text.text = fetcher.Fetch(id);

                // Measured relative to the scaler's transform, so all widths share one space.
                Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(parent, _text.cachedTransform);
                
                if (bounds.size.x > longestWidth)
                    longestWidth = bounds.size.x;
            }

            _text.text = oldString;

            return longestWidth;
        }
    }

    [SerializeField]
    private Transform[] _lengthObjects;

    [SerializeField]
    private Transform[] _scaleObjects;

    [SerializeField]
    private float _border;

    [SerializeField]
    private ChangeText[] _changeTexts;

    private void Start()
    {
        float longestWidth = 0;
        foreach (Transform t in _lengthObjects)
        {
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, t);

            if (bounds.size.x > longestWidth)
                longestWidth = bounds.size.x;
        }

        foreach (ChangeText t in _changeTexts)
        {
            float longest = t.GetLongest(transform);

            if (longest > longestWidth)
                longestWidth = longest;
        }

        // Example: widths 120 and 150 with a border of 10 give an x scale of 160 on each scale
        // object.
        longestWidth += _border;

        foreach (Transform t in _scaleObjects)
        {
            Vector3 scale = t.localScale;
            // Only x is replaced; y and z keep their current values.
            scale.x = longestWidth;
            t.localScale = scale;
        }
    }
}
