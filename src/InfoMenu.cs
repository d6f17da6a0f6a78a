/*
 * Popup that shows a title and a body text, each looked up from a localization key passed to Init.
 */
using UnityEngine;
using TMPro;

public class InfoMenu : GameMenu
{
	public TextMeshProUGUI m_titleText;

    public TextMeshProUGUI m_infoText;

    public void Init(string sTitleId, string sTextId)
    {
        lwLanguageManager langManager = m_pGame.langManager;
        m_titleText.text = langManager.GetString(sTitleId);
        m_infoText.text = langManager.GetString(sTextId);
    }
}
