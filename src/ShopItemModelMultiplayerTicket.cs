/*
 * Multiplayer ticket entries use the Ticket menu type and take their image index from the item id
 * through ShopInfo.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelMultiplayerTicket : ShopItemModel
{
    public ShopItemModelMultiplayerTicket(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Ticket;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        return shopItemInfo.GetIndexFromItemId();
    }

    public override bool RequiresDetailPopup()
    {
        return false;
    }
}
