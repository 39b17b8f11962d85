/*
 * Fills a row of player slots in which _labels and _icons are parallel arrays indexed by slot, so
 * _icons must be at least as long as _labels. Clear resets every slot to greyed placeholders, with
 * host text in slot 0, and ShowGameInfo fills one slot. Clear leaves label colours as they were
 * last set.
 */
using UnityEngine;

public class TavernGameInfo : MonoBehaviour
{
    [SerializeField]
    UILabel[] _labels = null;
    [SerializeField]
    UISprite[] _icons = null;

    [SerializeField]
    Color _baseColor = Color.white;

    [SerializeField]
    Color _facebookColor = Color.blue;

    public void Clear()
    {
        for (int i = 0; i < _labels.Length; ++i)
        {
            _labels[i].text = Services.TextFetcher.Fetch((i == 0 ? "FindGame_HostSlot" : "FindGame_PlayerSlot"));
            _icons[i].spriteName = "PlayerActionBackgroundIcon";
            _icons[i].color = new Color(0.35f, 0.35f, 0.35f);
        }
    }

    public void ShowGameInfo(int index, string iconName, string buddyName, bool facebook)
    {
        _labels[index].text = buddyName;

        _labels[index].color = facebook ? _facebookColor : _baseColor;

        _icons[index].spriteName = iconName;
        _icons[index].gameObject.active = true;
        _icons[index].color = new Color(1.0f, 1.0f, 1.0f);
    }
}
