/*
 * Permanent items use the Permanent menu type and pick their image by exact item id.
 */
using UnityEngine;
using TMPro;

public class ShopItemModelPermanentItem : ShopItemModel
{
    public ShopItemModelPermanentItem(ShopManager.ShopInfo shopItemInfo)
        :
        base(shopItemInfo)
    {
        m_shopMenuItemType = GameEnums.ShopMenuItemType.Permanent;
    }

    public override int GetItemImageIndex(int i = 0)
    {
        int nItemImageIndex = 0;

        // "CoinsDoubler" gives 0 and "XpBooster" gives 1; any other id also gives 0.
        switch (m_shopItemInfo.sItemId)
        {
            case "CoinsDoubler":
                nItemImageIndex = 0;
                break;
            case "XpBooster":
                nItemImageIndex = 1;
                break;
        }
        return nItemImageIndex;
    }
}
