/*
 * Drop that adds a fixed amount to the local profile's money and shows the gain on the HUD at the
 * drop's position.
 */
using UnityEngine;

public class MoneyDrop : BaseDropItem
{
    [SerializeField]
    private int _amount = 10;

    protected override void WasPickedUp(IEntity entity)
    {
        Services.LocalProfile.Money += _amount;
        Services.HudGui.MoneyGui.AddMoney(_amount,transform.position);
    }
}
