/*
 * Coin pack popup: after the base title and price, it shows the pack's sprite and a quantity line
 * built from the first reward's value, decorated by the shop menu and followed by a localized coin
 * message.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ShopItemPopupCoins : ShopItemPopup
{
    public Image m_imgItem;

    public TextMeshProUGUI m_txtQuantity;
    
    [SerializeField]
    [Header("Localization")]
    private string m_shopCoinMessage;

    public override void Init(ShopItemModel itemModel, ShopManager.ShopInfo itemInfo, ShopManager.ShopContext shopContext, Action onPurchaseCbk)
    {
        base.Init(itemModel, itemInfo, shopContext, onPurchaseCbk);

        LoadImage();

        GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

        m_txtQuantity.text = gs.shopMenu.DecorateQuantityString(itemInfo.itemsGet[0].nValue) + " " + gs.langManager.GetString(m_shopCoinMessage);
    }

    protected virtual void LoadImage()
    {
        // The sprite is looked up from the first reward and the model's image index 0; a null
        // sprite disables the image instead of leaving an empty one showing.
        Sprite spr = lwSingletonMonoBehaviour<GameSingleton>.instance.shopItemManager.GetShopItemSprite(m_itemInfo.itemsGet[0], m_itemModel.GetItemImageIndex(0));

        if (m_imgItem != null)
        {
            m_imgItem.sprite = spr;

            if(spr == null)
            {
                m_imgItem.enabled = false;
            }
        }
    }
}
