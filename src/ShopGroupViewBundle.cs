/*
 * Shop section for bundles: it shows the shop's current bundles, reports their count to the footer
 * menu, and counts remaining views so the group goes away once the last one is removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopGroupViewBundle : ShopGroupView
{
    private int m_nItems = 0;

    protected override List<ShopManager.ShopInfo> GetDisplayableItems(ShopManager.ShopContext shopContext)
    {
        GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

        List<ShopManager.ShopInfo> items = gs.shop.GetCurrentBundles(shopContext);

        // The count is reported before the empty check, so the footer also gets zero.
        gs.footMenu.SetSpecialOfferCount(items.Count);

        if(items.Count == 0)
        {
            Destroy(gameObject);
        }

        m_nItems = items.Count;

        return items;
    }

    public override void OnItemDestroyed(ShopItemView shopItem)
    {
        // Decremented before the base runs, so the group is destroyed once every bundle view has
        // been removed, e.g. 2 bundles give 2 calls and then the destroy.
        m_nItems--;

        base.OnItemDestroyed(shopItem);

        if(m_nItems <= 0)
        {
            Destroy(gameObject);
        }
    }
}
