/*
 * Displays the local profile's money, formatted in the presentation culture, whenever the button
 * is enabled and whenever UpdateMoney is called.
 */
using UnityEngine;

public class MoneyButton : MonoBehaviour
{
    [SerializeField]
    UILabel _moneyLabel;
	
	void OnEnable()
	{
        _moneyLabel.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
	}
	
	public void UpdateMoney()
    {
        _moneyLabel.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
    }
}
