/*
 * Shows the game score in the classic HUD, using the update flow inherited from ScoreCounterBase.
 * The first value comes from the game statistics. While the component is enabled it listens to the
 * statistics score event and passes each new total to SetNewScore. When an update starts it plays
 * the score sound, and it drives its own Animator with the amount still to be counted.
 */
using UnityEngine;

[AddComponentMenu("Scripts/HUD/Classic/Classic Score Counter")]
public class ClassicScoreCounter : ScoreCounterBase
{
    [SerializeField]
    private RectTransform m_counterBackground;

    private static readonly int ms_scoreIncreaseAnimationTrigger = Animator.StringToHash("Action");
    private static readonly int ms_scoreUpdatingAnimationInteger = Animator.StringToHash("ScoreUpdating");

    private Animator m_animator;

    public void SetRemainingState(ClassicHUD.RemainingState eState)
    {
        // Uses the enum value's name as the Animator bool parameter name, so the controller needs
        // a bool named after each RemainingState value.
        SelreniaTools.SetAnimParamBool(m_animator, eState.ToString(), true);
    }

    public void AttachScoreToWinMenu(RectTransform parentTransform)
    {
        // Passing true keeps the digits at their world position while they move under the win
        // menu.
        this.digitRootTransform.SetParent(parentTransform, true);
        // GetComponentsInParent includes this object's own Animator, so every Animator from here
        // up to the root is rebound to its default state after the digits leave.
        Animator[] resetedAnimators = GetComponentsInParent<Animator>();
        for(int animatorIndex = 0; animatorIndex < resetedAnimators.Length; ++animatorIndex)
        {
            resetedAnimators[animatorIndex].Rebind();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ConnectToStatistics();
    }

    protected override void OnDisable()
    {
        DisconnectFromStatistics();

        base.OnDisable();
    }

    protected override int GetInitialScore()
    {
        return lwSingletonMonoBehaviour<GameSingleton>.instance.stats.nScore;
    }

    protected override void OnStartUpdateScore()
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayIngame(SoundManager.Ingame.ScoreIncrease, false, true);
    }
    
    protected override void UpdateDigitCount(byte nOldScoreDigitCount, byte nNewScoreDigitCount)
    {
        if(m_animator != null)
        {
            // Sends the amount still to be counted, not the digit counts, so both parameters are
            // unused here; for example, with 120 displayed and 150 targeted, ScoreUpdating is set
            // to 30.
            m_animator.SetInteger(ms_scoreUpdatingAnimationInteger, m_scoreToDisplay - m_scoreDisplayed);
            m_animator.SetTrigger(ms_scoreIncreaseAnimationTrigger);
        }
    }

    void ConnectToStatistics()
    {
        // Subscribed in OnEnable and removed in OnDisable, so repeated enable and disable cycles
        // leave one handler at most.
        lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onScoreUpdated += OnScoreUpdated;
    }
    void DisconnectFromStatistics()
    {
        //on quit, GameSingleton may already have been destroyed
        if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() && lwSingletonMonoBehaviour<GameSingleton>.instance.save != null)
        {
            lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onScoreUpdated -= OnScoreUpdated;
        }
    }
    void OnScoreUpdated(int oldScore, int newScore)
    {
        // Only the new total matters, because the base class animates from the displayed value.
        SetNewScore(newScore);
    }
}
