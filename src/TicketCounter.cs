/*
 * Multiplayer-ticket counter that reads its value from nMultiplayerTicketAmount and follows
 * onMultiPlayerTicketEvent. It is shown and hidden through the animator's Visible bool, remembered
 * in m_bShow. When tickets change while the counter is hidden, it is shown in shop mode for the
 * animation and flagged so that a later UpdateCurrency call hides it again. OnCurrencyChanged
 * briefly clears that flag so the hide is not triggered while earlier animations are still queued.
 */
using UnityEngine;

public class TicketCounter : CurrencyCounter
{
    #region CONSTS
    #endregion //CONSTS

    #region EMBEDDED_TYPES
    #endregion //EMBEDDED_TYPES

    #region INNER_TYPES
    #endregion //INNER_TYPES

    #region FIELDS
    [SerializeField]
    Animator m_animator;

    /// <summary>
    /// Reapplied in OnEnable, as ShowCounter skips the animator while the object is inactive.
    /// </summary>
    bool m_bShow;
    /// <summary>
    /// When set, the next UpdateCurrency hides the counter and clears the flag.
    /// </summary>
    bool m_bHideAfterAnimation;

    GameInventory m_gameInventory;


    #endregion //FIELDS

    #region ACCESSORS
    #endregion //ACCESSORS

    #region PUBLIC_INTERFACE
    public void ShowCounter(bool bShow, bool bShop = false)
    {
        m_bShow = bShow;

        // The Shop bool is only applied while active and is not remembered.
        if(gameObject.activeInHierarchy)
        {
            m_animator.SetBool("Visible", m_bShow);
            m_animator.SetBool("Shop", bShop);
        }
    }
    #endregion //PUBLIC_INTERFACE

    #region UNITY_API
    private void OnEnable()
    {
        m_animator.SetBool("Visible", m_bShow);
    }

    #endregion //UNITY_API

    #region CLASS_PARENT_INTERFACE_IMPLEMENTATION
    protected override void Awake()
    {
        m_currencyMgr = GameSingleton.instance.currencyMgr;
        UpdateCurrency();
        m_currencyMgr.onMultiPlayerTicketEvent += this.OnCurrencyChanged;
    }

    protected override void OnDestroy()
    {
        if (m_currencyMgr != null)
        {
            m_currencyMgr.onMultiPlayerTicketEvent -= this.OnCurrencyChanged;
        }
        if (m_soundCurrencyToHeader != null)
        {
            m_soundCurrencyToHeader.Stop();
            m_soundCurrencyToHeader = null;
        }
    }

    #endregion //CLASS_PARENT_INTERFACE_IMPLEMENTATION

    #region PROTECTED_INTERFACE_IMPLEMENTATION
    protected override GameEnums.MenuFxPrefab GetParticlePrefab()
    {
        return GameEnums.MenuFxPrefab.TicketCurrencyParticles;
    }

    protected override int GetCurrentValue()
    {
        return m_currencyMgr.nMultiplayerTicketAmount;
    }

    protected override void OnCurrencyChanged(int startValue, int diff)
    {
        // Inactive: only the label updates, and a pending hide is carried out.
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning(gameObject.name + " is inactive -> there will be no currency animation");
            UpdateCurrency();
            return;
        }

        // Runs before the flag is set below, so a pending hide from an earlier, finished show happens
        // here; while earlier gains are still animating the hide stays pending.
        bool bKeepHide = m_bHideAfterAnimation && m_currencyAnimations.Count > 0;
        // E.g. flag set with one entry queued: the flag is cleared, UpdateCurrency only updates
        // the text, then the flag is restored; with an empty queue the flag stays, and the counter
        // hides here.
        m_bHideAfterAnimation &= !bKeepHide;
        UpdateCurrency();
        m_bHideAfterAnimation |= bKeepHide;

        m_currencyAnimations.Add(new System.Collections.Generic.KeyValuePair<int, int>(startValue, diff));
        // Only the first entry starts the coroutine; if the counter was hidden, it is shown in
        // shop mode and marked to hide again.
        if (m_currencyAnimations.Count == 1)
        {
            if (!m_bShow)
            {
                ShowCounter(true, true);
                m_bHideAfterAnimation = true;
            }
            StartCoroutine(AnimateCurrency());
        }
    }

    /// <summary>
    /// Hides the counter after the base update whenever a hide is pending.
    /// </summary>
    protected override void UpdateCurrency()
    {
        base.UpdateCurrency();

        if(m_bHideAfterAnimation)
        {
            ShowCounter(false, false);
            m_bHideAfterAnimation = false;
        }
    }
    #endregion //PROTECTED_INTERFACE_IMPLEMENTATION

    #region PRIVATE_METHODS
    #endregion //PRIVATE_METHODS

    #region CALLBACKS
    #endregion //CALLBACKS
}
