/*
 * Shows one perk description for a given rank and perk index, and mirrors an active flag into its
 * animator's "IsActive" boolean. The flag is stored as well as applied, so OnEnable can apply it
 * again if the animator was not yet initialized when the flag was set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu ("UI/Menus/Profile Menu/Perk Item")]
public class PerkItem : UIBehaviour
{
  private static readonly int ms_isActiveAnimationBoolean = Animator.StringToHash ("IsActive");
  private static readonly int ms_onStartAnimationTrigger = Animator.StringToHash ("OnStart");

  [SerializeField]
  private TextMeshProUGUI[] m_descriptionTexts;

  private Animator m_animator;
  private bool m_isActive;

  public bool isActive
  {
    set
    {
      m_isActive = value;
      ApplyActiveState ();
    }
  }

  /// <summary>
  /// Every non-null text slot receives the same description from the skill rank manager. Empty
  /// slots in the array are skipped.
  /// </summary>
  public void Init (int rankIndex, int perkIndex)
  {
    var description = lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetPerkDescription (rankIndex, perkIndex);
    for (var i = 0; i < m_descriptionTexts.Length; i++)
    {
      if (m_descriptionTexts[i] != null)
      {
        m_descriptionTexts[i].text = description;
      }
    }
  }

  public void StartAnimations ()
  {
    m_animator.SetTrigger (ms_onStartAnimationTrigger);
  }

  protected override void Awake ()
  {
    base.Awake ();
    m_animator = GetComponent<Animator> ();
    m_isActive = false;
  }

  protected override void OnEnable ()
  {
    base.OnEnable ();
    ApplyActiveState ();
  }

  /// <summary>
  /// The write is skipped while the animator is not initialized. Later calls from OnEnable or from
  /// the setter apply the stored value.
  /// </summary>
  private void ApplyActiveState ()
  {
    if (m_animator.isInitialized)
    {
      m_animator.SetBool (ms_isActiveAnimationBoolean, m_isActive);
    }
  }
}
