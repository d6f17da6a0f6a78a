/*
 * Displays the player's skill points, rank name, next rank and two fill gauges, and animates
 * changes reported by the skill rank manager. OnEnable subscribes to skill-point and language
 * events. Each skill update is queued as an (old, new) pair, and the first one starts AnimateFX,
 * which drains the queue in order. For each entry it flies a particle effect on gains, counts the
 * label toward the target and plays sounds, and at the end it may queue a profile popup if the
 * rank changed. UI input is disabled while it runs; Reset and OnDisable interrupt it, re-enable
 * input and snap to the current value.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillGauge : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI m_skillPointText;
    [SerializeField]
    Image m_backgroundGauge;
    [SerializeField]
    Image m_foregroundGauge;
    [SerializeField]
    TextMeshProUGUI m_currentRankText;
    [SerializeField]
    TextMeshProUGUI m_pointsUntilNextRankText;
    [SerializeField]
    TextMeshProUGUI m_nextRankSeparator;
    [SerializeField]
    TextMeshProUGUI m_nextRankText;
    [SerializeField]
    Transform m_fxHolder;
    [SerializeField]
    float m_fxAnimationDuration;
    [SerializeField]
    float m_incrementationDuration; // Incrementation of label text and foreground gauge will happen during this duration
    [SerializeField]
    float m_fxLabelUpdateDelay; // Label and foreground gauge incrementation will start this duration after FX animation start
    [SerializeField]
    RectTransform m_skillRankBrainTransform;
    [SerializeField]
    GameObject m_skillRankBrainPrefab;
    [SerializeField]
    Animator m_animator;

    /// <summary>
    /// Trigger names are hashed once so SetTrigger does not rehash strings each call.
    /// </summary>
    private static readonly int ms_onSkillRankFxEndAnimationTrigger = Animator.StringToHash("OnSkillRankFxEnd");
    private static readonly int ms_onLandSkillRankFxAnimationTrigger = Animator.StringToHash("OnLand");

    /// <summary>
    /// True from the start of AnimateFX to its end; UI input is disabled for that span.
    /// </summary>
    bool m_bIsInAnimation;
    public bool bIsInAnimation { get { return m_bIsInAnimation; } }

    /// <summary>
    /// Queue of (old points, new points); the head is the entry being animated and is removed only
    /// after it finishes, so Count == 1 on add means no animation is running.
    /// </summary>
    List<KeyValuePair<int, int>> m_animationDataList = new List<KeyValuePair<int, int>>();

    /// <summary>
    /// Kept in a field so Reset and StopLoopSound can stop a loop started inside the coroutine.
    /// </summary>
    SoundItem m_sExpHeaderLoop;

    public void Reset()
    {
        StopAllCoroutines();
        StopLoopSound();
        // Only an interrupted animation needs this, since the coroutine will no longer reach its
        // own end where input is restored.
        if (m_bIsInAnimation)
        {
            m_bIsInAnimation = false;
            GameSingleton.instance.SetEventSystemEnabled(true);
            UpdateValue();
        }
        m_animationDataList.Clear();

        // Destroys any effect objects still under the holder, including ones awaiting their
        // delayed Destroy.
        int nChildCount = m_fxHolder.childCount;
        if (nChildCount > 0)
        {
            for (int i = nChildCount - 1; i >= 0; --i)
            {
                Destroy(m_fxHolder.GetChild(i).gameObject);
            }
        }
    }

    #region UNITY_API
    private void Awake()
    {
        // The instantiated brain object replaces the placeholder at m_skillRankBrainTransform.
        GameObject skillBrain = Instantiate(m_skillRankBrainPrefab);
        PrefabRefs.SwapGameObject(skillBrain, m_skillRankBrainTransform, true);

        UpdateValue();
    }

    /// <summary>
    /// Refreshes only the two rank names for the current skill; SetValue hides the next-rank text
    /// at the top rank.
    /// </summary>
    private void OnLanguageChanged()
    {
        GameSingleton pGame = GameSingleton.instance;
        int nRankIndex = pGame.skillRankManager.GetRankIndex(pGame.skillRankManager.GetCurrentSkill());
        m_currentRankText.text = pGame.skillRankManager.GetRankName(nRankIndex);
        m_nextRankText.text = pGame.skillRankManager.GetRankName(nRankIndex + 1);
    }

    private void OnEnable()
    {
        // Subscriptions here are paired with removals in OnDisable.
        GameSingleton pGame = GameSingleton.instance;
        pGame.skillRankManager.onSkillPointsUpdatedEvent += this.OnSkillPointsUpdated;
        lwLanguageManager languageManager = pGame.langManager;
        languageManager.m_onLanguageChangedEvent += this.OnLanguageChanged;
    }

    private void OnDisable()
    {
        // Skipped when the singleton is gone, since its managers can no longer be reached.
        if (GameSingleton.IsInstanceValid())
        {
            GameSingleton pGame = GameSingleton.instance;
            pGame.skillRankManager.onSkillPointsUpdatedEvent -= this.OnSkillPointsUpdated;
            lwLanguageManager languageManager = pGame.langManager;
            languageManager.m_onLanguageChangedEvent -= this.OnLanguageChanged;
            StopLoopSound();
            if (m_bIsInAnimation)
            {
                m_bIsInAnimation = false;
                pGame.SetEventSystemEnabled(true);
                UpdateValue();
            }
        }
        // Unity stops this object's coroutines when it is deactivated, so clearing the queue lets
        // the next update restart AnimateFX through the Count == 1 check.
        m_animationDataList.Clear();
    }

    #endregion //UNITY_API
    #region PRIVATE_METHODS

    void OnSkillPointsUpdated(int nOldSkillPoints, int nNewSkillPoints)
    {
        // An inactive object cannot run coroutines, so the else branch jumps straight to the new
        // value.
        if (gameObject.activeInHierarchy)
        {
            m_animationDataList.Add(new KeyValuePair<int, int>(nOldSkillPoints, nNewSkillPoints));
            // The first queued entry starts the coroutine; later ones are picked up by its while
            // loop.
            if (m_animationDataList.Count == 1)
            {
                StartCoroutine(AnimateFX());
            }
        }
        else
        {
            Debug.LogWarning("Player skill gauge not active => no animation");

            GameSingleton pGame = GameSingleton.instance;
            int nNewRankIndex = pGame.skillRankManager.GetRankIndex(nNewSkillPoints);
            UpdateBackgroundGauge(nNewRankIndex, nNewSkillPoints);
            SetValue(nNewSkillPoints);
        }
    }

    /// <summary>
    /// Drains the queue in order, one (old, new) entry at a time, and ends after all entries added
    /// meanwhile have been played.
    /// </summary>
    IEnumerator AnimateFX()
    {
        GameSingleton pGame = GameSingleton.instance;
        int nStartRankIndex = pGame.skillRankManager.GetRankIndex(m_animationDataList[0].Key); // Start rank index of whole animation (will be different playing animation if skill increases -> this is used to show reward popup at end of animation sequence)
        int nStartPoints = m_animationDataList[0].Key;

        // Overwritten per entry; after the loop it holds the rank of the last target, compared
        // with nStartRankIndex for the popup.
        int nStopRankIndex = nStartRankIndex;
        int nStopPoints = nStartPoints;

        SoundItem sExpToHeaderStart = null;
        SoundItem sExpHeaderLoop = null;

        m_bIsInAnimation = true;
        pGame.SetEventSystemEnabled(false);

        while (m_animationDataList.Count > 0)
        {
            // Peeked, not removed, so updates arriving during the animation only append.
            KeyValuePair<int, int> currentAnim = m_animationDataList[0];
            int nStartValue = currentAnim.Key;
            nStopPoints = currentAnim.Value;
            
            int nRankIndex = pGame.skillRankManager.GetRankIndex(nStartValue);
            // The background gauge shows the target within the starting rank while the foreground
            // follows the counted value; e.g. range 100–199 going 120→150 gives a background of
            // 50/99 ≈ 0.51.
            UpdateBackgroundGauge(nRankIndex, nStopPoints);

            GameObject fx = null;

            // Only gains spawn a flying effect; the start sound is played once per run because
            // sExpToHeaderStart is never reset.
            if(nStopPoints > nStartValue)
            {
                if(sExpToHeaderStart == null)
                {
                   sExpToHeaderStart = pGame.sound.PlayMenuUI(SoundManager.Menu.ExpToHeaderStart, false, true);
                }

                GameObject fxPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("MenuFX", 1);
                fx = Instantiate(fxPrefab);
                fx.transform.SetParent(m_fxHolder, false);
                // The effect starts at a fixed world position and flies to the holder's position.
                fx.transform.position = new Vector3(0f, 200f, transform.position.z);

                // Sorting layer
                ParticleSystemRenderer[] lParticleSystemRenderers = fx.GetComponentsInChildren<ParticleSystemRenderer>();
                foreach (ParticleSystemRenderer psr in lParticleSystemRenderers)
                {
                    psr.sortingLayerName = "Overlay";
                    psr.sortingOrder = 0;
                }
                // Sorting layer
                ParticlePlayground.PlaygroundParticlesC[] lPlaygroundParticleSystems = fx.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
                foreach (ParticlePlayground.PlaygroundParticlesC ps in lPlaygroundParticleSystems)
                {
                    ps.particleSystemRenderer2.sortingLayerName = "Overlay";
                    ps.particleSystemRenderer2.sortingOrder = 0;
                }
            }
            else if(nStopPoints < nStartValue && sExpToHeaderStart == null)
            {
                sExpToHeaderStart = pGame.sound.PlayMenuUI(SoundManager.Menu.ExpDecreaseStart, false, true);
            }

            yield return null;

            float fElapsedTime = 0f;
            int nCurrentValue = nStartValue;

            // Covers both the effect flight and the delayed counting; e.g. flight 1 s, delay 0.5
            // s, counting 1.5 s gives 2 s.
            float stopTime = Mathf.Max(m_fxAnimationDuration, m_fxLabelUpdateDelay + m_incrementationDuration);
            Vector3 startPosition = fx == null ? Vector3.zero : fx.transform.position;
            Vector3 stopPosition = m_fxHolder.position;
            // Also keeps looping until the effect has landed and been cleared.
            while(fElapsedTime < stopTime || fx != null)
            {
                if(fx != null)
                {
                    // On landing, the land trigger plays and the object is destroyed 3 s later so
                    // that animation can finish; the gauge's own end trigger fires too.
                    if (fElapsedTime >= m_fxAnimationDuration)
                    {
                        // Skill rank fx is landed: play land animation
                        Animator fxAnimator = fx.GetComponent <Animator>();
                        fxAnimator.SetTrigger(ms_onLandSkillRankFxAnimationTrigger);
                        Destroy(fx, 3f);
                        fx = null;
                        m_animator.SetTrigger(ms_onSkillRankFxEndAnimationTrigger);
                    }
                    else
                    {
                        // Linear move from the spawn point to the holder over
                        // m_fxAnimationDuration.
                        float t = Mathf.Clamp01(fElapsedTime / m_fxAnimationDuration);
                    fx.transform.position = t * stopPosition + (1f - t) * startPosition;
                    }
                }

                // Counting starts m_fxLabelUpdateDelay seconds after the effect.
                float labelElapsedTime = fElapsedTime - m_fxLabelUpdateDelay;
                if (labelElapsedTime >= 0f)
                {
                    // The loop sound waits until the start sound has finished; since the local
                    // handle is never cleared, at most one loop is started per run.
                    if (sExpToHeaderStart != null && !sExpToHeaderStart.IsPlaying())
                    {
                        if (sExpHeaderLoop == null && nStopPoints > nStartValue)
                        {
                            sExpHeaderLoop = m_sExpHeaderLoop = pGame.sound.PlayMenuUI(SoundManager.Menu.ExpToHeaderLoop, true, true);
                        }
                        else if (sExpHeaderLoop == null && nStopPoints < nStartValue)
                        {
                            sExpHeaderLoop = m_sExpHeaderLoop = pGame.sound.PlayMenuUI(SoundManager.Menu.ExpDecreaseLoop, true, true);
                        }
                    }
                    // Rounds toward the start value so the label never passes the target; e.g.
                    // 100→150 at 0.5 gives 125, and 150→100 at 0.33 gives delta −16.5, ceiled to
                    // −16, so 134.
                    float incrementationInterpolation = Mathf.Clamp01(labelElapsedTime / m_incrementationDuration);
                    float fDeltaValue = incrementationInterpolation * (nStopPoints - nStartValue);
                    int nNewValue = nStartValue + (fDeltaValue>= 0f? Mathf.FloorToInt(fDeltaValue) : Mathf.CeilToInt(fDeltaValue));
                    if (nNewValue != nCurrentValue)
                    {
                        nCurrentValue = nNewValue;
                        int nNewRankIndex = pGame.skillRankManager.GetRankIndex(nCurrentValue);
                        // Crossing a rank mid-count recomputes the background gauge against the
                        // new rank's range.
                        if (nNewRankIndex != nRankIndex)
                        {
                            nRankIndex = nNewRankIndex;
                            UpdateBackgroundGauge(nRankIndex, nStopPoints);
                        }
                        SetValue(nCurrentValue);
                    }
                }

                // Time is added after the wait, so the first pass runs with zero elapsed.
                yield return null;

                fElapsedTime += Time.deltaTime;
            }

            // Snaps to the exact target in case the last frame's rounding stopped short.
            nStopRankIndex = pGame.skillRankManager.GetRankIndex(nStopPoints);
            if (nStopRankIndex != nRankIndex)
            {
                nRankIndex = nStopRankIndex;
                UpdateBackgroundGauge(nRankIndex, nStopPoints);
            }
            SetValue(nStopPoints);

            if(sExpHeaderLoop != null)
            {
                sExpHeaderLoop.Stop();
                m_sExpHeaderLoop = null;
            }

            m_animationDataList.RemoveAt(0);
        }

        // The end sound compares the start of the whole run with its final target, not the last
        // entry alone.
        if (nStopPoints > nStartPoints)
        {
            pGame.sound.PlayMenuUI(SoundManager.Menu.ExpToHeaderEnd, false, true);
        }
        else if (nStopPoints < nStartPoints)
        {
            pGame.sound.PlayMenuUI(SoundManager.Menu.ExpDecreaseEnd, false, true);
        }

        // A missing current menu counts as no profile popup being open.
        if((pGame.context.currentMenu == null || pGame.context.currentMenu.GetPopup <ProfileMenu>() == null) &&
            pGame.tutoManager.bShuffleUnlocked &&
            nStopRankIndex != nStartRankIndex)
        {
            // Queues the profile popup only if the whole run changed rank, shuffle is unlocked and
            // no profile popup is open; it is shown at once only if the current menu allows
            // popups.
            pGame.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.ProfileMenu, new SkillRankMenu.StartAnimationData(nStartPoints), new PopupManager.ShowConditions(GameState.StateMask.Launch, 0));

            if(pGame.context.currentMenu != null && pGame.context.currentMenu.CanDisplayPopup())
            {
                pGame.popupManager.DisplayNextPopup();
            }
        }


        // Input comes back only after the queue is empty and the popup decision is made.
        m_bIsInAnimation = false;
        pGame.SetEventSystemEnabled(true);
    }

    void StopLoopSound()
    {
        if (m_sExpHeaderLoop != null)
        {
            m_sExpHeaderLoop.Stop();
            m_sExpHeaderLoop = null;
        }
    }

    void OnFxUpdateAnimationEnd()
    {

    }

    /// <summary>
    /// Sets the label, foreground fill and rank names from one value; e.g. range 100–199 at 150
    /// gives fill 50/99 ≈ 0.51 and 199 + 1 − 150 = 50 points to the next rank.
    /// </summary>
    void SetValue(int nValue)
    {
        m_skillPointText.text = nValue.ToString();

        GameSingleton pGame = GameSingleton.instance;
        int nRankIndex = pGame.skillRankManager.GetRankIndex(nValue);

        int nMinSkillValueForRank, nMaxSkillValueForRank;
        pGame.skillRankManager.GetRankRange(nRankIndex, out nMinSkillValueForRank, out nMaxSkillValueForRank);

        float fForegroundFillAmount = Mathf.Clamp01((float)(nValue - nMinSkillValueForRank) / (float)(nMaxSkillValueForRank - nMinSkillValueForRank));
        m_foregroundGauge.fillAmount = fForegroundFillAmount;

        m_currentRankText.text = pGame.skillRankManager.GetRankName(nRankIndex);

        // At the last rank the next-rank fields are hidden.
        if (nRankIndex < pGame.skillRankManager.nRankCount - 1)
        {
            m_pointsUntilNextRankText.enabled = true;
            m_nextRankSeparator.enabled = true;
            m_nextRankText.enabled = true;

            m_pointsUntilNextRankText.text = (nMaxSkillValueForRank + 1 - nValue).ToString();
            m_nextRankText.text = pGame.skillRankManager.GetRankName(nRankIndex + 1);
        }
        else
        {
            m_pointsUntilNextRankText.enabled = false;
            m_nextRankSeparator.enabled = false;
            m_nextRankText.enabled = false;
        }
    }

    /// <summary>
    /// Fill uses the given rank's range, so points above that range clamp to a full bar until a
    /// rank change recomputes it.
    /// </summary>
    void UpdateBackgroundGauge(int nRankIndex, int nSkillPoints)
    {
        int nMinSkillValueForRank, nMaxSkillValueForRank;
        GameSingleton.instance.skillRankManager.GetRankRange(nRankIndex, out nMinSkillValueForRank, out nMaxSkillValueForRank);

        float fBackgroundFillAmount = Mathf.Clamp01((float)(nSkillPoints - nMinSkillValueForRank) / (float)(nMaxSkillValueForRank - nMinSkillValueForRank));
        m_backgroundGauge.fillAmount = fBackgroundFillAmount;
    }

    /// <summary>
    /// Snaps the display to the manager's current skill with no animation.
    /// </summary>
    void UpdateValue()
    {
        GameSingleton pGame = GameSingleton.instance;

        SetValue(pGame.skillRankManager.GetCurrentSkill());
    }

    #endregion //PRIVATE_METHODS
}
