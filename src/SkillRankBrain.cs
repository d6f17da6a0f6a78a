/*
 * Drives an animator from the player's skill rank. While enabled, it listens to the skill rank
 * manager's points event, converts the points to a rank index, and on a change writes
 * "SkillRankIndex" and fires "OnSkillRankIndexChanged". Start applies the current skill once, so
 * the animator reflects the rank before any event arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent (typeof(Animator))]
[AddComponentMenu ("UI/Skill Rank/Skill Rank Brain")]
public class SkillRankBrain : UIBehaviour
{
  private static readonly int ms_skillRankIndexAnimationInteger = Animator.StringToHash ("SkillRankIndex");
  private static readonly int ms_onSkillRankIndexChangedAnimationTrigger = Animator.StringToHash ("OnSkillRankIndexChanged");

  private Animator m_animator;

  protected override void Awake ()
  {
    base.Awake ();
    m_animator = GetComponent<Animator> ();
  }

  protected override void OnEnable ()
  {
    base.OnEnable ();
    lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.onSkillPointsUpdatedEvent += OnSkillPointsUpdated;
  }

  protected override void OnDisable ()
  {
    // The singleton may already be gone during shutdown, so the event is unsubscribed only while
    // it is valid.
    if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid ())
    {
      lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.onSkillPointsUpdatedEvent -= OnSkillPointsUpdated;
    }
    base.OnDisable ();
  }

  protected override void Start ()
  {
    base.Start ();
    // The old points are passed as 0; the handler only reads the new value.
    OnSkillPointsUpdated (0, lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetCurrentSkill ());
  }

  private void OnSkillPointsUpdated (int oldSkillPoints, int newSkillPoints)
  {
    int skillRankIndex = lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetRankIndex (newSkillPoints);
    // The animator's own integer holds the last rank, so updates within the same rank fire no
    // trigger. If the controller's default already equals the current rank, Start fires nothing.
    int currentSkillRankIndex = m_animator.GetInteger (ms_skillRankIndexAnimationInteger);
    if (skillRankIndex != currentSkillRankIndex)
    {
      m_animator.SetInteger (ms_skillRankIndexAnimationInteger, skillRankIndex);
      m_animator.SetTrigger (ms_onSkillRankIndexChangedAnimationTrigger);
    }
  }
}
