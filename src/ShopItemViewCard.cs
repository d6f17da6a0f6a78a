/*
 * Sells one card whose quality comes from the item id, at a price that rises with each purchase.
 * Init hooks LoadCard to card-shop changes, then runs the base setup and loads the card. The base
 * image, price and title writes are suppressed here. The price is written with red text when the
 * player lacks that much Real currency.
 */
using UnityEngine;
using TMPro;

public class ShopItemViewCard : ShopItemView
{
	private ShopManager m_shopManager;
	public GameObject m_goCardMetagameViewPrefab;
	public RectTransform m_rtCardGridViewParent;

	private int m_nPrice;
	private uint m_nCardId;
	private CardAsset.Quality m_eQuality = CardAsset.Quality.Epic;

	public override void Init(ShopManager.ShopInfo itemInfo, ShopManager.ShopContext shopContext, ShopGroupView groupView, int nAdDataId = -1)
	{
		// CheckCardShop runs before the first GetCardShopData call in LoadCard.
		m_shopManager = lwSingletonMonoBehaviour<GameSingleton>.instance.shop;
		m_shopManager.CheckCardShop();
        m_shopManager.AddChangedCardShopCallback(LoadCard);

        base.Init(itemInfo, shopContext, groupView, nAdDataId);

		// Runs after base Init because it reads m_itemInfo and m_itemModel.
		LoadCard();

        m_goAdNotification.SetActive(false);
	}

    protected override void LoadImage()
    {
    }

    /// <summary>
    /// Empty so the base price layout never overwrites the card price.
    /// </summary>
    protected override void WritePrice()
	{
	}

	protected override void OnInventoryChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
	{
		base.OnInventoryChanged(eType, nIndex, nValue, nOldValue, bAdd);
		WriteColoredCardPrice();
	}

	void WriteColoredCardPrice()
	{
		string text = m_nPrice.ToString();
		// Checks whether the inventory holds m_nPrice of Real currency.
		if (lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.HasItems(new GameInventory.GameItem(GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, m_nPrice, GameInventory.ItemSource.Unknown)) == false)
		{
			text = "<color=#eb1110>" + text + "</color>";
		}

        m_txtPrice.text = text + m_itemModel.GetItemCurrencyTMPSprite();
	}

	protected override void PerformPurchase()
	{
		m_pGame.shop.AddBuyItemCallback(OnBuyItem);
		// Sends price and card id as "price|id", for example "150|42".
		m_pGame.shop.TryToBuyItem(m_itemInfo, m_nPrice + "|" + m_nCardId);
	}

	protected override void OnBuyItem(ShopManager.ShopInfo shopInfo, bool bBought)
	{
		base.OnBuyItem(shopInfo, bBought);
		if (bBought == true)
		{
			LoadCard();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_pGame != null && m_pGame.shop != null)
		{
			m_pGame.shop.RemoveChangedCardShopCallback(LoadCard);
		}
	}

	protected override void WriteLanguageDependantTexts()
	{
	}

	void LoadCard()
	{
		// Quality comes from a substring of the id. With no match, the previous value (Epic at
		// first) stays.
		if (m_itemInfo.sItemId.Contains("Common"))
		{
			m_eQuality = CardAsset.Quality.Common;
		}
		else if (m_itemInfo.sItemId.Contains("Rare"))
		{
			m_eQuality = CardAsset.Quality.Rare;
		}
		else if (m_itemInfo.sItemId.Contains("Epic"))
		{
			m_eQuality = CardAsset.Quality.Epic;
		}

		int nPurchases;

		m_shopManager.GetCardShopData(m_eQuality, out m_nCardId, out nPurchases);

        //No more card in shop, destroy it
        if (
            (m_eQuality == CardAsset.Quality.Common && nPurchases >= GameParams.SHOP_CARD_COMMON_MAX_PURCHASES) ||
            (m_eQuality == CardAsset.Quality.Rare && nPurchases >= GameParams.SHOP_CARD_RARE_MAX_PURCHASES) ||
            (m_eQuality == CardAsset.Quality.Epic && nPurchases >= GameParams.SHOP_CARD_EPIC_MAX_PURCHASES)
            )
        {
            // Destroy is deferred, so the price and card view below are still built this frame.
            Destroy(this.gameObject);
        }

		// Price is the base cost times purchases plus one: a base of 50 after 2 purchases gives
		// 150.
		m_nPrice = m_itemInfo.itemsSpend[0].nValue + m_itemInfo.itemsSpend[0].nValue * nPurchases;

		WriteColoredCardPrice();

		// Replaces the previously shown card view with a fresh one for the current card id.
		if (m_rtCardGridViewParent.childCount > 0)
		{
			Destroy(m_rtCardGridViewParent.GetChild(0).gameObject);
		}

		GameObject instance = Instantiate(m_goCardMetagameViewPrefab);
		lwTools.SetParent(instance.transform, m_rtCardGridViewParent, Vector3.zero, Vector3.one);
		instance.GetComponent<CardMetagameView>().Init(null, m_nCardId, CardMetagameView.Context.ShopMenu, null, null);
	}
}
