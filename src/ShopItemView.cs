/*
 * Displays one shop entry (title, image, price or promotion price, ad availability and stickers)
 * and runs its purchase when clicked. Init caches the game singleton and builds an item model. It
 * then registers the inventory, price-info and language callbacks and runs the virtual fill-in
 * steps that subclasses override. Purchases register OnBuyItem before calling TryToBuyItem, and
 * that callback unregisters itself. An ad entry greys out after a purchase and re-runs Init when
 * its countdown ends. OnDestroy removes the callbacks Init added.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class ShopItemView : MonoBehaviour
{
	public TextMeshProUGUI m_txtTitle;
	public TextMeshProUGUI m_txtPrice;
	public Image m_imgItem;

	/// <summary>
	/// Used by ad entries: WritePrice shows or hides the notification, and SetInteractible drives
	/// all of these while the entry waits. m_timeLeftMessage is passed to the countdown.
	/// </summary>
	[Header("Ad version")]
	public GameObject m_goAdNotification;
	public CountdownTimer m_adTimer;
	public CanvasGroup m_canvasGroup;
	[SerializeField]
	protected string m_timeLeftMessage;

	[Header("Promotion")]
	public GameObject m_goPromotion;
	public TextMeshProUGUI m_txtPromotionPriceNew;
	public TextMeshProUGUI m_txtPromotionPriceOld;
	public TextMeshProUGUI m_txtReduction;

	[Header("Stickers")]
	public GameObject m_goBestDeal;
	public GameObject m_goMostPopular;

	[Header("Localization")]
	public string m_sTextIdFree = "str_free";
	#region Private Members
	protected ShopItemModel m_itemModel;
	protected ShopManager.ShopInfo m_itemInfo;
	protected ShopManager.ShopContext m_shopContext;
	protected ShopGroupView m_groupView;
    protected GameSingleton m_pGame;

    /// <summary>
    /// Canvas group alpha applied while an ad entry is unavailable; 1 is used otherwise.
    /// </summary>
    public float m_fNonInteractiveAlpha = .5f;
	private bool m_bIsInteractible = true;
	/// <summary>
	/// -1 means the entry is not an ad roll. Any other value indexes GetAdDatas() in WritePrice and
	/// OnAdItemRenewable, so it must be a valid index there.
	/// </summary>
	private int m_nAdDataRollId = -1;
	#endregion

	public virtual void Init(ShopManager.ShopInfo itemInfo, ShopManager.ShopContext shopContext, ShopGroupView groupView, int nAdDataId = -1)
    {
		m_nAdDataRollId = nAdDataId;
		m_groupView = groupView;
		m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
        m_shopContext = shopContext;
        m_itemInfo = itemInfo;
        // The model must exist before the steps below, since LoadImage, WritePrice, the stickers
        // and the title all read it.
        m_itemModel = ShopItemModel.GetNewShopItemModel(shopContext.sContextId, itemInfo);
		m_pGame.inventory.AddCallback(OnInventoryChanged);
		// Price-info updates are only subscribed for in-app items; other entries refresh their
		// price only on inventory changes.
		if(m_itemInfo!= null && m_itemInfo.IsInApp())
			m_pGame.payment.AddPriceInfoCallback(OnPriceInfo);
        LoadImage();
        WritePrice();
		InitBestDeal();
		InitMostPopular();
        InitItems();
		// Subscribes for later language switches, then writes once so the current language shows
		// immediately.
		m_pGame.langManager.m_onLanguageChangedEvent += WriteLanguageDependantTexts;
		WriteLanguageDependantTexts();
    }

    /// <summary>
    /// Any inventory change, whatever its type, index or values, rewrites the price.
    /// </summary>
    protected virtual void OnInventoryChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
    {
        WritePrice();
    }

    /// <summary>
    /// Hook for subclass content. It runs after price and stickers and before the
    /// language-dependent texts.
    /// </summary>
    protected virtual void InitItems()
    {
    }

    /// <summary>
    /// Uses the first received item and image index 0. A missing sprite disables the Image, and
    /// nothing here enables it again.
    /// </summary>
    protected virtual void LoadImage()
    {
        Sprite spriteItem = m_pGame.shopItemManager.GetShopItemSprite(m_itemInfo.itemsGet[0], m_itemModel.GetItemImageIndex(0));
        if (m_imgItem != null)
        {
            m_imgItem.sprite = spriteItem;
        }

        if (spriteItem == null && m_imgItem != null)
        {
            m_imgItem.enabled = false;
        }
    }

	void InitBestDeal()
	{
        m_goBestDeal.SetActive(m_itemModel.bBestDeal);
	}

	void InitMostPopular()
	{
        m_goMostPopular.SetActive(m_itemModel.bMostPopular);
	}

	public void OnClick()
	{
		// Clicks are ignored while an ad entry is counting down.
		if (!m_bIsInteractible)
			return;

		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

		// An unparseable context id falls back to Count, and the enum value then indexes the
		// "ShopPopupContexts" asset array. If no prefab comes back, the purchase runs directly
		// without confirmation.
		ShopManager.ContextType eContext =  lwParseTools.ParseEnumSafe<ShopManager.ContextType>(m_shopContext.sContextId, ShopManager.ContextType.Count);
		GameObject popupPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("ShopPopupContexts", (int)eContext);

		if (popupPrefab != null)
		{
			GameObject instance = Instantiate(popupPrefab);
			lwTools.SetParent(instance.transform, m_pGame.shopMenu.m_rtPopupRoot, Vector3.zero, Vector3.one);
			RectTransform rt = instance.GetComponent<RectTransform> ();
			// Zero-to-one anchors with zero offsets stretch the popup over the whole popup root.
			rt.anchorMin = Vector3.zero;
			rt.anchorMax = Vector3.one;
			rt.offsetMin = Vector3.zero;
			rt.offsetMax = Vector3.zero;
			// The popup receives PerformPurchase as its confirm action.
			instance.GetComponent<ShopItemPopup>().Init(m_itemModel, m_itemInfo, m_shopContext , PerformPurchase);
		}
		else
		{
			PerformPurchase();
		}
	}

	protected virtual void PerformPurchase()
	{
		// Registered before the attempt so the result reaches OnBuyItem, which removes it again.
		m_pGame.shop.AddBuyItemCallback(OnBuyItem);
		m_pGame.shop.TryToBuyItem(m_itemInfo, string.Empty);
	}

	protected virtual void WritePrice()
	{
		// An entry whose first spend item is Virtual currency is shown as the localized free text
		// plus a sprite. Every other entry shows the promotion layout or the plain price.
		if (this.m_itemInfo.itemsSpend != null && this.m_itemInfo.itemsSpend.Length > 0 && this.m_itemInfo.itemsSpend[0].eType == GameInventory.ItemType.Currency && this.m_itemInfo.itemsSpend[0].nIndex == (int)GameInventory.Currency.Virtual)
		{
			m_txtPrice.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_sTextIdFree) + " <size=150%><sprite=10>";
			if (m_nAdDataRollId != -1)
			{
				if (m_goAdNotification != null)
				{
					m_goAdNotification.SetActive(true);
				}

				ShopAdData adData = m_pGame.shop.GetAdDatas()[m_nAdDataRollId];
				// For ad rolls, the roll's bAvailable decides whether the entry is clickable or
				// shows its countdown.
				SetInteractible( adData.bAvailable );
			}
			else if (m_goAdNotification != null)
			{
				m_goAdNotification.SetActive(false);
			}
		}
		else
		{
			if (m_goAdNotification != null)
			{
				m_goAdNotification.SetActive(false);
			}

			// Promotion shows the new price, the reduction and, if present, the struck old price.
			// All three are hidden again on the plain path.
			if (m_itemModel.bPromotion == true)
			{
				m_txtPrice.gameObject.SetActive(false);

				m_goPromotion.SetActive(true);
				m_txtPromotionPriceNew.gameObject.SetActive(true);
				m_txtPromotionPriceNew.text = "" + m_itemModel.GetItemPromotionPriceValue(m_txtPromotionPriceNew.font) + m_itemModel.GetItemCurrencyTMPSprite();
				m_txtReduction.text = m_itemModel.GetItemPromotionPercentageText();
				if (m_txtPromotionPriceOld != null)
				{
					m_txtPromotionPriceOld.text = "" + m_itemModel.GetItemDefaultPriceValue(m_txtPromotionPriceOld.font) + m_itemModel.GetItemCurrencyTMPSprite();
					m_txtPromotionPriceOld.gameObject.SetActive(true);
				}
			}
			else
			{
				m_txtPromotionPriceNew.gameObject.SetActive(false);
				if (m_txtPromotionPriceOld != null )
				{
					m_txtPromotionPriceOld.gameObject.SetActive(false);
				}

				m_goPromotion.SetActive(false);

				m_txtPrice.text = "" + m_itemModel.GetItemDefaultPriceValue(m_txtPrice.font)  + m_itemModel.GetItemCurrencyTMPSprite();
			}
		}
	}

	/// <summary>
	/// Unavailable means the timer is shown, the price is hidden and the alpha is lowered. The
	/// timer is started from the ad's next-availability time with OnAdItemRenewable as its end
	/// callback.
	/// </summary>
	protected virtual void SetInteractible(bool bIsInteractible)
	{
		m_bIsInteractible = bIsInteractible;

		m_adTimer.gameObject.SetActive(bIsInteractible==false);
		m_goAdNotification.SetActive(bIsInteractible);
		m_canvasGroup.alpha = bIsInteractible? 1f: m_fNonInteractiveAlpha;
		m_txtPrice.gameObject.SetActive(bIsInteractible);
		if (bIsInteractible == false)
		{
			if (m_adTimer != null)
			{
				m_adTimer.Init(m_pGame.shop.GetShopAdData(m_itemInfo.sItemId, true).nNextAvailability, m_timeLeftMessage, OnAdItemRenewable);
			}
			// Moves the waiting entry to the end of its parent's children.
			transform.SetAsLastSibling();
		}
	}

	void OnAdItemRenewable()
	{
		// Without a shop yet, retries every half second until one exists.
		if (m_pGame.shop == null)
		{
			Invoke("OnAdItemRenewable", .5f);
			return;
		}
		// Re-init
		ShopAdData adData = m_pGame.shop.GetAdDatas()[m_nAdDataRollId];
		// A renewed ad flagged new re-enables the footer's special-offer marker.
		if (adData.bNew == true && m_pGame.footMenu != null)
		{
			m_pGame.footMenu.EnableSpecialOffer(ShopManager.SpecialOfferType.ShopAd, true);
		}
		// A full Init registers the inventory, price and language callbacks again, so they are removed first.
		m_pGame.inventory.RemoveCallback(OnInventoryChanged);
		m_pGame.payment.RemovePriceInfoCallback(OnPriceInfo);
		m_pGame.langManager.m_onLanguageChangedEvent -= WriteLanguageDependantTexts;
		// Re-initialises from the roll's current shopInfo, which may be a different item than
		// before.
		Init(adData.shopInfo, m_shopContext, m_groupView, m_nAdDataRollId);
	}

	protected virtual void OnBuyItem(ShopManager.ShopInfo shopInfo, bool bBought)
	{
		// Unregisters first, so one purchase attempt is handled once.
		if (m_pGame.shop != null)
		{
			m_pGame.shop.RemoveBuyItemCallback(OnBuyItem);
		}

		if (bBought)
		{
			if ((m_itemModel.getItemType() == GameEnums.ShopMenuItemType.Permanent) || m_itemInfo.eUnique != GameInventory.UniquePurchase.None)
			{
				// Destroy only takes effect at the end of the frame, so the steps below still run.
				Destroy(gameObject);
			}

			if (m_nAdDataRollId != -1)
			{
				// A bought ad item goes unavailable and starts its countdown.
				SetInteractible(false);
			}

			if(m_pGame.footMenu!=null)
				m_pGame.footMenu.UpdateShopAdNotification();
		}
	}

	void OnPriceInfo()
	{
		WritePrice();
	}

	protected virtual void OnDestroy()
	{
		// Unhooking is skipped once the game singleton is no longer valid. The group view is told
		// so it can drop this entry.
		if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() == true)
		{
			m_pGame.langManager.m_onLanguageChangedEvent -= WriteLanguageDependantTexts;

			if (m_groupView != null)
			{
				m_groupView.OnItemDestroyed(this);
			}
			m_pGame.inventory.RemoveCallback(OnInventoryChanged);
			m_pGame.payment.RemovePriceInfoCallback(OnPriceInfo);
		}
	}

	protected virtual void WriteLanguageDependantTexts()
	{
		// The title comes from the item manager's localized name for the model.
		m_txtTitle.text = m_pGame.shopItemManager.GetShopItemLocalizedName(m_itemModel);
	}
}
