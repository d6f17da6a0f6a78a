/*
 * Bundle entries; received chest items have their image index shifted down by one, and other items
 * use their index as is.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelBundle : ShopItemModel
{
    public ShopItemModelBundle(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Bundle;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        GameInventory.GameItem item = GetGameItem(i);
        if (item.eType == GameInventory.ItemType.Chest)
        {
            // For example, a chest with nIndex 3 uses image 2.
            return item.nIndex - 1;
        }
        else
        {
            return item.nIndex;
        }
    }
}
