/*
 * Writes the given amount as text into every assigned label, so all copies of the coin count
 * match.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;

public class CardCoins : UIBehaviour
{
	[SerializeField]
	private TextMeshProUGUI[] m_amountTexts = null;

	// ===============================================================================
	public void Init(int amount)
	{
		for (int i = 0; i < m_amountTexts.Length; ++i)
		{
			m_amountTexts[i].text = amount.ToString();
		}
	}
}
