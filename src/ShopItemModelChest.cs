/*
 * Chest entries use the item index minus one as their image, so nIndex 1 maps to image 0.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelChest : ShopItemModel
{
    public ShopItemModelChest(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Chest;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        return base.GetItemImageIndex(i) - 1;
    }
}
