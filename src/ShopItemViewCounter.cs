/*
 * Shows the first received item's quantity, tinted by its type and index. Real and Virtual
 * currency, Shuffle and the Multiplayer ticket have colors. Any other item stays uncolored.
 */
using TMPro;

public class ShopItemViewCounter : ShopItemView
{
	public TextMeshProUGUI m_txtCount;

	protected override void InitItems()
	{
		base.InitItems();

		// The plain count is written first and then wrapped in a color tag when one applies.
		m_txtCount.text = m_itemInfo.itemsGet[0].nValue+"";
		string sColorHTML = null;
		switch (m_itemInfo.itemsGet[0].eType)
		{
		case GameInventory.ItemType.Currency:
			switch ((GameInventory.Currency)m_itemInfo.itemsGet[0].nIndex)
			{
			case GameInventory.Currency.Real:
				sColorHTML = "#5cf0fe";
				break;
			case GameInventory.Currency.Virtual:
				sColorHTML = "#fde815";
				break;
			}
			break;
		case GameInventory.ItemType.Shuffle:
			sColorHTML = "#ffcd1d";
			break;
		case GameInventory.ItemType.Ticket:
			switch ((GameInventory.Ticket)m_itemInfo.itemsGet[0].nIndex)
			{
			case GameInventory.Ticket.Multiplayer:
				sColorHTML = "#ff9d11";
				break;
			}
			break;
		}
		if (sColorHTML != null)
		{
			m_txtCount.text = "<color=" + sColorHTML + ">" + m_txtCount.text + "</color>";
		}
	}
}
