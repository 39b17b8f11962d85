using UnityEngine;

/// <summary>
/// A sprite whose picture is picked by name from its atlas.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class ConfigSprite : MonoBehaviour
{
    private UISprite sprite;

    private UISprite UISprite
    {
        get
        {
            if (sprite == null)
            {
                sprite = GetComponent<UISprite>();
            }
            return sprite;
        }
    }

    public string Sprite
    {
        get { return UISprite.spriteName; }
        set { UISprite.spriteName = value; }
    }

    public Color Color
    {
        get { return UISprite.color; }
        set { UISprite.color = value; }
    }
}
