/*
 * Builds the card for one skill rank. Init fills the titles and the min/max range from the skill
 * rank manager and creates one PerkItem per perk under the perk parent. The boolean setters write
 * animator parameters, isActive also pushes its value to every perk, and StartAnimations triggers
 * this item and all its perks. Init must run before isActive or StartAnimations, because both loop
 * over the perk array that Init creates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu ("UI/Menus/Profile Menu/Skill Rank Item")]
public class SkillRankItem : UIBehaviour
{
  private static readonly int ms_isCurrentAnimationBoolean = Animator.StringToHash ("IsCurrent");
  private static readonly int ms_isNextAnimationBoolean = Animator.StringToHash ("IsNext");
  private static readonly int ms_isActiveAnimationBoolean = Animator.StringToHash ("IsActive");
  private static readonly int ms_onStartAnimationTrigger = Animator.StringToHash ("OnStart");

  [SerializeField]
  private TextMeshProUGUI[] m_titleTexts;

  [SerializeField]
  private TextMeshProUGUI m_rangeMinValueText;
  [SerializeField]
  private TextMeshProUGUI m_rangeMaxValueText;

  [SerializeField]
  private GameObject m_perkItemPrefab;
  [SerializeField]
  private RectTransform m_perkItemsParentTransform;

  [SerializeField]
  private Animator m_animator;

  private PerkItem[] m_perkItems;

  /// <summary>
  /// The state properties are write-only and go straight to the animator, so nothing on this
  /// component can read them back.
  /// </summary>
  public bool isCurrent
  {
    set
    {
      m_animator.SetBool (ms_isCurrentAnimationBoolean, value);
    }
  }

  public bool isNext
  {
    set
    {
      m_animator.SetBool (ms_isNextAnimationBoolean, value);
    }
  }

  public bool isActive
  {
    set
    {
      m_animator.SetBool (ms_isActiveAnimationBoolean, value);
      for (var i = 0; i < m_perkItems.Length; i++)
      {
        m_perkItems[i].isActive = value;
      }
    }
  }

  public void Init (int nRankIndex)
  {
    var gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
    var rankName = gameSingleton.skillRankManager.GetRankName (nRankIndex);
    for (var i = 0; i < m_titleTexts.Length; ++i)
    {
      m_titleTexts[i].text = rankName;
    }

    int rankMinValue, rankMaxValue;
    // The manager fills both bounds, and they are shown as plain integers.
    gameSingleton.skillRankManager.GetRankRange (nRankIndex, out rankMinValue, out rankMaxValue);
    m_rangeMinValueText.text = rankMinValue.ToString ();
    m_rangeMaxValueText.text = rankMaxValue.ToString ();
    var perkCount = gameSingleton.skillRankManager.GetPerkCount (nRankIndex);
    // At least one perk item is always created. With perkCount 0 or less, the array has length 1
    // and the loop runs once for index 0. With 3, it creates indices 0, 1 and 2.
    m_perkItems = new PerkItem[Mathf.Max (1, perkCount)];
    for (int nPerkIndex = 0; nPerkIndex < perkCount || nPerkIndex == 0; ++nPerkIndex)
    {
      var perkItemObject = GameObject.Instantiate (m_perkItemPrefab);
      var perkItemTransform = perkItemObject.GetComponent<RectTransform> ();
      // Passing false keeps the prefab's local layout under the perk parent.
      perkItemTransform.SetParent (m_perkItemsParentTransform, false);
      var perkItem = perkItemTransform.GetComponent<PerkItem> ();
      perkItem.Init (nRankIndex, nPerkIndex);
      m_perkItems[nPerkIndex] = perkItem;
    }
  }

  public void StartAnimations ()
  {
    // This item's trigger fires first, then each perk's own OnStart trigger in array order.
    m_animator.SetTrigger (ms_onStartAnimationTrigger);
    for (var i = 0; i < m_perkItems.Length; i++)
    {
      m_perkItems[i].StartAnimations ();
    }
  }
}
