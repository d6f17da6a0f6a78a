/*
 * Bundle entry listing the cards, gems and coins it contains. InitItems reads the contents and
 * picks the chest, gem and coin icons. It also starts a countdown for tier and starter bundles,
 * which destroys the entry when it ends. Each language refresh rebuilds the content lines and
 * starts zero, one or two looping shine effects according to how many card lines there are.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopItemViewBundle : ShopItemView
{
    public Sprite m_MultipleCardsBundle;
    public Sprite m_SingleCardBundle;

    public TextMeshProUGUI m_txtChestContent;
	public Image m_imgChest;
	public TextMeshProUGUI m_txtCoinsContent;
	public Image m_imgCoins;
	public TextMeshProUGUI m_txtGemsContent;
	public Image m_imgGems;

	public Animator m_animFX1;
	public Animator m_animFX2;
    /// <summary>
    /// x and y are the minimum and maximum seconds between shine triggers.
    /// </summary>
    public Vector2 m_v2FxRandomizer;

	public CountdownTimer m_timer;

    public GameObject m_goTimerGradient;

	[SerializeField][Header("Localization")]
    private string m_shopGemMessage;
    [SerializeField]
    private string m_shopCoinMessage;
	#region Private Members
	private string m_sChestContents;
	private int m_nGems;
	private int m_nCoins;
	/// <summary>
	/// Card count per rarity, indexed by GameInventory.Card.
	/// </summary>
	private int[] m_nCards;
	#endregion

	protected override void InitItems()
    {
		m_itemInfo.GetBundleContents(out m_nCards, out m_nGems, out m_nCoins);

		// Count the number of cards
		int nCards = 0;
		for (int i = 0; i < m_nCards.Length; ++i)
		{
			nCards += m_nCards[i];
		}
		// Set card image
		m_imgChest.sprite = nCards > 1? m_MultipleCardsBundle : m_SingleCardBundle;

		// Chest content will be set on language refresh
		int gemIndex = m_pGame.shopItemManager.GetClosestCurrencyPackIndex(eCurrency: ShopManager.ContextType.RealPacks, nQuantity: m_nGems);
		int coinIndex = m_pGame.shopItemManager.GetClosestCurrencyPackIndex(eCurrency: ShopManager.ContextType.SoftPacks, nQuantity: m_nCoins);
        
		m_imgCoins.sprite= m_pGame.shopItemManager.coinsSpriteArray[coinIndex];
		m_imgGems.sprite= m_pGame.shopItemManager.gemsSpriteArray[gemIndex];

		// Ids starting with "TierBundle" and the exact starter id get a countdown. Every other
		// bundle loses its timer gradient object.
		if (m_itemInfo.sItemId.StartsWith("TierBundle"))
		{
            
			m_timer.Init(m_pGame.shop.GetTimestampEndTierBundle(), m_timeLeftMessage, OnTimerOver);
			
		}else if(m_itemInfo.sItemId == "StarterPackBundle")
		{ 
		
			m_timer.Init(m_pGame.shop.GetTimestampEndStarterBundle(), m_timeLeftMessage, OnTimerOver);

		}
		else
		{
            Object.Destroy(m_goTimerGradient);
        }
    }

	void ActivateFX1()
	{
		m_animFX1.SetTrigger("Shine");
		// Reschedules itself with a fresh random delay, so the shine repeats for the object's
		// lifetime.
		Invoke("ActivateFX1", Random.Range(m_v2FxRandomizer.x, m_v2FxRandomizer.y));
	}

	void ActivateFX2()
	{
		m_animFX2.SetTrigger("Shine");
		Invoke("ActivateFX2", Random.Range(m_v2FxRandomizer.x, m_v2FxRandomizer.y));
	}

	void OnTimerOver()
	{
		 Destroy(gameObject);
	}

    /// <summary>
    /// Left empty because bundle icons are set in InitItems.
    /// </summary>
    protected override void LoadImage()
    {
    }

    protected override void WriteLanguageDependantTexts()
	{
		base.WriteLanguageDependantTexts();
		string sChestContent = string.Empty;
		// Adds one line per nonzero rarity. Counts {0,2,1} give two lines, built from indexes 1
		// and 2.
		for (int i = 0; i < m_nCards.Length; ++i)
		{
			if (m_nCards[i] != 0)
			{
				if (!string.IsNullOrEmpty(sChestContent))
				{
					sChestContent += "\n";
				}
				sChestContent += m_pGame.shopMenu.DecorateQuantityString(m_nCards[i]) + " " + SelreniaTools.GetCardRarityName((GameInventory.Card)i, m_nCards[i] > 1);
			}
		}

		// An empty string splits into one element, so a bundle without cards also lands in case 1.
		switch (sChestContent.Split('\n').Length)
		{
		case 0:
		case 1:
			m_animFX1.gameObject.SetActive(false);
			m_animFX2.gameObject.SetActive(false);
			break;
		case 2:
			m_animFX1.gameObject.SetActive(true);
			m_animFX2.gameObject.SetActive(false);
			Invoke("ActivateFX1", Random.Range (m_v2FxRandomizer.x, m_v2FxRandomizer.y));
			break;
		// Three or more lines enable both effects, each on its own random schedule.
		default:
			m_animFX1.gameObject.SetActive(true);
			m_animFX2.gameObject.SetActive(true);
			Invoke("ActivateFX1", Random.Range (m_v2FxRandomizer.x, m_v2FxRandomizer.y));
			Invoke("ActivateFX2", Random.Range (m_v2FxRandomizer.x, m_v2FxRandomizer.y));
			break;
		}
		m_txtChestContent.text = sChestContent;

		// Gem and coin lines use localized labels from the serialized text ids.
		m_txtGemsContent.text = m_pGame.shopMenu.DecorateQuantityString(m_nGems) + " " + m_pGame.langManager.GetString(m_shopGemMessage);
        m_txtCoinsContent.text = m_pGame.shopMenu.DecorateQuantityString(m_nCoins) + " " + m_pGame.langManager.GetString(m_shopCoinMessage);

}
}
