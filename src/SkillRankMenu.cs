/*
 * Shows the player's skill rank as a vertical ladder of rank items, with a slider for progress, a
 * header listing the current rank's perks, and a scroll view that follows the slider. Awake builds
 * one item per rank and sizes the slider to the ladder. OnEnable applies the starting points and,
 * when StartAnimationData was given, animates toward the current skill. Each skill update restarts
 * MoveTowardsCurrentRank, which moves the shown points every frame through ApplyRank and opens a
 * congratulation popup on rank-up. A one-off perk tutorial runs while perks are unlocked but not
 * yet seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Menus/Profile Menu/Skill Rank")]
public class SkillRankMenu : ProfileMenuChild
{
    [Serializable]
    private class SumUpTextArray : lwEnumArray<SkillRankConfig.PerkActionType, TextMeshProUGUI>
    {
    }

    [Serializable]
    private class SumUpLocalizationKeyArray : lwEnumArray<SkillRankConfig.PerkActionType, string>
    {
    }

    /// <summary>
    /// Handed in through SetUserData; startValue is the point count the display starts from before
    /// it animates to the current skill.
    /// </summary>
    internal class StartAnimationData
    {
        internal readonly int startValue;

        internal StartAnimationData(int a_startValue)
        {
            this.startValue = a_startValue;
        }
    }

    [SerializeField]
    private VerticalLayoutGroup m_headerLayout;

    [SerializeField]
    private lwScrollRect m_scrollRect;

    [SerializeField]
    private GameObject m_rankItemPrefab;

    [SerializeField]
    private LayoutGroup m_rankItemsParentLayout;

    [SerializeField]
    private Slider m_skillSlider;

    [SerializeField]
    private GameObject m_congratulationFxPrefab;

    [SerializeField]
    private SkillRankMenu.SumUpTextArray m_sumUpTexts;

    [SerializeField]
    private SkillRankMenu.SumUpLocalizationKeyArray m_sumpUpLocalizationKeys;

    /// <summary>
    /// Points per second for MoveTowardsCurrentRank; zero or less jumps straight to the final
    /// value. OnEnable halves it whenever the perk tutorial starts.
    /// </summary>
    [SerializeField]
    private float m_updateRoutineSpeed;

    /// <summary>
    /// Above this many points, ApplyRank makes the rank list's top padding grow toward
    /// m_paddingTopMaxValue as the points near the current rank's maximum.
    /// </summary>
    [SerializeField]
    private int m_paddingTopStartPoints;

    [SerializeField]
    private int m_paddingTopMaxValue;

    [SerializeField]
    [Header("Localization")]
    private string m_tutoPerkDescription;

    [SerializeField]
    private string m_tutoPerkTitle;

    /// <summary>
    /// OnEnable clears it after use, so each SetUserData call produces at most one start animation.
    /// </summary>
    private SkillRankMenu.StartAnimationData m_startAnimationData;

    private RectTransform m_headerTransform;

    /// <summary>
    /// The header padding captured in Awake, which ApplyRank restores after zeroing it when no perk
    /// text is visible.
    /// </summary>
    private RectOffset m_headerLayoutRectOffset;

    private RectTransform m_scrollRectTransform;

    private CanvasLayoutSelfController m_headerLayoutController;

    private RectTransform m_sliderTransform;

    private SkillRankItem[] m_rankItems;

    /// <summary>
    /// Height of one rank item, read from the prefab's rect; every item comes from the same prefab.
    /// </summary>
    private float m_rankItemHeight;

    /// <summary>
    /// Handle of the running MoveTowardsCurrentRank; PerkTutoRoutine waits until it is null.
    /// </summary>
    private Coroutine m_skillUpdateRoutine;

    /// <summary>
    /// The point count on screen, kept as a float so MoveTowards can advance it by small per-frame
    /// steps.
    /// </summary>
    private float m_currentSkillPointsInRoutine;

    private CongratsPerksPopup m_congratulationFxPopup;

    public override void SetUserData(object userdata)
    {
        if (userdata != null)
        {
            // A non-null userdata of any other type makes this cast throw InvalidCastException.
            this.m_startAnimationData = (SkillRankMenu.StartAnimationData)userdata;
        }
        else
        {
            this.m_startAnimationData = null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.m_headerTransform = this.m_headerLayout.GetComponent<RectTransform>();
        this.m_scrollRectTransform = this.m_scrollRect.GetComponent<RectTransform>();
        // Added at runtime and destroyed in OnDestroy; it calls OnHeaderResized so the scroll view
        // stays below the header.
        this.m_headerLayoutController = this.m_headerLayout.gameObject.AddComponent<CanvasLayoutSelfController>();
        this.m_headerLayoutController.AddLayoutReadyCallback(new CanvasLayoutSelfController.OnLayoutReadyDelegate(this.OnHeaderResized));
        this.m_headerLayoutRectOffset = this.m_headerLayout.padding;
        // The rank list stays inactive until OnEnable turns it on.
        this.m_rankItemsParentLayout.gameObject.SetActive(false);
        int nRankCount = GameSingleton.instance.skillRankManager.nRankCount;
        this.m_rankItems = new SkillRankItem[nRankCount];
        // Items are created from the highest rank down, so the highest rank comes first in the
        // layout, while m_rankItems[i] still holds rank i.
        for (int i = nRankCount - 1; i >= 0; i--)
        {
            GameObject itemObject = UnityEngine.Object.Instantiate<GameObject>(this.m_rankItemPrefab);
            RectTransform itemTransform = itemObject.GetComponent<RectTransform>();
            Vector2 size = itemTransform.rect.size;
            itemTransform.SetParent(this.m_rankItemsParentLayout.transform, false);
            SkillRankItem rankItem = itemObject.GetComponent<SkillRankItem>();
            rankItem.Init(i);
            // Fixed min and preferred sizes equal to the prefab size keep the layout group from
            // resizing the items.
            LayoutElement layoutElement = itemObject.AddComponent<LayoutElement>();
            layoutElement.minWidth = size.x;
            layoutElement.minHeight = size.y;
            layoutElement.preferredWidth = size.x;
            layoutElement.preferredHeight = size.y;
            this.m_rankItemHeight = size.y;
            this.m_rankItems[i] = rankItem;
        }
        this.m_sliderTransform = this.m_skillSlider.GetComponent<RectTransform>();
        // The slider's length equals the whole ladder's height (10 ranks of 120 units gives 1200),
        // so slider values 0 to 1 span every rank. Its parent is then given the same height.
        this.m_sliderTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.m_rankItemHeight * (float)nRankCount);
        RectTransform sliderParent = this.m_sliderTransform.parent as RectTransform;
        sliderParent.sizeDelta = new Vector2(sliderParent.sizeDelta.x, this.m_sliderTransform.sizeDelta.y);
    }

    protected override void OnDestroy()
    {
        UnityEngine.Object.Destroy(this.m_headerLayoutController);
        this.m_headerLayoutController = null;
        base.OnDestroy();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GameSingleton instance = GameSingleton.instance;
        // Subscribed here and unsubscribed in OnDisable, so updates are handled only while the
        // menu is enabled.
        instance.skillRankManager.onSkillPointsUpdatedEvent += new SkillRankManager.OnSkillPointsUpdated(this.OnSkillPointsUpdated);
        this.m_rankItemsParentLayout.gameObject.SetActive(true);
        int startPoints = (this.m_startAnimationData == null) ? instance.skillRankManager.GetCurrentSkill() : this.m_startAnimationData.startValue;
        this.m_currentSkillPointsInRoutine = (float)startPoints;
        this.ApplyRank(startPoints);
        for (int i = 0; i < this.m_rankItems.Length; i++)
        {
            this.m_rankItems[i].StartAnimations();
        }
        if (this.m_startAnimationData != null)
        {
            // Starts the animation as if the points had just changed from startValue to the
            // current skill.
            this.OnSkillPointsUpdated(this.m_startAnimationData.startValue, instance.skillRankManager.GetCurrentSkill());
            this.m_startAnimationData = null;
        }
        if (instance.tutoManager.bTutoOn && instance.tutoManager.bPerksUnlocked && !instance.tutoManager.bPerksSeen)
        {
            // The halved speed is kept in the serialized field, so it stays halved for later
            // updates.
            this.m_updateRoutineSpeed *= 0.5f;
            base.StartCoroutine(this.PerkTutoRoutine());
        }
    }

    protected override void OnDisable()
    {
        // The close callback is removed first so closing the popup does not call back into this
        // menu.
        if (this.m_congratulationFxPopup != null && this.m_congratulationFxPopup.isActiveAndEnabled)
        {
            this.m_congratulationFxPopup.SetCloseCallback(null);
            this.m_congratulationFxPopup.ClosePopup(true);
            this.m_congratulationFxPopup = null;
        }
        // The IsInstanceValid check keeps the unsubscribe from touching a singleton that is no
        // longer valid.
        if (GameSingleton.IsInstanceValid() && GameSingleton.instance.skillRankManager != null)
        {
            GameSingleton.instance.skillRankManager.onSkillPointsUpdatedEvent -= new SkillRankManager.OnSkillPointsUpdated(this.OnSkillPointsUpdated);
        }
        // Unity stops this object's coroutines when it is disabled, so only the handle needs
        // clearing.
        this.m_skillUpdateRoutine = null;
        base.OnDisable();
    }

    /// <summary>
    /// Both arguments are ignored, because the coroutine reads the current skill itself. Stopping
    /// the previous run keeps a single animation, and the new one continues from
    /// m_currentSkillPointsInRoutine.
    /// </summary>
    private void OnSkillPointsUpdated(int oldSkillPoints, int newSkillPoints)
    {
        if (this.m_skillUpdateRoutine != null)
        {
            base.StopCoroutine(this.m_skillUpdateRoutine);
            this.m_skillUpdateRoutine = null;
        }
        this.m_skillUpdateRoutine = base.StartCoroutine(this.MoveTowardsCurrentRank());
    }

    private void ApplyRank(int currentPoints)
    {
        GameSingleton instance = GameSingleton.instance;
        int rankIndex = instance.skillRankManager.GetRankIndex(currentPoints);
        int minPoints;
        int maxPoints;
        instance.skillRankManager.GetRankRange(rankIndex, out minPoints, out maxPoints);
        // Raising the points to the rank's minimum keeps the padding and progress math from
        // starting below the current rank.
        currentPoints = Mathf.Max(currentPoints, minPoints);
        SkillRankConfig.PerkActionType[] perkTypes = (SkillRankConfig.PerkActionType[])Enum.GetValues(typeof(SkillRankConfig.PerkActionType));
        for (int i = 0; i < perkTypes.Length; i++)
        {
            int perkTypeValue = instance.skillRankManager.GetPerkTypeValue(perkTypes[i], rankIndex);
            string sumUpText = instance.langManager.GetString(this.m_sumpUpLocalizationKeys[perkTypes[i]]);
            // Only perks whose value at this rank is above zero show their summary line.
            this.m_sumUpTexts[perkTypes[i]].gameObject.SetActive(perkTypeValue > 0);
            string valueText;
            if (perkTypes[i] == SkillRankConfig.PerkActionType.BonusTimePerChestOpening)
            {
                // The chest-opening bonus is multiplied by 60 and formatted as a duration. Every
                // other perk shows its raw number in place of %VALUE%.
                valueText = instance.langManager.GetTime((uint)(perkTypeValue * 60), GameParams.localizationKeys.timeUnitLongTexts, " ", null);
            }
            else
            {
                valueText = perkTypeValue.ToString();
            }
            sumUpText = sumUpText.Replace("%VALUE%", valueText);
            this.m_sumUpTexts[perkTypes[i]].text = sumUpText;
        }
        int activeIndex;
        // The loop stops at the first visible summary text. If it runs to the end, none are
        // visible and the header padding is removed.
        for (activeIndex = 0; activeIndex < this.m_sumUpTexts.nLength && !this.m_sumUpTexts[activeIndex].gameObject.activeSelf; activeIndex++)
        {
        }
        if (activeIndex == this.m_sumUpTexts.nLength)
        {
            this.m_headerLayout.padding = new RectOffset(0, 0, 0, 0);
        }
        else
        {
            this.m_headerLayout.padding = this.m_headerLayoutRectOffset;
        }
        if (currentPoints > this.m_paddingTopStartPoints)
        {
            // Example: start at 100 points, rank maximum 300, current 200 and padding maximum 50
            // give ratio 0.5 and a top padding of 25.
            float paddingRatio = (float)(currentPoints - this.m_paddingTopStartPoints) / (float)(maxPoints - this.m_paddingTopStartPoints);
            this.m_rankItemsParentLayout.padding.top = Mathf.RoundToInt(paddingRatio * (float)this.m_paddingTopMaxValue);
        }
        else
        {
            this.m_rankItemsParentLayout.padding.top = 0;
        }
        // Applying the layout now makes the item positions reflect the new padding in this frame.
        this.m_rankItemsParentLayout.SetLayoutVertical();
        // Example: with 5 ranks, rank 2 and half its range done, the slider value is 0.2 × (2 +
        // 0.5) = 0.5.
        float rankProgress = Mathf.Clamp01((float)(currentPoints - minPoints) / (float)(maxPoints - minPoints));
        float rankStep = 1f / (float)this.m_rankItems.Length;
        this.m_skillSlider.value = rankStep * ((float)rankIndex + rankProgress);
        // The slider moves down by the same padding, so it stays lined up with the items.
        this.m_sliderTransform.anchoredPosition = new Vector2(0f, (float)(-(float)this.m_rankItemsParentLayout.padding.top));
        for (int j = 0; j < this.m_rankItems.Length; j++)
        {
            this.m_rankItems[j].isCurrent = (j == rankIndex);
            this.m_rankItems[j].isNext = (j == rankIndex + 1);
            this.m_rankItems[j].isActive = (j <= rankIndex);
        }
        // Keeps the scroll view following the slider's current point.
        this.m_scrollRect.verticalNormalizedPosition = this.GetViewportPositionFromSliderPosition(this.m_skillSlider.value);
    }

    /// <summary>
    /// Turns a slider fraction into a scroll position that centres that point in the viewport,
    /// clamped to 0–1. Example: content 1200, viewport 400 and slider 0.5 give y 600 and (600 −
    /// 200) / 800 = 0.5.
    /// </summary>
    private float GetViewportPositionFromSliderPosition(float sliderPosition)
    {
        float height = this.m_scrollRect.content.rect.height;
        float height2 = this.m_scrollRect.viewport.rect.height;
        float y = sliderPosition * height;
        return Mathf.Clamp01((y - height2 * 0.5f) / (height - height2));
    }

    private void OnHeaderResized(bool isVertical)
    {
        if (isVertical)
        {
            // A negative offsetMax.y equal to the header height puts the scroll rect's top edge
            // just below the header.
            this.m_scrollRectTransform.offsetMax = new Vector2(this.m_scrollRectTransform.offsetMax.x, -this.m_headerTransform.rect.size.y);
        }
    }

    private IEnumerator MoveTowardsCurrentRank()
    {
        GameSingleton pGame = GameSingleton.instance;
        // Any congratulation popup still open from an earlier update is closed before the new
        // animation starts.
        if (this.m_congratulationFxPopup != null)
        {
            this.m_congratulationFxPopup.SetCloseCallback(null);
            this.m_congratulationFxPopup.ClosePopup(true);
            this.m_congratulationFxPopup = null;
        }
        int currentSkillPoints = pGame.skillRankManager.GetCurrentSkill();
        // The rank shown when the animation starts, compared afterwards to detect a rank-up.
        int currentRankIndexInRoutine = pGame.skillRankManager.GetRankIndex(Mathf.RoundToInt(this.m_currentSkillPointsInRoutine));
        if (this.m_updateRoutineSpeed > 0f)
        {
            // Exact float equality ends the loop because MoveTowards lands exactly on its target.
            while (this.m_currentSkillPointsInRoutine != currentSkillPoints)
            {
                this.m_currentSkillPointsInRoutine = Mathf.MoveTowards(this.m_currentSkillPointsInRoutine, (float)currentSkillPoints, this.m_updateRoutineSpeed * Time.deltaTime);
                this.ApplyRank(Mathf.RoundToInt(this.m_currentSkillPointsInRoutine));
                yield return null;
            }
        }
        // Settling on the exact value here also covers the case where the speed is zero or less
        // and the loop was skipped.
        this.m_currentSkillPointsInRoutine = (float)currentSkillPoints;
        this.ApplyRank(currentSkillPoints);
        int currentRankIndex = pGame.skillRankManager.GetRankIndex(currentSkillPoints);
        // Only a rank gain opens the popup; a drop does not.
        if (currentRankIndexInRoutine < currentRankIndex)
        {
            pGame.context.currentMenu.OpenPopup<CongratsPerksPopup>(this.m_congratulationFxPrefab, delegate(CongratsPerksPopup menu)
            {
                this.m_congratulationFxPopup = menu;
                this.m_congratulationFxPopup.Init(this.m_rankItemPrefab, currentRankIndex);
                // Clearing the reference on close lets PerkTutoRoutine and OnDisable see that the
                // popup is gone.
                this.m_congratulationFxPopup.SetCloseCallback(delegate
                {
                    this.m_congratulationFxPopup = null;
                });
            }, "Popup");
        }
        this.m_skillUpdateRoutine = null;
        yield break;
    }

    /// <summary>
    /// Runs once per tutorial. It waits for the rank animation, blocks input for a second, waits
    /// for any congratulation popup, then highlights the current rank item and the slider with a
    /// tap-to-close tooltip. After restoring the layout it points a filter tooltip at the profile
    /// menu's close button and marks the perks as seen.
    /// </summary>
    private IEnumerator PerkTutoRoutine()
    {
        while (this.m_skillUpdateRoutine != null)
        {
            yield return null;
        }
        GameSingleton pGame = GameSingleton.instance;
        pGame.SetEventSystemEnabled(false);
        yield return new WaitForSeconds(1f);
        pGame.SetEventSystemEnabled(true);
        while (this.m_congratulationFxPopup != null)
        {
            yield return null;
        }
        int nCurrentSkillPoints = pGame.skillRankManager.GetCurrentSkill();
        int nCurrentRankIndex = pGame.skillRankManager.GetRankIndex(nCurrentSkillPoints);
        // Layout components are switched off so the item can be lifted out of the list without the
        // list reflowing. Under the menu root, the tooltip can highlight the item on its own.
        base.GetComponentInChildren<VerticalLayoutGroup>().enabled = false;
        base.GetComponentInChildren<ContentSizeFitter>().enabled = false;
        base.GetComponentInChildren<TextOptimizer>().enabled = false;
        Transform trItem = this.m_rankItems[nCurrentRankIndex].transform;
        Transform trOldParent = trItem.parent;
        int nSiblingIndex = trItem.GetSiblingIndex();
        trItem.SetParent(base.transform);
        Tooltip tt = pGame.GetTooltip(Tooltip.Type.Tutorial);
        tt.m_parameters.rtTargets.Add(trItem.GetComponent<RectTransform>());
        tt.m_parameters.rtTargets.Add(this.m_sliderTransform);
        tt.m_parameters.sText = pGame.langManager.GetString(this.m_tutoPerkDescription);
        tt.m_parameters.sTitle = pGame.langManager.GetString(this.m_tutoPerkTitle);
        tt.m_parameters.fBackgroundAlpha = 0.5f;
        tt.m_parameters.bTapToClose = true;
        tt.m_parameters.eFingerType = Tooltip.FingerType.None;
        tt.m_parameters.nTargetCountForBounds = 1;
        tt.ShowWithoutThumbnail(null);
        while (pGame.IsTooltipVisible())
        {
            yield return null;
        }
        // The original parent and sibling index are restored so the item goes back to its rank
        // position.
        trItem.SetParent(trOldParent);
        trItem.SetSiblingIndex(nSiblingIndex);
        base.GetComponentInChildren<VerticalLayoutGroup>().enabled = true;
        base.GetComponentInChildren<ContentSizeFitter>().enabled = true;
        base.GetComponentInChildren<TextOptimizer>().enabled = true;
        pGame.SetEventSystemEnabled(false);
        yield return new WaitForSeconds(0.5f);
        pGame.SetEventSystemEnabled(true);
        ProfileMenu profileMenu = base.gameObject.GetComponentInParent<ProfileMenu>();
        tt = pGame.GetTooltip(Tooltip.Type.FilterOnly);
        tt.m_parameters.rtTargets.Add(profileMenu.m_btnClose.GetComponent<RectTransform>());
        tt.m_parameters.bUseInputBlocker = true;
        tt.m_parameters.fBackgroundAlpha = 0.5f;
        // Input passes through to the close button, so the player closes the menu by tapping it.
        tt.m_parameters.bInputPassedToTarget = true;
        tt.m_parameters.bTapToClose = false;
        tt.m_parameters.eFingerType = Tooltip.FingerType.Left;
        tt.ShowWithoutThumbnail(null);
        // Marking the perks as seen and saving keeps OnEnable from starting this tutorial again.
        pGame.tutoManager.bPerksSeen = true;
        pGame.tutoManager.SaveAndSend(GameSave.Context.PerkTutoRoutine);
        yield break;
    }
}
