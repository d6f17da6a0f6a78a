/*
 * Shows one bonus cell (image, points text, optional ribbons) and drives its Animator through
 * catch, miss and skip-in triggers. Set records the bonus type and remaining moves for subclasses
 * to use. OnCatch runs the overridable OnCatchRoutine, while OnMissed fires the miss trigger and
 * then waits for layer 0's current state to finish before destroying the object. Awake fetches the
 * Animator, so it must have run before any animator call.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BonusCellView : MonoBehaviour
{
	[SerializeField]
	protected Image m_image;
	[SerializeField]
	protected TextMeshProUGUI m_pointsText;

	[SerializeField]
	protected GameObject m_goRibbons;

	[SerializeField]
	protected float m_onCatchAnimationStartingDelay;
	protected Animator m_animator;
	protected Canvas m_canvas;

	protected GameEnums.BonusType m_eBonusType;
	protected int m_nRemainingMoves;
	protected bool m_bSkipActivated;

	protected static readonly int ms_animationOnCatchTrigger = Animator.StringToHash("OnCatch");
	protected static readonly int ms_animationOnMissedTrigger = Animator.StringToHash("OnMissed");
	protected static readonly int ms_animationSkipCellInTrigger = Animator.StringToHash("SkipCellIn");
	protected static readonly int ms_animationFromMultiplierBool = Animator.StringToHash("IfMultiplier");

	// FUNCTIONS

	public virtual void Set(GameEnums.BonusType eBonusType, int nRarity, int nRemainingMoves)
	{
		m_eBonusType = eBonusType;
		m_nRemainingMoves = nRemainingMoves;
	}

	/// <summary>
	/// The flag is set even when the animator is inactive, so a subclass catch routine (as in
	/// BonusPointCellView) can still skip its delayed reveal.
	/// </summary>
	public void SkipCellIn()
	{
		if (m_animator.isActiveAndEnabled)
		{
			m_animator.SetTrigger(ms_animationSkipCellInTrigger);
		}
		m_bSkipActivated = true;
	}

	public void SetFromMultiplier(bool bFromMultiplier)
	{
		if (bFromMultiplier)
		{
			m_animator.SetBool(ms_animationFromMultiplierBool, true);
		}
	}

	public virtual void OnCatch()
	{
		// A coroutine cannot start on an inactive object, so an inactive cell is destroyed at once
		// instead of animating.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(OnCatchRoutine());
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public virtual void OnMissed()
	{
		if (m_animator.isActiveAndEnabled)
		{
			m_animator.SetTrigger(ms_animationOnMissedTrigger);
		}
		
		// Same rule as OnCatch: without an active object there is no coroutine to wait on, so
		// destruction is immediate.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DestroyObjectWhenAnimationHasEnded());
		}
		else
		{
			Destroy(gameObject);
		}
	}

	protected virtual IEnumerator OnCatchRoutine()
	{
		yield return null;
	}

	// MONOBEHAVIOUR

	private void Awake()
	{
		m_animator = GetComponent<Animator>();
	}
	
	/// <summary>
	/// Skips one frame so the trigger set just before is applied, then polls each frame until layer
	/// 0 is not transitioning and its state's normalizedTime reaches 1; a looping state passes this
	/// once its first cycle completes.
	/// </summary>
	private IEnumerator DestroyObjectWhenAnimationHasEnded()
	{
		yield return null;
	
		bool hasAnimationEnded = false;
	
		while (!hasAnimationEnded)
		{
			if (!m_animator.IsInTransition(0))
			{
				AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
				if (stateInfo.normalizedTime >= 1)
				{
					hasAnimationEnded = true;
				}
			}
			yield return null;
		}
		Destroy(gameObject);
	}
}
