/// <summary>
/// Cette classe permet a tout les composants relatifs a la goal bar d'intervnir en meme temps
/// </summary>
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps the goal bar's three sliders, their handles, the score text and the animators in step with
/// the player's score, animating the sliders whenever the score changes.
/// </summary>
[AddComponentMenu("Scripts/HUD/Classic/Classic Goal Bar")]
public class ClassicGoalBar : UIBehaviour
{
    // [Inspector]
    [SerializeField] SliderArray m_sliders = null;
    /// <summary>
    /// One handle per goal kind; a handle is hidden when its slider fills and the next one takes
    /// over, and shown again when the bar drains back into its segment.
    /// </summary>
    [SerializeField] SliderHandleArray m_trHandles = null;
    /// <summary>
    /// Slider units per second passed to Mathf.MoveTowards; a full slider spans 1, so a speed of 2
    /// fills an empty slider in half a second.
    /// </summary>
    [SerializeField] float m_sliderSpeed;
    /// <summary>
    /// Waited only when a DragLiftRoutine starts without interrupting a running one, so rapid score
    /// updates do not pile up delays.
    /// </summary>
    [SerializeField] float m_animationStartingDelay = 0F;
    [SerializeField] RectTransform m_fullFxTransform = null;

    [SerializeField] TextMeshProUGUI m_textMeshScoreGauge = null;
    [SerializeField] GoalReachedTextArray m_goalReachedTexts = null;
    [SerializeField] GoalReachedIconArray m_goalReachedIcons = null;

    [SerializeField] Animator m_mainAnimator = null;
    [SerializeField] private Animator[] m_childrenAnimators = null;

    /// <summary>
    /// These arrays are indexed both by LevelGoals.Kind and by int position, so the int loops rely
    /// on Bronze, Silver and Gold sitting at positions 0, 1 and 2.
    /// </summary>
    [Serializable] class SliderArray : lwEnumArray<LevelGoals.Kind, Slider> { }
    [Serializable] class SliderHandleArray : lwEnumArray<LevelGoals.Kind, RectTransform> { }
    [Serializable] class GoalReachedTextArray : lwEnumArray<LevelGoals.Kind, RectTransform> { }
    [Serializable] class GoalReachedIconArray : lwEnumArray<LevelGoals.Kind, RectTransform> { }

    // [API]

    private static readonly int ms_isSliderFilledAnimationBoolean = Animator.StringToHash("IsSliderFilled");
    /// <summary>
    /// Holds how many score goals are reached, from 0 up to LevelGoals.scoreGoalCount, as computed
    /// in DragLiftRoutine.
    /// </summary>
    private static readonly int ms_goalReachedLevelAnimationInteger = Animator.StringToHash("GoalReachedLevel");
    private static readonly int ms_onGoalChangedAnimationTrigger = Animator.StringToHash("GoalChanged");

    /// <summary>
    /// Hashes the same parameter name as the goal level above, but it is sent to the chest slot
    /// animator.
    /// </summary>
    static readonly int ANIM_CHESTGOALREACHEDLEVEL = Animator.StringToHash("GoalReachedLevel");
    static readonly int ANIM_HANDLE_FX_LAST_SCORE = Animator.StringToHash("LastScore");
    static readonly int ANIM_HANDLE_FX_ADD_SCORE = Animator.StringToHash("AddScore");

    /// <summary>
    /// Set by Init and only ever invoked through OnScoreAdded.
    /// </summary>
    private Action<int> m_onScoreAddedCbk;
    private GameSingleton m_pGame;
    /// <summary>
    /// Non-null while a slider animation runs, so OnScoreUpdated can stop it before starting a new
    /// one.
    /// </summary>
    private Coroutine m_dragLiftRoutine;
    private Animator m_chestParticleSlotAnimator;

    public Transform trHandle
    {
        // Returns the handle of the first slider that is not yet full; with bronze full and silver
        // at 0.4 it returns the silver handle, and with all three full it stays on gold.
        get
        {
            int index = 0;
            while ((index < 3) && m_sliders[index].value >= 1.0F)
                index += 1;

            if (index == 3)
                index -= 1;

            return m_trHandles[index];
        }
    }

    /// <summary>
    /// Snaps the sliders and text to the current score with no animation. With goals 100, 250 and
    /// 500 and a score of 180, bronze is 1, silver is 80/150 ≈ 0.53, gold clamps from a negative
    /// ratio to 0, and only the silver slider stays active.
    /// </summary>
    public void ResetSliderValue()
    {
        // During the tutorial's first steps the bar is driven by SetTurorialStepValue instead.
        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bFirstStepsDone)
            return;

        // Cache the different scores to reach
        int nScoreBronze = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Bronze];
        int nScoreSilver = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Silver];
        int nScoreGold = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Gold];

        // Reset the value of the sliders to match the stats values
        m_sliders[LevelGoals.Kind.Bronze].value = Mathf.Clamp01((float)m_pGame.stats.nScore / nScoreBronze);
        // Each higher slider covers only the score between the previous goal and its own, so the
        // three sliders read as one continuous bar.
        m_sliders[LevelGoals.Kind.Silver].value = Mathf.Clamp01((float)(m_pGame.stats.nScore - nScoreBronze) / (nScoreSilver - nScoreBronze));
        m_sliders[LevelGoals.Kind.Gold].value = Mathf.Clamp01((float)(m_pGame.stats.nScore - nScoreSilver) / (nScoreGold - nScoreSilver));

        // Update the goal sliders clocks enabled state
        m_sliders[LevelGoals.Kind.Bronze].gameObject.SetActive(m_pGame.stats.nScore < nScoreBronze);
        // Exactly one slider is active for any score, because the three ranges split the score
        // line without overlap.
        m_sliders[LevelGoals.Kind.Silver].gameObject.SetActive(m_pGame.stats.nScore >= nScoreBronze && m_pGame.stats.nScore < nScoreSilver);
        m_sliders[LevelGoals.Kind.Gold].gameObject.SetActive(m_pGame.stats.nScore >= nScoreSilver);

        // manage the score text display according to the goal system used
        int displayedValue = !GameParams.SCORE_GOAL.bReverseGoal ? m_pGame.stats.nScore : nScoreBronze - m_pGame.GetScorePrefillPoints();

        // In reverse-goal mode the text shows the bronze goal minus the prefill points rather than
        // the score.
        m_textMeshScoreGauge.SetText(displayedValue.ToString());
    }

    /// <summary>
    /// Stores the score callback and the HUD's chest slot animator, which DragLiftRoutine later
    /// drives with the goal level.
    /// </summary>
    public void Init(ClassicHUD hud, Action<int> onScoreAddedCbk)
    {
        m_onScoreAddedCbk = onScoreAddedCbk;
        m_dragLiftRoutine = null;
        m_chestParticleSlotAnimator = hud.chestSlotAnimator;
    }

    public void EnableGoalGaugeFullFx(bool bEnable)
    {
        // The effect is shown only if the caller asks for it and the bronze slider is exactly
        // full.
        bEnable &= m_sliders[LevelGoals.Kind.Bronze].value == 1F;

        m_fullFxTransform.gameObject.SetActive(bEnable);
    }

    public void SetTurorialStepValue(float fValue)
    {
        // The value goes in unclamped and fires the slider listener, so a value of 1 plays the
        // bronze reach sound and effect.
        m_sliders[LevelGoals.Kind.Bronze].value = fValue;
    }

    /// <summary>
    /// Sets a bool named after the state to true on every child animator and on the main animator.
    /// GridExplosion also gives layer 3 full weight and zeroes layers 0 to 2.
    /// </summary>
    public void SetRemainingState(ClassicHUD.RemainingState eState)
    {
        for (int index = 0; index < m_childrenAnimators.Length; index++)
        {
            SelreniaTools.SetAnimParamBool(m_childrenAnimators[index], eState.ToString(), true);
        }
        switch (eState)
        {
            case ClassicHUD.RemainingState.GridExplosion: m_mainAnimator.SetLayerWeight(3, 1F); m_mainAnimator.SetLayerWeight(0, 0F); m_mainAnimator.SetLayerWeight(1, 0F); m_mainAnimator.SetLayerWeight(2, 0F); break;
            default: break;
        }
        SelreniaTools.SetAnimParamBool(m_mainAnimator, eState.ToString(), true);
    }

    public void AttachScoreGoalReachedToWinMenu(RectTransform textParentTransform, RectTransform iconParentTransform)
    {
        // The animator holds the count of reached goals, so subtracting one gives the highest
        // reached kind; a level of 0 would give -1, so at least one goal is expected.
        int index = m_mainAnimator.GetInteger(ms_goalReachedLevelAnimationInteger);
        index--;

        m_goalReachedTexts[index].SetParent(textParentTransform, true);
        // Only the text is reparented with worldPositionStays set to true; the icon uses the
        // call's default.
        m_goalReachedIcons[index].SetParent(iconParentTransform);

        // After this the main animator is gone, so later animator calls on this component are not
        // expected.
        Destroy(m_mainAnimator);
    }

    protected override void Awake()
    {
        // Caches the game singleton before OnEnable runs, which the statistics subscription
        // depends on.
        base.Awake();

        // [Cache game]
        m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

        // [Legacy]
        m_textMeshScoreGauge.gameObject.SetActive(m_pGame.tutoManager.bFirstStepsDone);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing the reference makes the null checks in Connect and DisconnectFromStatistics
        // skip the events afterwards.
        m_pGame = null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribing first, then resetting, means the sliders match the score now and follow
        // every later update.
        ConnectToStatistics();
        ResetSliderValue();

        // Builds one listener per goal kind, each with its kind bound to OnSliderValueChanged.
        var levelGoals = (LevelGoals.Kind[])Enum.GetValues(typeof(LevelGoals.Kind));

        m_sliderCallbacks = new UnityAction<float>[levelGoals.Length];
        for (int i = 0; i < levelGoals.Length; i++)
        {
            // The delegates are kept so OnDisable can remove the same instances it added.
            m_sliderCallbacks[i] = lwCurry.BindFirst<LevelGoals.Kind, float>(OnSliderValueChanged, levelGoals[i]).Invoke;
            m_sliders[i].onValueChanged.AddListener(m_sliderCallbacks[i]);
        }
    }

    protected override void OnDisable()
    {
        // Walks the sliders by their array length, which is expected to match the number of goal
        // kinds used in OnEnable.
        for (int index = m_sliders.nLength - 1; index >= 0; index--)
        {
            m_sliders[index].onValueChanged.RemoveListener(m_sliderCallbacks[index]);
            m_sliderCallbacks[index] = null;
        }
        m_sliderCallbacks = null;

        // Unsubscribing here mirrors OnEnable, so a disabled bar no longer reacts to score
        // changes.
        DisconnectFromStatistics();

        base.OnDisable();
    }

    public void OnScoreAdded(int nSize)
    {
        m_onScoreAddedCbk?.Invoke(nSize);
    }

    void ConnectToStatistics()
    {
        if (m_pGame != null && m_pGame.stats != null)
            m_pGame.stats.onScoreUpdated += OnScoreUpdated;
    }

    void DisconnectFromStatistics()
    {
        if (m_pGame != null && m_pGame.stats != null)
            m_pGame.stats.onScoreUpdated -= OnScoreUpdated;
    }

    /// <summary>
    /// Restarts the slider animation toward the new score. The starting delay is applied only when
    /// nothing was running, so an interrupted animation continues at once.
    /// </summary>
    void OnScoreUpdated(int nOldScore, int nNewScore)
    {
        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bFirstStepsDone)
            return;

        bool bInterruptDragLift = m_dragLiftRoutine != null;
        if (bInterruptDragLift)
            StopCoroutine(m_dragLiftRoutine);

        m_dragLiftRoutine = StartCoroutine(DragLiftRoutine(nNewScore, !bInterruptDragLift));

        // The score gained is passed to the handle effect before the add-score trigger fires.
        m_mainAnimator.SetFloat(ANIM_HANDLE_FX_LAST_SCORE, (nNewScore - nOldScore));
        m_mainAnimator.SetTrigger(ANIM_HANDLE_FX_ADD_SCORE);
    }

    /// <summary>
    /// Runs on every value change of any slider; values below 1 hide the full effect and clear the
    /// filled flag.
    /// </summary>
    void OnSliderValueChanged(LevelGoals.Kind levelGoal, float fSliderValue)
    {
        bool goalReached = Mathf.Approximately(fSliderValue, 1);

        m_fullFxTransform.gameObject.SetActive(goalReached);
        m_mainAnimator.SetBool(ms_isSliderFilledAnimationBoolean, goalReached);

        if (goalReached)
        {
            // The reach sounds must follow the ScoreGoalReached entry in the same order as
            // LevelGoals.Kind.
            var eSoundIngame = (SoundManager.Ingame)((int)SoundManager.Ingame.ScoreGoalReached + (int)levelGoal);
            // A kind's sound is found by adding its enum value to ScoreGoalReached.
            m_pGame.sound.PlayIngame(eSoundIngame, false, true);

            // Filling a slider turns animator layer 1 off.
            m_mainAnimator.SetLayerWeight(1, 0);
        }
    }

    // [Internal]

    [Serializable]
    private struct ParticleArray
    {
        public ParticlePlayground.PlaygroundParticlesC[] m_particles;
    }

    /// <summary>
    /// One listener per goal kind, created in OnEnable and released in OnDisable.
    /// </summary>
    private UnityAction<float>[] m_sliderCallbacks;

    /// <summary>
    /// Animates the sliders from their current values to the ones for scoreValue, moving across
    /// slider boundaries one slider at a time.
    /// </summary>
    IEnumerator DragLiftRoutine(float scoreValue, bool bApplyStartingDelay)
    {
        if (bApplyStartingDelay && (m_animationStartingDelay > 0F))
            yield return new WaitForSeconds(m_animationStartingDelay);            

        // The goal count comes from the live stats score, not from scoreValue.
        int nextGoalIndex = 0;

        while (nextGoalIndex < LevelGoals.scoreGoalCount && m_pGame.stats.nScore >= m_pGame.context.nCurrentLevelScoreGoals[nextGoalIndex])
            nextGoalIndex += 1;

        bool hasGoalChanged = m_mainAnimator.GetInteger(ms_goalReachedLevelAnimationInteger) != nextGoalIndex;
        if (hasGoalChanged)
        {
            m_mainAnimator.SetInteger(ms_goalReachedLevelAnimationInteger, nextGoalIndex);
            m_mainAnimator.SetTrigger(ms_onGoalChangedAnimationTrigger);

            for (int childAnimatorIndex = 0; childAnimatorIndex < m_childrenAnimators.Length; childAnimatorIndex++)
            {
                var childAnimator = m_childrenAnimators[childAnimatorIndex];
                // Inactive child animators are skipped, so they keep their old level.
                if (childAnimator.isActiveAndEnabled)
                {
                    childAnimator.SetInteger(ms_goalReachedLevelAnimationInteger, nextGoalIndex);
                    childAnimator.SetTrigger(ms_onGoalChangedAnimationTrigger);
                }
            }
        }

        // The chest particle effect target animation
        SelreniaTools.SetAnimParamInt(m_chestParticleSlotAnimator, ANIM_CHESTGOALREACHEDLEVEL, nextGoalIndex);

        // With goals 100, 250 and 500 and a score of 180, one goal is reached; normal mode shows
        // 180 − 100 = 80, and reverse mode shows 250 − 180 = 70.
        int displayedValue;

        if (GameParams.SCORE_GOAL.bReverseGoal)
            displayedValue = (nextGoalIndex < LevelGoals.scoreGoalCount) ? m_pGame.context.nCurrentLevelScoreGoals[nextGoalIndex] - m_pGame.stats.nScore : 0;
        else displayedValue = nextGoalIndex == 0 ? m_pGame.stats.nScore : m_pGame.stats.nScore - m_pGame.context.nCurrentLevelScoreGoals[nextGoalIndex - 1];

        // Once every goal is reached the text is blank.
        string textToSet = (nextGoalIndex == LevelGoals.scoreGoalCount) ? string.Empty : displayedValue.ToString();
        m_textMeshScoreGauge.SetText(textToSet);

        int bronzeScoreGoal = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Bronze];
        int silverScoreGoal = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Silver];
        int goldScoreGoal = m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Gold];

        float bronzeTargetSliderValue = Mathf.Clamp01(scoreValue / bronzeScoreGoal);

        float silverTargetSliderValue = Mathf.Clamp01((scoreValue - bronzeScoreGoal) / (silverScoreGoal - bronzeScoreGoal));
        float goldTargetSliderValue = Mathf.Clamp01((scoreValue - silverScoreGoal) / (goldScoreGoal - silverScoreGoal));

        float[] targetSliders = new float[3];
        targetSliders[0] = bronzeTargetSliderValue;
        targetSliders[1] = silverTargetSliderValue;
        targetSliders[2] = goldTargetSliderValue;

        // The animation starts on the first slider not yet full, the same rule trHandle uses.
        int currentSliderIndex = 0;

        while (currentSliderIndex < 3 && m_sliders[currentSliderIndex].value >= 1F)
            currentSliderIndex += 1;

        if (currentSliderIndex == 3)
            currentSliderIndex -= 1;

        bool hasSliderMoveEnded = false;
        while (!hasSliderMoveEnded)
        {
            // MoveTowards lands exactly on the target, so these exact comparisons end the loop.
            while (m_sliders[currentSliderIndex].value != targetSliders[currentSliderIndex])
            {
                m_sliders[currentSliderIndex].value = Mathf.MoveTowards(m_sliders[currentSliderIndex].value, targetSliders[currentSliderIndex], m_sliderSpeed * Time.deltaTime);

                // yield at the end of the while because do/while are not cool :/
                if (m_sliders[currentSliderIndex].value != targetSliders[currentSliderIndex])
                    yield return null;
            }

            // while editing decrease or increase the slider index until it reaches the target slider value
            if (m_sliders[currentSliderIndex].value <= 0F)
            {
                // A drained slider hands over to the previous one. The move ends when there is
                // none or when that slider is already at its target.
                currentSliderIndex -= 1;
                hasSliderMoveEnded = (currentSliderIndex < 0) || (m_sliders[currentSliderIndex].value == targetSliders[currentSliderIndex]);

                // The emptied slider is hidden and the previous slider's handle is shown again,
                // but only if that slider is meant to end below full.
                bool shouldSwitchSliders = (currentSliderIndex >= 0 && targetSliders[currentSliderIndex] < 1.0F);

                if (shouldSwitchSliders)
                {
                    m_sliders[currentSliderIndex + 1].gameObject.SetActive(false);
                    m_trHandles[currentSliderIndex].gameObject.SetActive(true);
                }
            }
            else if (m_sliders[currentSliderIndex].value >= 1F)
            {
                // A filled slider hands over to the next one; past gold, or when that slider is
                // already at its target, the move ends.
                currentSliderIndex += 1;
                hasSliderMoveEnded = (currentSliderIndex > 2) || (m_sliders[currentSliderIndex].value == targetSliders[currentSliderIndex]);

                bool shouldSwitchSliders = (currentSliderIndex <= 2);

                if (shouldSwitchSliders)
                {
                    // The filled slider's handle is hidden and the next slider is shown so its
                    // fill is visible.
                    m_trHandles[currentSliderIndex - 1].gameObject.SetActive(false);
                    m_sliders[currentSliderIndex].gameObject.SetActive(true);
                }
            }
            else
            {
                // The slider stopped between 0 and 1, so the target lies within this slider's
                // range.
                hasSliderMoveEnded = true;
            }
        }

    }
}
