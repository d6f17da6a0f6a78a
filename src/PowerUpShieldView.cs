/*
 * Card view for the shield power. It shows the error count, and on activation plays a sound, has
 * the controller raise AddShield and fires the activation trigger. OnShieldToUi moves the card
 * under the HUD's shield beacon and slides it to the beacon's anchor, firing the landing trigger
 * on arrival. OnAnimatorOver raises ShieldLand through the controller and destroys the card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpShieldView
	: PowerView
{
	[SerializeField]
	private TextMeshProUGUI m_txtCounter = null;

	private PowerUpShieldParameters m_params;

	// Animation events names
	private static readonly int ms_powerUpActivationAnimationTrigger = Animator.StringToHash("OnActivation");

	private static readonly int ms_shieldLandingAnimationTrigger = Animator.StringToHash("OnShieldLanding");

	public override void Init(PowerUpManager.EventDelegate cbkEvent, int nPowerIndex, PowerUpParameters parameters)
	{
		base.Init(cbkEvent, nPowerIndex, parameters);

        m_controller = new PowerUpShieldController(cbkEvent);
		m_params = parameters as PowerUpShieldParameters;

        m_txtCounter.text = m_params.errorCount.ToString();
    }

	public override void ActivatePower(int nCellId)
	{
		base.ActivatePower(nCellId);

		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.ShieldTriggered);

		m_controller.ActivatePower(nCellId, m_params);
		m_animator.SetTrigger(ms_powerUpActivationAnimationTrigger);
	}

	#region Callbacks
	public void OnShieldToUi()
	{
		var shieldRectTransform = GetComponent<RectTransform>();

		// Move the card above everything else to show where it's moving.
		shieldRectTransform.SetParent(lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.GetHud<ClassicHUD>().m_shieldBeaconTransform, true);

		// Unity cannot start a coroutine on an inactive object, so an inactive card is only
		// reparented.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		StartCoroutine(
			SelreniaTools.SinusMove(shieldRectTransform,
								  shieldRectTransform.anchoredPosition,
								  Vector2.zero,
								  0.4f,
								  0.4f,
								  0f,
								  OnShieldLanding));
	}

	public void OnAnimatorOver()
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.BoostDroped);
		m_controller.AnimatorOver(m_params);
		Destroy(gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		m_params = null;
	}

	private void OnShieldLanding()
	{
		m_animator.SetTrigger(ms_shieldLandingAnimationTrigger);
	}
	#endregion
}
