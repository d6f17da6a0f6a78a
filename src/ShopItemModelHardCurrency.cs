/*
 * Hard currency packs use the Gems menu type and take their image index from the item id through
 * ShopInfo.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelHardCurrency : ShopItemModel
{
    public ShopItemModelHardCurrency(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Gems;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        return shopItemInfo.GetIndexFromItemId();
    }
}
