/*
 * Shop section for ads: it lists the ShopInfo of every ad the shop returns, picks a prefab from
 * the type of each ad's first reward, and gives each view a running index. While the section is on
 * screen in the shop menu, Update clears the "new" flag of all ads and refreshes the footer
 * notification.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopGroupViewAds : ShopGroupView
{
    public GameObject m_goPrefabCounter;
    public GameObject m_goPrefabSimpleItemView;

    private int m_nItemCounter;

    protected override List<ShopManager.ShopInfo> GetDisplayableItems(ShopManager.ShopContext shopContext)
    {
        // The counter is reset here because InitItems calls this before any CreateItem, so views
        // are numbered 0, 1, 2 in the order of the ads.
        m_nItemCounter = 0;

        GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

        ShopAdData[] ads = gs.shop.GetAdDatas();

        List<ShopManager.ShopInfo> result = new List<ShopManager.ShopInfo>();

        // Unlike the base class, nothing is filtered out and the group is not destroyed when the
        // list is empty.
        for (int i = 0; i < ads.Length; i++)
        {
            result.Add(ads[i].shopInfo);
        }

        return result;
    }

    public override ShopItemView CreateItem(ShopManager.ShopInfo info, RectTransform container)
    {
        if (info == null)
        {
            // A null info yields no view and does not advance the counter.
            return null;
        }

        ShopItemView shopItem = GameObject.Instantiate(GetItemPrefab(info)).GetComponent<ShopItemView>();

        shopItem.Init(info, m_shopContext, this, m_nItemCounter);

        m_nItemCounter++;

        lwTools.SetParent(shopItem.transform, container, Vector3.zero, Vector3.one);

        return shopItem;
    }

    GameObject GetItemPrefab(ShopManager.ShopInfo info)
    {
        // Only the first reward decides: currency, shuffle and ticket rewards use the counter
        // prefab, every other type the simple view.
        switch (info.itemsGet[0].eType)
        {
            case GameInventory.ItemType.Currency:
            case GameInventory.ItemType.Shuffle:
            case GameInventory.ItemType.Ticket:
                return m_goPrefabCounter;
            default:
                return m_goPrefabSimpleItemView;
        }
    }

    void Update()
    {
        GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

        // The check runs every frame, but only while the shop menu is the current menu.
        if(gs.context.currentMenu is ShopMenu)
        {
            RectTransform rt = GetComponent<RectTransform>();
            if(rt != null && m_shopMenu != null)
            {
                // Visible here means the group's world rectangle overlaps the scroll viewport's
                // world rectangle; as long as that holds, the flags are cleared and the footer is
                // refreshed every frame.
                if(rt.GetWorldRect().Overlaps(m_shopMenu.m_scrollRect.viewport.GetWorldRect()))
                {
                    ShopAdData[] datas = lwSingletonMonoBehaviour<GameSingleton>.instance.shop.GetAdDatas();

                    foreach(ShopAdData data in datas)
                    {
                        if(data != null)
                        {
                            data.bNew = false;
                        }
                    }

                    gs.footMenu.UpdateShopAdNotification();
                }
            }
        }
    }
}
