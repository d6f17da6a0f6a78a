/*
 * Detail popup for one shop item: Init stores the model, info, context and purchase callback,
 * writes the localized title and then the price. WritePrice shows either the plain price or the
 * promotion block with new price, old price and reduction. OnBuy runs the callback and closes;
 * Close plays the decline sound and destroys the popup. Subclasses extend Init and call the base
 * first, so these fields are set before they read them.
 */
using System;
using UnityEngine;
using TMPro;


public class ShopItemPopup : MonoBehaviour
{
    protected ShopItemModel m_itemModel;
    protected ShopManager.ShopInfo m_itemInfo;
    protected ShopManager.ShopContext m_shopContext;
    /// <summary>
    /// Called once when OnBuy runs, before the popup is destroyed.
    /// </summary>
    protected Action m_cbkOnPurchase;

    public TextMeshProUGUI m_txtPrice;
    public TextMeshProUGUI m_txtTitle;    

    [Header("Promotion")]
    public GameObject m_goPromotion;
    public TextMeshProUGUI m_txtPromotionPriceNew;
    public TextMeshProUGUI m_txtPromotionPriceOld;
    public TextMeshProUGUI m_txtReduction;    

    public virtual void Init(ShopItemModel itemModel, ShopManager.ShopInfo itemInfo, ShopManager.ShopContext shopContext, Action onPurchaseCbk)
    {
        m_itemModel = itemModel;
        m_itemInfo = itemInfo;
        m_shopContext = shopContext;
        m_cbkOnPurchase = onPurchaseCbk;

        m_txtTitle.text = lwSingletonMonoBehaviour<GameSingleton>.instance.shopItemManager.GetShopItemLocalizedName(itemModel);
               
        WritePrice();
    }

    void WritePrice()
    {
        // In a promotion the plain price is hidden and both promotion prices are shown; otherwise
        // the promotion block and its prices are hidden and only the plain price text is written.
        if (m_itemModel.bPromotion)
        {
            m_txtPrice.gameObject.SetActive(false);

            m_goPromotion.SetActive(true);

            m_txtPromotionPriceNew.gameObject.SetActive(true);
            m_txtPromotionPriceOld.gameObject.SetActive(true);

            // Each price text is the value, formatted with that text's own font, followed by the
            // model's currency sprite text.
            m_txtPromotionPriceNew.text = string.Empty + m_itemModel.GetItemPromotionPriceValue(m_txtPromotionPriceNew.font) + m_itemModel.GetItemCurrencyTMPSprite();
            m_txtPromotionPriceOld.text = string.Empty + m_itemModel.GetItemDefaultPriceValue(m_txtPromotionPriceOld.font) + m_itemModel.GetItemCurrencyTMPSprite();
            m_txtReduction.text = m_itemModel.GetItemPromotionPercentageText();
        }
        else
        {
            m_txtPromotionPriceNew.gameObject.SetActive(false);
            m_txtPromotionPriceOld.gameObject.SetActive(false);

            m_goPromotion.SetActive(false);

            m_txtPrice.text = string.Empty + m_itemModel.GetItemDefaultPriceValue(m_txtPrice.font) + m_itemModel.GetItemCurrencyTMPSprite();
        }
    }

    public void OnBuy()
    {
        // The callback runs first, and only then does Close destroy the popup.
        m_cbkOnPurchase();

        Close();
    }

    public void Close()
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.GeneralDecline);

        Destroy(gameObject);
    }
}
