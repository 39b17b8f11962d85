/*
 * Shows one of a list of sprite names on a child UISprite, picked by a float index that can be
 * edited or animated. It also runs in edit mode and reassigns the sprite only when the index's
 * integer part changes.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Sprite switcher")]
[ExecuteInEditMode]
public class GuiSpriteSwitcher : MonoBehaviour
{
    [SerializeField]
    private string[] _sprites;

    [SerializeField]
    private float _index;

    /// <summary>
    /// Starts at 0, so an index whose integer part is 0 assigns nothing until it changes.
    /// </summary>
    private int oldIndex;
    private UISprite sprite;

    private void Awake()
    {
        sprite = this.GetComponentInChildren<UISprite>();
    }

    private void Update()
    {
        if ((int)_index != oldIndex)
        {
            oldIndex = (int)_index;

            // Out-of-range indices clamp: 7.4 with three names gives 7, clamped to 2, which is the
            // third name.
            int index = Mathf.Clamp(oldIndex, 0, _sprites.Length - 1);

            sprite.spriteName = _sprites[index];
        }
    }
}
