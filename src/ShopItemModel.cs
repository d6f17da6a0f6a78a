/*
 * Abstract base for one shop entry built on a ShopManager.ShopInfo. GetNewShopItemModel picks the
 * subclass from the parsed shop context, and each subclass sets its menu item type and may
 * override the image index. The base class covers the display name, lookup of the items received
 * and price text. For in-app items the price comes from the payment service, and the text turns
 * red when the inventory cannot pay the spend items.
 */
using UnityEngine;
using TMPro;

public abstract class ShopItemModel
{
    public enum PrefabEnum
    {
        CurrencyReal = 0,
        CurrencyVirtual = 1,
        VirtualDoubler = 2,
        Chest = 3,

        Count = 4
    }
    protected GameEnums.ShopMenuItemType m_shopMenuItemType;
    protected ShopManager.ShopInfo m_shopItemInfo;

    protected ShopItemModel(ShopManager.ShopInfo shopItemInfo)
    {
        m_shopItemInfo = shopItemInfo;
    }

    /// <summary>
    /// AdsShop and RareAdsShop both map to ShopItemModelAds. Any context not listed here returns
    /// null.
    /// </summary>
    public static ShopItemModel GetNewShopItemModel(string sContextId, ShopManager.ShopInfo shopItemInfo)
    {
        ShopManager.ContextType currentShopContextType = ShopManager.ParseContext(sContextId);
        switch (currentShopContextType)
        {
            case ShopManager.ContextType.ChestPacks:
                return new ShopItemModelChest(shopItemInfo);
            case ShopManager.ContextType.RealPacks:
                return new ShopItemModelHardCurrency(shopItemInfo);
            case ShopManager.ContextType.SoftPacks:
                return new ShopItemModelSoftCurrency(shopItemInfo);
            case ShopManager.ContextType.Bundles:
                return new ShopItemModelBundle(shopItemInfo);
            case ShopManager.ContextType.Permanent:
                return new ShopItemModelPermanentItem(shopItemInfo);
            case ShopManager.ContextType.Shuffle:
                return new ShopItemModelShuffle(shopItemInfo);
            case ShopManager.ContextType.MultiplayerTicket:
                return new ShopItemModelMultiplayerTicket(shopItemInfo);
            case ShopManager.ContextType.AdsShop:
            case ShopManager.ContextType.RareAdsShop:
                return new ShopItemModelAds(shopItemInfo);
            case ShopManager.ContextType.Cards:
                return new ShopItemModelCard(shopItemInfo);
        }
        return null;
    }

    public GameEnums.ShopMenuItemType getItemType()
    {
        return m_shopMenuItemType;
    }

    public void Destroy() { m_shopItemInfo = null; }

    /// <summary>
    /// An empty or missing text id falls back to the shop item manager's name for this model;
    /// otherwise the text id is looked up in the language manager.
    /// </summary>
    public string GetName()
    {
        GameSingleton gameContext = lwSingletonMonoBehaviour<GameSingleton>.instance;
        if (string.IsNullOrEmpty(m_shopItemInfo.sTextId))
        {
            return gameContext.shopItemManager.GetShopItemLocalizedName(this);
        }
        else
        {
            return gameContext.langManager.GetString(m_shopItemInfo.sTextId);
        }
    }

    /// <summary>
    /// Index of the i-th received item, with i defaulting to the first.
    /// </summary>
    public int GetItemIndex(int i = 0)
    {
        return GetGameItem(i).nIndex;
    }

    /// <summary>
    /// By default the image index is the item index; subclasses shift or replace it.
    /// </summary>
    public virtual int GetItemImageIndex(int i = 0)
    {
        return GetItemIndex(i);
    }

    public int GetGameItemCount()
    {
        return m_shopItemInfo.itemsGet.Length;
    }

    public GameInventory.ItemType GetGameItemType(int i = 0)
    {
        return m_shopItemInfo.itemsGet[i].eType;
    }

    protected GameInventory.GameItem GetGameItem(int i = 0)
    {
        return m_shopItemInfo.itemsGet[i];
    }

    public bool bPromotion { get { return m_shopItemInfo.IsOnSale(); } }
    public bool bMostPopular { get { return m_shopItemInfo.bMostPopular; } }
    public bool bBestDeal { get { return m_shopItemInfo.bBestDeal; } }
    public bool UseInternalCurrency() { return (!m_shopItemInfo.IsInApp()); }

    /// <summary>
    /// Only the first spend item counts, and only when it is a currency: Real gives sprite tag 1,
    /// Virtual gives tag 0, and anything else gives an empty string.
    /// </summary>
    public string GetItemCurrencyTMPSprite()
    {
        string sTmpSprite = string.Empty;
        if (m_shopItemInfo.itemsSpend != null && m_shopItemInfo.itemsSpend.Length > 0)
        {
            if (m_shopItemInfo.itemsSpend[0].eType == GameInventory.ItemType.Currency)
            {
                switch ((GameInventory.Currency)m_shopItemInfo.itemsSpend[0].nIndex)
                {
                    case GameInventory.Currency.Real:
                        sTmpSprite = "<sprite=" + 1 + ">";
                        break;
                    case GameInventory.Currency.Virtual:
                        sTmpSprite = "<sprite=" + 0 + ">";
                        break;
                }
            }
        }
        return sTmpSprite;
    }

    public string GetItemDefaultPriceValue(TMP_FontAsset fontTarget)
    {
        return GetItemPriceValue(fontTarget, false);
    }

    public string GetItemPromotionPriceValue(TMP_FontAsset fontTarget)
    {
        return GetItemPriceValue(fontTarget, true);
    }

    /// <summary>
    /// There are two paths. Internal-currency items show the first spend item's value. In-app items
    /// ask the payment service for the pack price, passing fSaleRatio as the multiplier only when
    /// bPromotion is set and the item is on sale. If no price info is found, the buy button label
    /// is used. The "-1" default survives only when an internal-currency item has no spend list.
    /// </summary>
    public string GetItemPriceValue(TMP_FontAsset fontTarget, bool bPromotion)
    {
        string strPriceValue = "-1";
        GameSingleton gameContext = lwSingletonMonoBehaviour<GameSingleton>.instance;
        if (UseInternalCurrency())
        {
            if (m_shopItemInfo.itemsSpend == null)
            {
                Debug.LogError("Shop Item of Type " + m_shopMenuItemType + " has no price information: " + m_shopItemInfo.itemsGet[0]);
            }
            else
            {
                int nItemValue = m_shopItemInfo.itemsSpend[0].nValue;
                // Without bPromotion on a sale, the internal price shown is the non-sale value, so
                // the pair of calls can show old and new prices.
                if (!bPromotion && m_shopItemInfo.IsOnSale())
                {
                    nItemValue = m_shopItemInfo.itemsSpend[0].nNonSaleValue;
                }
                strPriceValue = nItemValue.ToString();
            }
        }
        else
        {
            // For example, with a sale ratio of 0.5, the promotion call passes 0.5 and the default
            // call passes 1.
            float fPriceMultiplier = (bPromotion && m_shopItemInfo.IsOnSale()) ? m_shopItemInfo.fSaleRatio : 1f;
            PaymentBase.PriceInfo priceInfo = gameContext.payment.GetPackPriceInfo(m_shopItemInfo.sInAppId);
            strPriceValue = (priceInfo != null) ? priceInfo.GetFormattedPriceSafe(fontTarget, fPriceMultiplier) : gameContext.langManager.GetString(GameParams.localizationKeys.buyButtonLabel);
        }
        // If can't afford, set price tag as red
        if (m_shopItemInfo.itemsSpend != null && m_shopItemInfo.itemsSpend.Length > 0 && !gameContext.inventory.HasItems(m_shopItemInfo.itemsSpend))
        {
            // The colour is wrapped as a TextMeshPro rich-text tag around whatever text was chosen
            // above, including the buy label.
            strPriceValue = "<color=#eb1110>" + strPriceValue + "</color>";
        }

        return strPriceValue;
    }

    public int GetItemQuantityValue(int i = 0)
    {
        return m_shopItemInfo.itemsGet[i].nValue;
    }

    public string GetItemPromotionPercentageText()
    {
        return m_shopItemInfo.sSalePercentage;
    }

    public ShopManager.ShopInfo shopItemInfo { get { return m_shopItemInfo; } }

    /// <summary>
    /// Always false for every item.
    /// </summary>
    public bool IsTimedOffer()
    {
        return false;
    }
    /// <summary>
    /// Always returns the same fixed value, whatever the item.
    /// </summary>
    public uint GetEndOfOffer()
    {
        uint nMaxEndTime = 99999999;
        return nMaxEndTime;
    }
    /// <summary>
    /// Base default; subclasses that override it here also return false.
    /// </summary>
    public virtual bool RequiresDetailPopup()
    {
        return false;
    }
}
