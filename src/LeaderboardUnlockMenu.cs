/*
 * Leaderboard unlock popup. It re-sorts itself between the Popup and Overlay layers and saves when
 * the given MetaTutoStep's conditions pass. It then picks its message, OK button and warning by
 * Facebook login.
 */
using UnityEngine;

public class LeaderboardUnlockMenu : GameMenu
{
	[SerializeField]			lwLocalizedTextMP m_localizedText   = null;
	[SerializeField]			GameObject m_goOkButton             = null;
	[SerializeField]			GameObject m_goWarning              = null;
	// Localization
	[Header("Localization")]
	[SerializeField]			string m_unlockMessage              = null;
	[SerializeField]			string m_unlockMessageFacebook      = null;

	public override void Init(object param)
	{
		SelreniaTools.UpdateSortingName(gameObject, "Popup", "Overlay");

		GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
		MetaTutoStep step = (MetaTutoStep)param;
		if (game.tutoManager.ValidMetaTutoConditions(step))
		{
			game.Save(GameSave.Context.LeaderboardUnlockMenu);
		}

		// With a Facebook login it shows m_unlockMessage with the OK button. Otherwise it shows
		// m_unlockMessageFacebook with the warning and no OK button.
		if (game.IsLoggedInWithFacebook())
		{
			m_localizedText.SetTextId(m_unlockMessage);
			m_goOkButton.SetActive(true);
			m_goWarning.SetActive(false);
		}
		else
		{
			m_localizedText.SetTextId(m_unlockMessageFacebook);
			m_goOkButton.SetActive(false);
			m_goWarning.SetActive(true);
		}
	}
}
