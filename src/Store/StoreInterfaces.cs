/// <summary>
/// Declares store contracts in which price lookups return a bool and deliver the price string
/// through an out parameter. IStore reports purchases with an ItemId and a StoreError.
/// </summary>
public interface IAlchemyStore
{
    bool GetCostForItem(ItemId item, out string price);

    void StartBuyItem(ItemId item);
}

public interface IStore
{
    event StoreEventFunc PurchaseEvent;

    bool GetLocalisedItemPrice(ItemId item, out string price);

    void GetSavedItems(StoreEventListFunc getItemsCallback);

    void BuyItem(ItemId item);

    string GetLatestReceipt();
}
