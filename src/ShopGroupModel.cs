/*
 * Builds one ShopItemModel per shop info and keeps them in an array. Every item is created through
 * ShopItemModel.GetNewShopItemModel with the same context id, so all items in a group share one
 * subclass. Destroy releases each item and then the array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopGroupModel
{
    protected ShopItemModel[] m_shopItems;

    /// <summary>
    /// The array index matches the position in shopInfos.
    /// </summary>
    public ShopGroupModel(string sContextId, List<ShopManager.ShopInfo> shopInfos)
    {
        m_shopItems = new ShopItemModel[shopInfos.Count];

        for (int nShopInfoCount = 0; nShopInfoCount < shopInfos.Count; nShopInfoCount++)
        {
            ShopItemModel shopItemModel = ShopItemModel.GetNewShopItemModel(sContextId, shopInfos[nShopInfoCount]);
            m_shopItems[nShopInfoCount] = shopItemModel;
        }
    }

    /// <summary>
    /// The array is set to null at the end, so a second call does nothing.
    /// </summary>
    public void Destroy()
    {
        if (m_shopItems != null)
        {
            for (int nShopItem = 0; nShopItem < m_shopItems.Length; nShopItem++)
            {
                m_shopItems[nShopItem].Destroy();
                m_shopItems[nShopItem] = null;
            }
            m_shopItems = null;
        }
    }
}
