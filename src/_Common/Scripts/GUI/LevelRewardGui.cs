/*
 * Write-only properties forward a reward's name and sprite key into two serialized config widgets.
 */
using UnityEngine;

public class LevelRewardGui : MonoBehaviour
{
  public string ItemName { set { _itemName.String = value; } }
  public string ItemImage { set { _itemImage.Sprite = value; } }

  [SerializeField]
  private ConfigText _itemName;
  [SerializeField]
  private ConfigSprite _itemImage;
}
