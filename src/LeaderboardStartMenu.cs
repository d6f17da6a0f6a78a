/*
 * Popup that, when given a non-empty text id, replaces its info label with the localized string;
 * otherwise the label keeps its prefab text.
 */
using UnityEngine;

public class LeaderboardStartMenu : GameMenu
{
	[SerializeField]                TMPro.TextMeshProUGUI	m_txtInfo		= null;


	public override void Init(object param)
	{
		Init((string)param);
	}

	void Init(string sInfoTextId)
	{
        if (!string.IsNullOrEmpty(sInfoTextId))
        {
            m_txtInfo.text = m_pGame.langManager.GetString(sInfoTextId);
        }
    }
}
