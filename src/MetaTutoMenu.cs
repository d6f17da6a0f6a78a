/*
 * Runs a scripted tutorial sequence inside a menu. The outer class reads every MENU_STEP element
 * from an XML reader into an ordered list of MenuStep objects, and each call to Execute runs only
 * the current step, advancing when that step reports completion. A MenuStep holds the attributes
 * it parsed at construction. When executed, it either acts at once on the shared GameSingleton
 * (tooltips, finger hints, enabling inputs, tracking, popups) or polls a waiting condition,
 * returning false until that condition is met. Because a waiting step only succeeds on a later
 * call, the caller must keep calling Execute until it returns true. An abort flag owned by the
 * outer class is passed by reference into each step, and once set it makes the sequence move past
 * steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class MetaTutoMenu
{
    /// <summary>
    /// Action kinds a step can perform. Shuffle, Unlock and Animation have no case of their own in
    /// MenuStep.Execute and are handed to GameMenu.ExecuteTutoMenuStep.
    /// </summary>
    public enum MenuStepType
    {
        Tooltip,
        Finger,
        HideTooltip,
        WaitAction,
        Disable,
        Enable,
        Shuffle,
        Unlock,
        Animation,
        TrackingEvent,
        OpenPopup,
    };

    public class MenuStep
    {
        public MenuStepType eType { get { return m_eType; } }
        public string sParam { get { return m_sParam; } }

        /// <summary>
        /// Reads every option from the attributes of the current MENU_STEP element, with the second
        /// argument of each call as the fallback for a missing attribute. Every field is assigned
        /// here, so these fallbacks replace the field initializers below; for example, m_fBkgAlpha
        /// ends up -1, not 0.6.
        /// </summary>
        public MenuStep(lwXmlReader xr)
        {
            m_eType = xr.GetAttributeEnum("eType", MenuStepType.WaitAction);
            m_sParam = xr.GetAttribute("sParam");
            m_sTextId = xr.GetAttribute("sTextId");
            m_sTitleId = xr.GetAttribute("sTitleId");
            m_bShowFinger = xr.GetAttributeBool("bFinger", false);
            m_bShowTapText = xr.GetAttributeBool("bTapText", false);
            m_bTapToClose = xr.GetAttributeBool("bTapToClose", false);
            m_bSimulTap = xr.GetAttributeBool("bSimulTap", false);
            m_nTrackingStep = xr.GetAttributeInt("nStep", 0);
            m_sTrackingName = xr.GetAttribute("sName");
            m_fTimeDuration = xr.GetAttributeFloat("fDuration", 0f);
            m_bLockInputs = xr.GetAttributeBool("bLockInputs", false);
            m_bTooltipBlockInput = xr.GetAttributeBool("bTooltipBlockInput", true);
            m_bTooltipUseArrow = xr.GetAttributeBool("bTooltipUseArrow", true);
            m_bTooltipDuplicateTarget = xr.GetAttributeBool("bTooltipDuplicateTarget", false);
            m_eTooltipType = xr.GetAttributeEnum("eTooltipType", Tooltip.Type.Tutorial);
            // A value of -1 marks this and the two text sizes below as unset, because Execute only
            // applies them when they are 0 or more.
            m_fBkgAlpha = xr.GetAttributeFloat("fBkgAlpha", -1f);
            m_fMainTextSize = xr.GetAttributeFloat("fMainTextSize", -1f);
            m_fTitleTextSize = xr.GetAttributeFloat("fTitleTextSize", -1f);
            m_v2TooltipOffset.x = xr.GetAttributeFloat("fTooltipOffsetX", 0f);
            m_v2TooltipOffset.y = xr.GetAttributeFloat("fTooltipOffsetY", 0f);
            m_v2FingerPosCoef.x = xr.GetAttributeFloat("fFingerPosCoefX", 0.9f);
            m_v2FingerPosCoef.y = xr.GetAttributeFloat("fFingerPosCoefY", 0.5f);
            m_fAdditionalHeight = xr.GetAttributeFloat("fAdditionalHeight", 0f);
            m_eTooltipAlign = xr.GetAttributeEnum("eTooltipAlign", Tooltip.Alignment.Auto);
            m_fLeftShift = xr.GetAttributeFloat("fLeftShift", 0f);
            m_fRightShift = xr.GetAttributeFloat("fRightShift", 0f);
            m_sSortingLayer = xr.GetAttribute("SortingLayer", null);
            m_fLockInputsDuration = xr.GetAttributeFloat("LockInputsDuration", 0);
            m_nTargetCountForBounds = xr.GetAttributeInt("TargetBounds", 0);
        }

        /// <summary>
        /// Performs this step once against the given menu and returns true when the step is
        /// complete, so the owning sequence advances. Immediate actions return true on their first
        /// call, while WaitAction steps and steps delegated to the menu return whatever their
        /// condition or the menu reports. bAbortTuto may be set by the target lookup; tooltip
        /// display and waiting check it and return false without doing anything further.
        /// </summary>
        public bool Execute(GameMenu menu, ref bool bAbortTuto)
        {
            bool retVal = true;
            GameSingleton gameInstance = lwSingletonMonoBehaviour<GameSingleton>.instance;
            switch (m_eType)
            {
                case MenuStepType.Tooltip:
                case MenuStepType.Finger:
                    {
                        RectTransform[] rtListTarget = null;
                        // Four names map to fixed header and footer widgets. Any other name is
                        // resolved by the menu, which may also set bAbortTuto.
                        switch (m_sParam)
                        {
                            case "Collection":
                                {
                                    rtListTarget = new RectTransform[1];
                                    rtListTarget[0] = gameInstance.footMenu.rtCollectionButton;
                                    break;
                                }
                            case "Quests":
                                {
                                    rtListTarget = new RectTransform[1];
                                    rtListTarget[0] = gameInstance.footMenu.rtQuestsButton;
                                    break;
                                }
                            case "Profile":
                                {
                                    rtListTarget = new RectTransform[1];
                                    rtListTarget[0] = gameInstance.headMenu.skillGauge.GetComponent<RectTransform>();
                                    break;
                                }
                            case "Multi":
                                {
                                    rtListTarget = new RectTransform[1];
                                    rtListTarget[0] = gameInstance.footMenu.rtMultiButton;
                                    break;
                                }
                            default:
                                {
                                    rtListTarget = menu.GetRectTransformArrayFromParam(m_sParam, ref bAbortTuto);
                                    break;
                                }
                        }
                        // When aborted, no tooltip or finger is shown. The owning MetaTutoMenu
                        // still advances past this step, because it checks the abort flag as well
                        // as the return value.
                        if (bAbortTuto)
                        {
                            return false;
                        }

                        // Dimmer alpha used when the step has no fBkgAlpha of its own, i.e. the
                        // stored value is negative.
                        const float fDimmerAlpha = 0.6f;
                        bool bForceNoAdjustX = false;

                        // Finger steps ignore all text and tooltip options and only point at the
                        // targets through the filter-only tooltip.
                        if (m_eType == MenuStepType.Finger)
                        {
                            Tooltip tooltip = gameInstance.GetTooltip(Tooltip.Type.FilterOnly);
                            tooltip.ShowOnlyFinger(rtListTarget, 0.8f, 0.5f);
                        }
                        else if (m_bSimulTap)
                        {
                            // Simulated tap: instead of building a tooltip here, the first target
                            // that has a TooltippableBase among its children opens its own tooltip
                            // with the step's text overrides. Targets without one are skipped, and
                            // if none has one nothing is shown.
                            int targetCount = rtListTarget.Length;
                            for (int i = 0; i < targetCount; ++i)
                            {
                                RectTransform target = rtListTarget[i];
                                TooltippableBase tb = target.gameObject.GetComponentInChildren<TooltippableBase>();
                                if (tb != null)
                                {
                                    if (!string.IsNullOrEmpty(m_sTextId))
                                        tb.ForceDescriptionId(m_sTextId);
                                    if (!string.IsNullOrEmpty(m_sTitleId))
                                        tb.ForceTitleId(m_sTitleId);
                                    // The arrow, duplicate and offset settings are written after
                                    // SetParameters, so they are the last values set before
                                    // ShowTooltip.
                                    tb.SetParameters();
                                    tb.tooltip.m_parameters.bUseArrow = m_bTooltipUseArrow;
                                    tb.tooltip.m_parameters.duplicateTargets = m_bTooltipDuplicateTarget;
                                    tb.tooltip.m_parameters.v2TooltipOffset = m_v2TooltipOffset;
                                    tb.ShowTooltip();
                                    break; // use only the first one for simulation
                                }
                            }
                        }
                        else
                        {
                            // Without a text id only the dimming filter is wanted, so the
                            // FilterOnly tooltip is used whatever eTooltipType says.
                            Tooltip.Type eTooltipType = string.IsNullOrEmpty(m_sTextId) ? Tooltip.Type.FilterOnly : m_eTooltipType;
                            Tooltip tooltip = gameInstance.GetTooltip(eTooltipType);
                            if (tooltip.m_rtTooltip != null)
                                tooltip.m_rtTooltip.gameObject.SetActive(true);

                            // Targets are appended to the tooltip's existing target list; a null
                            // array from the menu lookup adds none.
                            if (rtListTarget != null)
                                tooltip.m_parameters.rtTargets.AddRange(rtListTarget);

                            // A missing id gives an empty string instead of a localization lookup.
                            tooltip.m_parameters.sText = string.IsNullOrEmpty(m_sTextId) ? string.Empty : gameInstance.langManager.GetString(m_sTextId);
                            tooltip.m_parameters.sTitle = string.IsNullOrEmpty(m_sTitleId) ? string.Empty : gameInstance.langManager.GetString(m_sTitleId);
                            tooltip.m_parameters.bInputPassedToTarget = true;
                            tooltip.m_parameters.bTapToClose = m_bTapToClose;
                            tooltip.m_parameters.eFingerType = m_bShowFinger ? Tooltip.FingerType.Right : Tooltip.FingerType.None;
                            tooltip.m_parameters.v2FingerPosition = m_v2FingerPosCoef;
                            // Example: with fBkgAlpha absent the stored value is -1, so the dimmer
                            // uses 0.6. With fBkgAlpha="0" the background is fully transparent,
                            // since 0 passes the >= 0 test.
                            tooltip.m_parameters.fBackgroundAlpha = m_fBkgAlpha >= 0 ? m_fBkgAlpha : fDimmerAlpha;
                            tooltip.m_parameters.bAdjustX = !bForceNoAdjustX;
                            tooltip.m_parameters.bForceTapToContinueText = m_bShowTapText;
                            tooltip.m_parameters.bUseInputBlocker = m_bTooltipBlockInput;
                            tooltip.m_parameters.bUseArrow = m_bTooltipUseArrow;
                            tooltip.m_parameters.v2TooltipOffset = m_v2TooltipOffset;
                            tooltip.m_parameters.eAlignment = m_eTooltipAlign;
                            tooltip.m_parameters.fTooltipSizeOffsetLeft = m_fLeftShift;
                            tooltip.m_parameters.fTooltipSizeOffsetRight = m_fRightShift;
                            tooltip.m_parameters.fAdditionalHeight = m_fAdditionalHeight;
                            tooltip.m_parameters.fLockInputsDuration = m_fLockInputsDuration;
                            tooltip.m_parameters.nTargetCountForBounds = m_nTargetCountForBounds;
                            tooltip.m_parameters.duplicateTargets = m_bTooltipDuplicateTarget;
                            // The sorting layer and both font sizes change only when the step
                            // specifies them; otherwise the tooltip keeps its current values.
                            if (!string.IsNullOrEmpty(m_sSortingLayer))
                                tooltip.canvas.sortingLayerName = m_sSortingLayer;

                            if (m_fMainTextSize >= 0)
                                tooltip.txtMain.fontSize = m_fMainTextSize;
                            if (m_fTitleTextSize >= 0)
                                tooltip.txtTitle.fontSize = m_fTitleTextSize;

                            tooltip.ShowWithoutThumbnail(null);
                        }
                    }
                    break;
                case MenuStepType.HideTooltip:
                    {
                        // Acts on whatever tooltip is currently shown. "All" closes it entirely,
                        // while any other parameter only deactivates its box GameObject. With no
                        // current tooltip the step does nothing but still completes.
                        Tooltip tooltip = gameInstance.GetCurrentTooltip();
                        if (tooltip != null)
                        {
                            if (m_sParam == "All")
                                tooltip.ForceClose();
                            else if (tooltip.m_rtTooltip != null)
                                tooltip.m_rtTooltip.gameObject.SetActive(false);
                        }
                    }
                    break;
                case MenuStepType.Disable:
                case MenuStepType.Enable:
                    {
                        // Enable passes true and Disable passes false to the chosen target. Names
                        // other than FooterHeader and Inputs go to the menu.
                        switch (m_sParam)
                        {
                            case "FooterHeader":
                                {
                                    gameInstance.SetHeaderFooterInteractable(m_eType == MenuStepType.Enable);
                                    break;
                                }
                            case "Inputs":
                                {
                                    gameInstance.SetEventSystemEnabled(m_eType == MenuStepType.Enable);
                                    break;
                                }
                            default:
                                {
                                    menu.SetEnableFromParam(m_sParam, m_eType == MenuStepType.Enable);
                                    break;
                                }
                        }
                    }
                    break;
                case MenuStepType.WaitAction:
                    {
                        // After an abort the wait is not evaluated, and the owner moves past the
                        // step through the abort flag.
                        if (bAbortTuto)
                        {
                            return false;
                        }

                        switch (m_sParam)
                        {
                            // Completes only on a call made during the frame the primary mouse
                            // button went down. With bLockInputs, the UI event system is switched
                            // off on each call while waiting, so the tap cannot reach UI controls,
                            // and it is switched back on when the tap arrives.
                            case "Tap":
                                {
                                    retVal = Input.GetMouseButtonDown(0);
                                    if (retVal)
                                    {
                                        if (m_bLockInputs)
                                        {
                                            gameInstance.SetEventSystemEnabled(true);
                                        }
                                    }
                                    else if (m_bLockInputs && gameInstance.IsEventSystemEnabled())
                                    {
                                        gameInstance.SetEventSystemEnabled(false);
                                    }
                                    break;
                                }
                            case "Time":
                                {
                                    // m_fTimer holds the start time, with 0 meaning not started,
                                    // and the first call only records it. Example: a first call at
                                    // Time.time 10 with fDuration 2 completes on the first later
                                    // call where Time.time exceeds 12. With bLockInputs, the event
                                    // system stays off for the whole wait.
                                    retVal = false;
                                    if (m_fTimer == 0f)
                                    {
                                        m_fTimer = Time.time;
                                        if (m_bLockInputs)
                                        {
                                            gameInstance.SetEventSystemEnabled(false);
                                        }
                                    }
                                    else if (Time.time - m_fTimer > m_fTimeDuration)
                                    {
                                        retVal = true;
                                        if (m_bLockInputs)
                                        {
                                            gameInstance.SetEventSystemEnabled(true);
                                        }
                                    }
                                    break;
                                }
                            case "CollectionButton":
                                {
                                    // m_fTimer is reused here as a three-state code: 0 means the
                                    // callback is not registered, 1 means waiting for a footer
                                    // button, and 2 means Collection was pushed. The callback
                                    // makes the footer non-interactable after any push, but only a
                                    // Collection push moves to state 2. The next call then
                                    // unregisters the same stored delegate, resets the code to 0
                                    // and completes.
                                    retVal = false;
                                    if (m_fTimer == 0f)
                                    {
                                        m_fTimer = 1f;
                                        m_btnFootMenuCbk = delegate (FootMenu.ToggleType eType)
                                        {
                                            if (eType == FootMenu.ToggleType.Collection)
                                            {
                                                m_fTimer = 2f;
                                            }
                                            gameInstance.footMenu.SetInteractable(false);
                                        };
                                        gameInstance.footMenu.AddOnButtonPushedCallback(m_btnFootMenuCbk);
                                    }
                                    else if (m_fTimer == 1f)
                                    {
                                        // Wait callback called, nothing to do here
                                    }
                                    else if (m_fTimer == 2f)
                                    {
                                        m_fTimer = 0f;
                                        gameInstance.footMenu.RemoveOnButtonPushedCallback(m_btnFootMenuCbk);
                                        retVal = true;
                                    }
                                    break;
                                }
                            case "QuestsPopup":
                                {
                                    // Each popup wait completes once that popup is not open in the
                                    // menu, which includes the case where it was never opened.
                                    retVal = menu.GetPopup<ObjectivesMenu>() == null;
                                    break;
                                }
                            case "QuestsUnlock":
                                {
                                    retVal = menu.GetPopup<QuestsUnlockMenu>() == null;
                                    break;
                                }
                            case "Perks":
                                {
                                    retVal = menu.GetPopup<ProfileMenu>() == null;
                                    break;
                                }
                            case "SkillGauge":
                                {
                                    retVal = !gameInstance.headMenu.skillGauge.bIsInAnimation;
                                    break;
                                }
                            case "TooltipClosed":
                                {
                                    retVal = !gameInstance.HasTooltip();
                                    break;
                                }
                            case "TH_Unlock":
                                {
                                    // Check if the TH menu is opened
                                    GameMenu topMenu = gameInstance.context.currentMenu;
                                    // Completes when there is no current menu or the current menu
                                    // has no popups open.
                                    retVal = topMenu == null || topMenu.nPopupCount == 0;
                                    break;
                                }
                            default:
                                {
                                    // Wait names not listed above are answered by the menu.
                                    retVal = menu.GetWaitingStateFromParam(m_sParam);
                                    break;
                                }
                        }
                    }
                    break;
                case MenuStepType.TrackingEvent:
                    {
                        // nStep falls back to 0, which means no event is sent.
                        if (m_nTrackingStep != 0)
                        {
                            gameInstance.tracking.EventFunnel(m_nTrackingStep, m_sTrackingName);
                        }
                        break;
                    }
                case MenuStepType.OpenPopup:
                    {
                        switch (m_sParam)
                        {
                            case "Perks":
                                {
                                    // Opens the profile on its Perks tab in the current top menu,
                                    // but only if no ProfileMenu popup is already open there. The
                                    // button sound plays either way.
                                    GameMenu topMenu = gameInstance.context.currentMenu;
                                    gameInstance.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
                                    if (topMenu.GetPopup<ProfileMenu>() == null)
                                        topMenu.OpenPopup<ProfileMenu>(GameEnums.MenuPrefab.ProfileMenu, (profileMenu) => { profileMenu.Init(ProfileMenu.Tab.Perks, new SkillRankMenu.StartAnimationData(10)); }, "Popup");
                                    break;
                                }
                            default:
                                {
                                    // Any other parameter must name a MenuPrefab value, and Count
                                    // is the fallback for text that does not parse, in which case
                                    // nothing is queued. A parsed popup is queued with
                                    // Launch-state show conditions, and DisplayNextPopup is called
                                    // right away.
                                    GameEnums.MenuPrefab ePopup = lwParseTools.ParseEnumSafe(m_sParam, GameEnums.MenuPrefab.Count);
                                    if (ePopup != GameEnums.MenuPrefab.Count)
                                    {
                                        PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions(GameState.StateMask.Launch, 0);
                                        gameInstance.popupManager.AddPopupToQueue(ePopup, null, showConditions);
                                        gameInstance.popupManager.DisplayNextPopup();
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                default:
                    {
                        // Shuffle, Unlock and Animation end up here, and the menu's answer decides
                        // whether the step is done.
                        retVal = menu.ExecuteTutoMenuStep(m_eType, m_sParam);
                        break;
                    }
            }
            return retVal;
        }

        // Param
        private MenuStepType m_eType = MenuStepType.Tooltip;
        private string m_sParam = null;
        private string m_sTextId = null;
        private string m_sTitleId = null;
        private float m_fBkgAlpha = 0.6f;
        private float m_fMainTextSize = -1f;
        private float m_fTitleTextSize = -1f;
        private bool m_bShowFinger = false;
        private bool m_bShowTapText = false;
        private bool m_bTapToClose = false;
        /// <summary>
        /// When set, Tooltip steps let the target's own TooltippableBase show its tooltip instead
        /// of configuring the shared one.
        /// </summary>
        private bool m_bSimulTap = false;
        private bool m_bTooltipBlockInput = true;
        private bool m_bTooltipUseArrow = true;
        private Tooltip.Type m_eTooltipType = Tooltip.Type.Tutorial;
        private Vector2 m_v2TooltipOffset = Vector2.zero;
        private Vector2 m_v2FingerPosCoef = new Vector2(0.9f, 0.5f);
        private int m_nTrackingStep = 0;
        private string m_sTrackingName = null;
        private float m_fTimeDuration = 0f;
        private float m_fAdditionalHeight = 0f;
        /// <summary>
        /// Only read by the Tap and Time waits, where it keeps the UI event system off until the
        /// wait ends.
        /// </summary>
        private bool m_bLockInputs = false;
        private bool m_bTooltipDuplicateTarget = false;
        private Tooltip.Alignment m_eTooltipAlign = Tooltip.Alignment.Auto;
        private float m_fLeftShift = 0f;
        private float m_fRightShift = 0f;
        private string m_sSortingLayer = null;
        private float m_fLockInputsDuration = 0f;
        private int m_nTargetCountForBounds = 0;

        // Runtime values
        private float m_fTimer;
        /// <summary>
        /// Footer callback registered by the CollectionButton wait, kept so that
        /// RemoveOnButtonPushedCallback receives the same instance that was added. m_fTimer above
        /// doubles as the start time for Time waits and as the state code for CollectionButton
        /// waits.
        /// </summary>
        private FootMenu.OnButtonPushed m_btnFootMenuCbk;
    }
    /// <summary>
    /// Steps in XML order. m_nCurrentStep indexes the one to run next and equals the list count
    /// once all are done.
    /// </summary>
    private List<MenuStep> m_steps = new List<MenuStep>();
    private int m_nCurrentStep;
    /// <summary>
    /// Set by steps through their ref parameter. Once true, each later Execute call moves on one
    /// step whatever that step returns.
    /// </summary>
    private bool m_bAbortTuto;

    /// <summary>
    /// Consumes the reader to its end, turning each MENU_STEP element into a step in document order
    /// and ignoring elements with any other name.
    /// </summary>
    public MetaTutoMenu(lwXmlReader xr)
    {
        m_nCurrentStep = 0;
        while (xr.Read())
        {
            if (xr.IsNodeElement())
            {
                switch (xr.Name)
                {
                    case "MENU_STEP":
                        {
                            m_steps.Add(new MenuStep(xr));
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Moves back to the first step so the sequence starts again from the beginning.
    /// </summary>
    public void Reset()
    {
        m_nCurrentStep = 0;
    }

    /// <summary>
    /// Runs at most one step per call and advances when that step completes or the abort flag is
    /// set; returns true once past the last step. Example: with three steps, a Tooltip step
    /// advances on its first call, a Tap wait keeps the index at 1 until a tap, and the call that
    /// finishes the third step returns true. An empty list returns true immediately.
    /// </summary>
    public bool Execute(GameMenu menu)
    {
        if (m_nCurrentStep < m_steps.Count)
        {
            MenuStep crtStep = m_steps[m_nCurrentStep];
            if (crtStep.Execute(menu, ref m_bAbortTuto) || m_bAbortTuto)
            {
                ++m_nCurrentStep;
            }
        }

        return m_nCurrentStep >= m_steps.Count;
    }
}
