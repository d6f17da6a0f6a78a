/*
 * Soft currency packs use the Coins menu type and take their image index from the item id through
 * ShopInfo.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelSoftCurrency : ShopItemModel
{
    public ShopItemModelSoftCurrency(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Coins;
    }

    /// <summary>
    /// This override has no default value, so a call on a variable of this type must pass i, while
    /// a call through ShopItemModel still defaults to 0.
    /// </summary>
    public override int GetItemImageIndex(int i)
    {
        return shopItemInfo.GetIndexFromItemId();
    }
}
