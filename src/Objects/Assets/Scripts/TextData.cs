/*
 * Persistent asset of named strings. Name and value pairs are serialized as an array and copied
 * into a dictionary on the first GetString, which then looks names up there. OnDisable drops the
 * dictionary so it is rebuilt from the array next time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class TextData : ScriptableObject
{
    [Serializable]
    public class StringData
    {
        [SerializeField]
        private string _name;

        [SerializeField]
        private string _value;

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }
    }

    [SerializeField]
    private StringData[] _strings;

    private Dictionary<string, string> map;

    private void SetupDictionary()
    {
        if (map == null)
        {
            map = new Dictionary<string, string>();

            foreach (StringData sd in _strings)
            {
                // Dictionary.Add throws on a duplicate or null name.
                map.Add(sd.Name, sd.Value);
            }
        }
    }

    private void OnDisable()
    {
        map = null;
    }

    public string GetString(string name)
    {
        SetupDictionary();

        string result;
        if (map.TryGetValue(name, out result))
        {
            return result;
        }
        // An unknown name throws rather than returning null.
        throw new ArgumentException("No string value named'" + name + "'");
    }
}
