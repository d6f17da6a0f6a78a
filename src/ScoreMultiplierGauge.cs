/*
 * Shows the score multiplier bonus. When GameStats reports a multiplier above 1, the component
 * shows the value, fires the activation trigger and runs a coroutine. Until the remaining bonus
 * duration reaches zero, the coroutine mirrors it into a fill image, a rotating effect root and an
 * animator float. The duration at activation is the reference for the fill fraction. The component
 * listens to the stats event only while enabled. An error stops the countdown and zeroes the
 * remaining duration in the shared stats. The shield methods only pass the charge count and add or
 * remove triggers to the animator, which Awake fetches from the same object.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ScoreMultiplierGauge : MonoBehaviour 
{
	[SerializeField]	private TextMeshProUGUI			m_txtMultiplier			= null;
	[SerializeField]	private Image					m_imgFillGauge			= null;
	[SerializeField]	private RectTransform			m_rtGaugeFxRoot			= null;


	/// <summary>
	/// Parameter names are hashed once so the animator calls skip string lookups.
	/// </summary>
	private static readonly int	ms_activationAnimationTrigger	= Animator.StringToHash("OnActivation");
	private static readonly int	ms_countdownAnimationFloat		= Animator.StringToHash("Countdown");
	private static readonly int	ms_onErrorAnimationTrigger		= Animator.StringToHash("OnError");
	private static readonly int	ms_shieldCountAnimationInteger	= Animator.StringToHash("ShieldCount");
	private static readonly int	ms_onShieldAddedAnimationTrigger= Animator.StringToHash("OnShieldAdded");
	private static readonly int	ms_onShieldRemovedAnimationTrigger= Animator.StringToHash("OnShieldRemoved");

	private Animator	m_animator				= null;
	private Coroutine	m_updateGaugeVisualRoutine = null;
	private float		m_referenceDuration		= 0f;

	//==========================================================================================
	//
	//==========================================================================================
	public void OnError()
	{
		// Acts only while a countdown handle is held; otherwise an error leaves the stats and the
		// animator unchanged.
		if(m_updateGaugeVisualRoutine != null)
		{
			StopCoroutine(m_updateGaugeVisualRoutine);
			lwSingletonMonoBehaviour<GameSingleton>.instance.stats.bonusScoreMultiplierRemainingDuration	= 0f;

			m_animator.SetTrigger(ms_onErrorAnimationTrigger);
			m_animator.SetFloat(ms_countdownAnimationFloat, 0f);
		}
	}

	//==========================================================================================
	//
	//==========================================================================================
	public void UpdateShield(int chargeCount, bool isError)
	{
		m_animator.SetInteger(ms_shieldCountAnimationInteger, chargeCount);

		if(isError)
		{
			m_animator.SetTrigger(ms_onShieldRemovedAnimationTrigger);
		}
		else
		{
			m_animator.SetTrigger(ms_onShieldAddedAnimationTrigger);
		}
	}

	//==========================================================================================
	protected void Awake()
	{
		m_animator	= GetComponent<Animator>();
	}

	//==========================================================================================
	protected void OnEnable()
	{
		// Drops any handle left over from an earlier enable period so OnError does not act on a
		// stale coroutine.
		m_updateGaugeVisualRoutine	= null;

		lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onScoreMultiplierUpdated += OnScoreMultiplierUpdated;
	}

	//==========================================================================================
	protected void OnDisable()
	{
		// Checks that the singleton and its stats still exist before unsubscribing, since they may
		// already be gone when this component is disabled.
		if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() && (lwSingletonMonoBehaviour<GameSingleton>.instance.stats != null))
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onScoreMultiplierUpdated -= OnScoreMultiplierUpdated;
		}
	}

	//==========================================================================================
	private void OnScoreMultiplierUpdated(int nOldValue, int nNewValue)
	{
		// Values of 1 or less are ignored, and the gauge keeps its current state. A new activation
		// restarts the countdown and takes a fresh reference duration.
		if(nNewValue > 1)
		{
			m_txtMultiplier.text	= nNewValue.ToString();

			m_animator.SetTrigger(ms_activationAnimationTrigger);

			m_referenceDuration	= lwSingletonMonoBehaviour<GameSingleton>.instance.stats.bonusScoreMultiplierRemainingDuration;

			if(m_updateGaugeVisualRoutine != null)
			{
				StopCoroutine(m_updateGaugeVisualRoutine);
			}

			m_updateGaugeVisualRoutine	= StartCoroutine(UpdateGaugeVisualRoutine());
		}
	}

	//==========================================================================================
	private IEnumerator UpdateGaugeVisualRoutine()
	{
		GameStats	stats					= lwSingletonMonoBehaviour<GameSingleton>.instance.stats;

		m_animator.SetFloat(ms_countdownAnimationFloat, stats.bonusScoreMultiplierRemainingDuration);

		while(stats.bonusScoreMultiplierRemainingDuration > 0f)
		{
			// Waits one frame before each sample, so the first fill update happens on the frame
			// after activation.
			yield return null;

			float	fRemainingDuration	= stats.bonusScoreMultiplierRemainingDuration;

			m_animator.SetFloat(ms_countdownAnimationFloat, fRemainingDuration);

			// For example, a reference of 10 s with 4 s remaining gives a lerp of 0.4, a fill of
			// 0.6 and a rotation of 144°. If the remaining time has grown to the reference or
			// beyond, the gauge shows empty and unrotated.
			float	fLerp	= Mathf.Clamp01(fRemainingDuration / m_referenceDuration);

			if(fLerp >= 1f)
			{
				m_imgFillGauge.fillAmount						= 0f;
				m_rtGaugeFxRoot.transform.localRotation			= Quaternion.identity;
			}
			else
			{
				m_imgFillGauge.fillAmount						= 1f - fLerp;
				m_rtGaugeFxRoot.transform.localRotation			= Quaternion.Euler(0f, 0f, fLerp * 360f);
			}
		}

		// Cleared when the countdown ends on its own, so a later OnError does nothing.
		m_updateGaugeVisualRoutine	= null;
	}
}
