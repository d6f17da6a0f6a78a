/*
 * Shows a popup that hosts one skill rank item and plays its intro animations, with a tap area
 * that fires the popup's "OnTap" animator trigger. Init has to run before Start, because the Start
 * coroutine reads the item that Init creates. Awake hides the head and foot menus through the game
 * singleton, and OnDestroy turns them back on, so they stay hidden for the whole life of the
 * popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu ("UI/Menus/Profile Menu/Skill Rank Congrats Popup")]
public class CongratsPerksPopup : GameMenu
{
  /// <summary>
  /// The parameter name is hashed once and shared by all instances, so each tap does no string
  /// lookup.
  /// </summary>
  private static readonly int ms_onTapAnimationTrigger = Animator.StringToHash ("OnTap");

  [SerializeField]
  [Header ("Congrats Perks")]
  private Animator m_animator;
  [SerializeField]
  private RectTransform m_tapToContinueRect;

  [SerializeField]
  private RectTransform m_skillRankItemParentTransform;
  private SkillRankItem m_skillRankItem;

  /// <summary>
  /// The prefab must carry both SkillRankItem and RectTransform. Anchors 0..1 with zero position
  /// and zero size delta make the instance fill its parent rect exactly.
  /// </summary>
  public void Init (GameObject rankItemPrefab, int rankIndex)
  {
    var rankItemObject = GameObject.Instantiate (rankItemPrefab);
    m_skillRankItem = rankItemObject.GetComponent<SkillRankItem> ();
    m_skillRankItem.Init (rankIndex);

    var rankItemTransform = rankItemObject.GetComponent<RectTransform> ();
    // Passing false keeps local values, so the anchor and size writes below are relative to the
    // new parent.
    rankItemTransform.SetParent (m_skillRankItemParentTransform, false);
    rankItemTransform.anchorMin = Vector2.zero;
    rankItemTransform.anchorMax = Vector2.one;
    rankItemTransform.anchoredPosition = Vector2.zero;
    rankItemTransform.sizeDelta = Vector2.zero;
  }

  public void ClosePopup ()
  {
    ClosePopup (true);
  }

  protected override void Awake ()
  {
    base.Awake ();
    // The tap listener is wired at runtime on the tap rect. Assigning a fresh list leaves this
    // click entry as the only trigger on that component.
    var eventTrigger = m_tapToContinueRect.gameObject.AddComponent<EventTrigger> ();
    var entry = new EventTrigger.Entry ();
    entry.eventID = EventTriggerType.PointerClick;
    entry.callback.AddListener (OnPointerClick);
    eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry> ()
    {
      entry
    };
    lwSingletonMonoBehaviour<GameSingleton>.instance.headMenu.Enable (false);
    lwSingletonMonoBehaviour<GameSingleton>.instance.footMenu.Enable (false);
  }


  protected override void Start ()
  {
    base.Start ();
    StartCoroutine (InitializeSkillRankItem ());
  }

  /// <summary>
  /// Each menu is restored only if it still exists, so teardown order during scene unload does not
  /// throw here. Only the head menu also replays its Show state.
  /// </summary>
  protected override void OnDestroy ()
  {
    if (m_pGame.headMenu != null)
    {
      m_pGame.headMenu.Enable (true);
      m_pGame.headMenu.PlayState (HeadMenu.AnimState.Show);
    }
    if (m_pGame.footMenu != null)
    {
      m_pGame.footMenu.Enable (true);
    }
    base.OnDestroy ();
  }

  /// <summary>
  /// Waits one frame at a time until the item's animator is initialized, because the setters below
  /// write animator parameters.
  /// </summary>
  private IEnumerator InitializeSkillRankItem ()
  {
    var animator = m_skillRankItem.GetComponent<Animator> ();
    while (!animator.isInitialized)
    {
      yield return null;
    }
    // Setting isActive also pushes the value to every perk item the rank item created.
    m_skillRankItem.isActive = true;
    m_skillRankItem.isCurrent = true;
    m_skillRankItem.StartAnimations ();
  }

  private void OnPointerClick (BaseEventData baseEventData)
  {
    m_animator.SetTrigger (ms_onTapAnimationTrigger);
  }
}
