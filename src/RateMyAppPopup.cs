/*
 * Rating prompt popup. The rate and don't-rate buttons both mark the app as rated. Rate-later
 * postpones the prompt by a fixed game period.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Menu/Rate My App !")]
public class RateMyAppPopup : GameMenu
{
    [HeaderAttribute("Rate My App")]
    [SerializeField] private Button m_rateButton = null;
    [SerializeField] private Button m_dontRateButton = null;
    [SerializeField] private Button m_rateLaterButton = null;

    protected override void Awake()
    {
        base.Awake();

        m_rateButton.onClick.AddListener(OnRateRequested);
        m_dontRateButton.onClick.AddListener(OnDontRateRequested);
        m_rateLaterButton.onClick.AddListener(OnRateLaterRequested);

        // Existing close listeners are removed, so closing the popup counts as rate later.
        m_btnClose.onClick.RemoveAllListeners();
        m_btnClose.onClick.AddListener(OnRateLaterRequested);
    }

    private void OnRateRequested()
    {
        SelreniaTools.OpenRatingURL();
        GameSingleton.instance.save.OnPlayerRatesApplication();

        ClosePopup();
    }

    private void OnDontRateRequested()
    {
        GameSingleton.instance.save.OnPlayerRatesApplication();

        ClosePopup();
    }

    private void OnRateLaterRequested()
    {
        GameSingleton.instance.save.OnPlayerPostponeApplicationRating(GameParams.RATE_MY_APP_POPUP_GAME_PERIODICTY);

        ClosePopup();
    }
}
