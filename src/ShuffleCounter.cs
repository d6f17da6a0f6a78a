/*
 * Shuffle-currency counter that reads its value from the currency manager's nShuffleAmount and
 * follows onShuffleEvent. It subscribes in Awake and unsubscribes in OnDestroy, where it also
 * stops any header sound. Animation is handled by the base class's AnimateCurrency.
 */
using TMPro;
using UnityEngine;

public class ShuffleCounter : CurrencyCounter
{
    bool m_bHideAfterAnimation;

    #region UNITY_API
    protected override void Awake()
    {
        m_currencyMgr = GameSingleton.instance.currencyMgr;
        // Shows the current amount before subscribing, so the label is right even if no event ever
        // arrives.
        UpdateCurrency();
        m_currencyMgr.onShuffleEvent += this.OnCurrencyChanged;
    }
    protected override void OnDestroy()
    {
        if (m_currencyMgr != null)
        {
            m_currencyMgr.onShuffleEvent -= this.OnCurrencyChanged;
        }
        if (m_soundCurrencyToHeader != null)
        {
            m_soundCurrencyToHeader.Stop();
            m_soundCurrencyToHeader = null;
        }
    }
    #endregion //UNITY_API

    #region PROTECTED_INTERFACE_IMPLEMENTATION
    protected override GameEnums.MenuFxPrefab GetParticlePrefab() { return GameEnums.MenuFxPrefab.ShuffleCurrencyParticles; }
    protected override int GetCurrentValue() { return m_currencyMgr.nShuffleAmount; }

    protected override void OnCurrencyChanged(int startValue, int diff)
    {
        UpdateCurrency();

        // While inactive, the label is updated but no animation is queued.
        if (gameObject.activeInHierarchy)
        {
            m_currencyAnimations.Add(new System.Collections.Generic.KeyValuePair<int, int>(startValue, diff));
            // Starts the coroutine only when none is running; otherwise the new pair is appended
            // to the running queue.
            if (!m_bIsInAnimation)
            {
                StartCoroutine(AnimateCurrency());
            }
        }
    }
    #endregion //PROTECTED_INTERFACE_IMPLEMENTATION
}
