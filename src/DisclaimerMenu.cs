/*
 * Disclaimer popup whose close button stays disabled until the player toggles acceptance; one flag
 * drives both the accepted marker and the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisclaimerMenu : GameMenu
{
    public GameObject m_goAccepted;
    private bool m_bAccepted;

    protected override void Awake()
    {
        base.Awake();
        UpdateButtons();
    }

    public void OnToggleAccept()
    {
        m_bAccepted = !m_bAccepted;
        UpdateButtons();
    }

    public void OnButtonLink()
    {
        // Opens a web page whose path ends with the current language culture.
        Application.OpenURL("http://app2.studio.example/selrenia/zoozle-playtest-disclaimer/" + m_pGame.langManager.currentLanguage.m_sLanguageCulture);
    }

    private void UpdateButtons()
    {
        m_goAccepted.SetActive(m_bAccepted);
        m_btnClose.interactable = m_bAccepted;
    }
}
