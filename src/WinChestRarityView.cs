/*
 * Shows the localized name of a chest rarity, using its key from GameParams; a missing label
 * leaves it unchanged.
 */
using UnityEngine;

using TMPro;

//----------------------------------------------------------------------------

public class WinChestRarityView : MonoBehaviour
{
	//	MEMBERS
	//--------------------
	[SerializeField] private	TextMeshProUGUI		m_nameLabel				= null;



	//	FUNCTIONS
	//--------------------
	public void SetChestRarity( GameInventory.Chest eChestRarity )
	{
		if ( m_nameLabel != null )
		{
			string		sLocalizationKey	= GameParams.localizationKeys.GetChestRarityLocalizedKey( eChestRarity );
			m_nameLabel.text				= lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString( sLocalizationKey );
		}
	}
}
