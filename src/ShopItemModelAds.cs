/*
 * Ad shop entries use the Ticket menu type, and their image is 1 when the item id contains "Rare"
 * and 0 otherwise.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelAds : ShopItemModel
{
    public ShopItemModelAds(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Ticket;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        // Contains is case-sensitive, so "rare" in lower case gives 0.
        return m_shopItemInfo.sItemId.Contains("Rare") ? 1 : 0;
    }

    public override bool RequiresDetailPopup()
    {
        return false;
    }
}
