/*
 * Shuffle entries read their image index from the last character of the item id.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelShuffle : ShopItemModel
{
    public ShopItemModelShuffle(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Shuffle;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        // The last character must be a digit, or int.Parse throws. For example, an id ending in
        // '3' gives image 2.
        int nItemIndex = int.Parse(shopItemInfo.sItemId[shopItemInfo.sItemId.Length - 1].ToString());
        return nItemIndex - 1;
    }

    public override bool RequiresDetailPopup()
    {
        return false;
    }
}
