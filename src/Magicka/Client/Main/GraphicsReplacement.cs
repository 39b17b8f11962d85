/*
 * Swaps a scene object for a prefab chosen by graphics quality as soon as it wakes. Awake reads
 * the current quality from Services.GameSettings, takes the first Replacement whose Setting
 * matches, instantiates that prefab with this object's position, parent, local scale and local
 * rotation, and destroys this object. A matching entry without a prefab still destroys the object,
 * which removes it at that quality; with no match, the object stays.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Graphics replacement")]
public class GraphicsReplacement : MonoBehaviour
{ 
    #region Private Classes

    [Serializable]
    public class Replacement
    {
        #region Properties

        public GraphicsQuality Setting
        {
            get { return _setting; }
        }

        public GameObject Replace
        {
            get { return _replacement; }
        }

        #endregion

        #region Unity Inspector Variables

        [SerializeField]
        private GraphicsQuality _setting;

        [SerializeField]
        private GameObject _replacement;

        #endregion
    }

    #endregion

    #region Unity Inspector Variables

    [SerializeField]
    private Replacement[] _replacements;

    #endregion

    private void Awake()
    {
        if (_replacements != null)
        {
            // Check all replacements to see if there's a graphics replacement for the current setting
            GraphicsQuality setting = Services.GameSettings.GraphicsQuality;

            foreach (Replacement replace in _replacements)
            {
                if (replace.Setting == setting)
                {
                    // Found a matching replacement. Spawn the new object
                    if (replace.Replace != null)
                    {
                        // World position is set before the parent, and the parent setter keeps
                        // world position, so the copy lands on the same spot; scale and rotation
                        // are then copied as local values under that same parent.
                        GameObject temp = (GameObject)GameObject.Instantiate(replace.Replace);

                        temp.transform.position = transform.position;
                        temp.transform.parent = transform.parent;
                        temp.transform.localScale = transform.localScale;
                        temp.transform.localRotation = transform.localRotation;
                    }

                    // Delete this object since we're replacing it
                    GameObject.Destroy(this.gameObject);

                    // Only the first matching entry is used, even if later entries have the same
                    // setting.
                    break;
                }
            }
        }
    }
}
