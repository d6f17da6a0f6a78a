using UnityEngine;
using UnityEngine.UI;
using TMPro;

//----------------------------------------------------------------------------
// QuestFullItem
// Panel of a quest row for the objective shop offer (the quest list is full or waiting for new
// quests): shows the offer's price and buys it.
//----------------------------------------------------------------------------
public class QuestFullItem : ObjectiveItem
{
	[SerializeField] private TextMeshProUGUI	m_txtPrice		= null;
	[SerializeField] private Button				m_btnBuy		= null;

	private ShopManager.ShopInfo	m_shopInfo;

	//------------------------------------------------
	public void SetShopInfo( ShopManager.ShopInfo shopInfo )
	{
		m_shopInfo = shopInfo;

		bool bBuyable = shopInfo != null && shopInfo.itemsSpend.Length > 0;
		if( m_btnBuy != null )
			m_btnBuy.gameObject.SetActive( bBuyable );
		if( m_txtPrice != null )
			m_txtPrice.text = bBuyable ? shopInfo.itemsSpend[0].nValue.ToString() : string.Empty;
	}

	public void OnClickBuy()
	{
		if( m_shopInfo != null )
			GameSingleton.instance.shop.TryToBuyItem( m_shopInfo );
	}

	protected override void OnDestroy()
	{
		m_shopInfo = null;
		base.OnDestroy();
	}
}
