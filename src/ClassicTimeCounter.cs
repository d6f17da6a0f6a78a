/*
 * Shows the level's remaining time as minutes and seconds and keeps the Animator informed. Start
 * reads the level's maximum duration and then runs a coroutine. Once a second the coroutine asks
 * the statistics for the remaining time, updates the texts and the Countdown parameter, and
 * reports each of the last seconds to registered callbacks. Other methods swap the text material
 * for the critical section, trigger the time-bonus animation, stop the coroutine, and reposition
 * the counter and the ingame transform.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("Scripts/HUD/Classic/Classic Time Counter")]
public class ClassicTimeCounter : UIBehaviour
{
    [SerializeField]
    TextMeshProUGUI m_minutesText;
    [SerializeField]
    TextMeshProUGUI m_secondsText;

    [SerializeField]
    float m_maxDurationCriticalSection;
    [SerializeField]
    RectTransform m_powerUpLandTransform;
    [SerializeField]
    Material m_criticalSectionMaterial;

    [SerializeField]
    RectTransform m_rtIngame;

    /// <summary>
    /// Gets the whole seconds left, from LAST_SECOND_COUNT down to 0.
    /// </summary>
    public delegate void OnLastSecondChanged(int nSecondLeft);

    static readonly int ms_criticalSectionAnimationInteger = Animator.StringToHash("Countdown");
    static readonly int ms_onTimeBonusAnimationInteger = Animator.StringToHash("OnTimeBonus");
    static readonly int ms_onLastColorBoolean = Animator.StringToHash("LastColor");

    public static readonly int LAST_SECOND_COUNT = 3;

    Animator m_animator;
    float m_levelMaxDuration;
    OnLastSecondChanged m_onLastSecondChangedCbk;
    /// <summary>
    /// Starts at -1 so the first pass of the coroutine always refreshes the display, since real
    /// remaining times differ from it.
    /// </summary>
    float m_fOldRemainingTime = -1.0f;
    Coroutine m_updateRoutine;

    Material m_defaultTextMaterial;

    /********************************/

    public RectTransform powerLandTransform
    {
        get
        {
            return m_powerUpLandTransform;
        }
    }

    public void AddOnLastSecondChangedCallback(OnLastSecondChanged cbk)
    {
        m_onLastSecondChangedCbk += cbk;
    }

    public void RemoveOnLastSecondChangedCallback(OnLastSecondChanged cbk)
    {
        m_onLastSecondChangedCbk -= cbk;
    }

    public void OnPowerUpTimeBonusLand()
    {
        m_animator.SetTrigger(ms_onTimeBonusAnimationInteger);
    }

    public void StopUpdateRoutine()
    {
        // Sets LastColor only when the routine was running, so a second call does nothing.
        if(m_updateRoutine != null)
        {
            StopCoroutine(m_updateRoutine);
            m_updateRoutine = null;
            m_animator.SetBool(ms_onLastColorBoolean, true);
        }
    }

    public void CleanAnchors()
    {
        //The counter is moved under some circumstances, moving its anchor to a default position will lead to an effective UI movement
        //We can't change the anchor by script, so we move ingame by the delta
        //So the first step is setting ingame to moving objects as child, and setting the counter to keep a default anchor position
        //When that's done, we'll reset the counter to its original anchor position and move back ingame to its initial position.

        RectTransform trTimer = GetComponent<RectTransform>();

        Vector3 v3InGame = SelreniaTools.CleanAnchor(m_rtIngame);
        SelreniaTools.CleanAnchor(trTimer);
        // The timer is placed at the position that CleanAnchor returned for ingame, and only then
        // is ingame brought back to its local origin.
        trTimer.position = v3InGame;

        //Up to now, everything moving under ingame was like the counter and stays at its position
        //Let's move it

        m_rtIngame.localPosition = Vector3.zero;
    }

    public void ShowTime(float fTime)
    {
        int nMinuteCount;
        int nSecondCount;
        // Only the texts are updated here, so the Animator and the last-second callbacks are left
        // alone.
        SetTimeToTexts(fTime, out nMinuteCount, out nSecondCount);
    }

    public void OnEnterCriticalSection()
    {
        // Every TextMeshProUGUI under the minutes text's parent is affected, not just the two
        // serialized texts.
        TextMeshProUGUI[] aTextsInBackground = m_minutesText.transform.parent.GetComponentsInChildren<TextMeshProUGUI>();
        foreach(TextMeshProUGUI text in aTextsInBackground)
        {
            text.fontMaterial = m_criticalSectionMaterial;
        }
    }

    public void OnExitCriticalSection()
    {
        TextMeshProUGUI[] aTextsInBackground = m_minutesText.transform.parent.GetComponentsInChildren<TextMeshProUGUI>();
        foreach(TextMeshProUGUI text in aTextsInBackground)
        {
            // All these texts get the minutes text's original material back, because that is the
            // only one stored.
            text.fontMaterial = m_defaultTextMaterial;
        }
    }

    /********************************/

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
        // Read in Awake, before any critical-section swap, so that the value stored is the
        // untouched material.
        m_defaultTextMaterial = m_minutesText.fontMaterial;
    }

    protected override void Start()
    {
        base.Start();

        // Read once per Start, then reused by every tick of the coroutine.
        m_levelMaxDuration = lwSingletonMonoBehaviour<GameSingleton>.instance.context.levelGoals.fTimerMaxDuration;

        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks(SoundManager.Bricks.BombCounter, false, true);

        m_updateRoutine = StartCoroutine(UpdateVisualRoutine());
    }

    IEnumerator UpdateVisualRoutine()
    {
        while(true)
        {
            float fRemainingTime = lwSingletonMonoBehaviour<GameSingleton>.instance.stats.GetRemainingTime(m_levelMaxDuration);

            // Work is skipped while the reported time is unchanged, for example when the timer is
            // frozen.
            if(m_fOldRemainingTime != fRemainingTime)
            {
                int nMinuteCount;
                int nSecondCount;
                SetTimeToTexts(fRemainingTime, out nMinuteCount, out nSecondCount);

                // The Animator receives total whole seconds, for example 1:05 gives 65.
                m_animator.SetInteger(ms_criticalSectionAnimationInteger, nMinuteCount * 60 + nSecondCount);

                // Fires on each change of the raw time while 0 to 3 seconds are shown, so a
                // listener may get the same second more than once.
                if(nMinuteCount == 0 && nSecondCount <= LAST_SECOND_COUNT)
                {
                    if(m_onLastSecondChangedCbk != null)
                    {
                        m_onLastSecondChangedCbk(nSecondCount);
                    }
                }

                m_fOldRemainingTime = fRemainingTime;
            }
            
            // Polls once per second, so the display can lag the real time by up to a second.
            yield return new WaitForSeconds(1.0f);
        }
    }

    void SetTimeToTexts(float fRemainingTime, out int nMinuteCount, out int nSecondCount)
    {
        nMinuteCount = Mathf.FloorToInt(fRemainingTime / 60.0f);
        // Seconds are rounded, so a remainder can round up to 60; for example, 119.6 gives 1
        // minute and round(59.6) = 60, which is carried to 2:00.
        nSecondCount = Mathf.RoundToInt(fRemainingTime - nMinuteCount * 60);
        if(nSecondCount == 60)
        {
            ++nMinuteCount;
            nSecondCount = 0;
        }

        m_minutesText.text = nMinuteCount.ToString();
        // Seconds always take two digits, so 65.2 shows as "1" and "05".
        m_secondsText.text = nSecondCount.ToString("00");
    }

    //Animator Callback
    void OnWarningStartMovingEvent()
    {
        // Called from an animation event, and it forwards to the first
        // ClassicTimeCounterWarningState behaviour on the controller.
        ClassicTimeCounterWarningState state = m_animator.GetBehaviour<ClassicTimeCounterWarningState>();
        state.OnStartMovingEvent();
    }
}
