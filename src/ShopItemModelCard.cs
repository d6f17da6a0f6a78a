/*
 * Card entries always use image 0 and need no detail popup.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelCard : ShopItemModel
{
    public ShopItemModelCard(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Card;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        return 0;
    }

    public override bool RequiresDetailPopup()
    {
        return false;
    }
}
