using System.Collections;
using UnityEngine;

/// <summary>
/// Time bonus: plays its catch animation, flies to the timer, then plays a landing animation.
/// </summary>
[RequireComponent(typeof(BonusPointCellView))]
public class BonusCellViewTime : MonoBehaviour
{
	#region Privates Constant

	private static readonly int ms_powerUpLandAnimationTrigger = Animator.StringToHash("OnLand");

	#endregion

	#region member

	[SerializeField]
	private BonusTimeText m_bonusTimeText;

	private Animator m_animator;

	#endregion

	#region Unity Functions

	void Awake()
	{
		m_animator = GetComponent<Animator>();
		BonusPointCellView point = GetComponent<BonusPointCellView>();
		point.onBonusCatchEvent += OnCatch;
	}

	#endregion

	#region Methods

	void OnCatch()
	{
		// Ugly structure: because the Bonus Time must be catch with the timer.
		StartCoroutine(OnCatchRoutine());
	}

	#endregion

	#region Coroutine

	IEnumerator OnCatchRoutine()
	{
		// Display new time.
		m_bonusTimeText.gameObject.SetActive(true);
		m_bonusTimeText.Init();

		// Wait for animation to be played.
		yield return null;
		yield return new lwWaitForAnimationEnd(m_animator);

		ClassicHUD classicHud = GameSingleton.instance.context.currentLevelView.GetHud<ClassicHUD>();

		RectTransform rectTransform = GetComponent<RectTransform>();
		Transform startTransform = rectTransform.parent;

		// Change parent to be able to move between GridView and HUD.
		rectTransform.SetParent(classicHud.transform, true);

		yield return SelreniaTools.SinusMove(
				rectTransform,
				startTransform,
				classicHud.timeCounter.powerLandTransform,
				0.5f,
				0.4f
			);

		// The timer is notified when the bonus lands, not when it is caught, so the time is added
		// on arrival.
		classicHud.timeCounter.OnPowerUpTimeBonusLand();
		// Play this powerup landed animation.
		m_animator.SetTrigger(ms_powerUpLandAnimationTrigger);

		// Wait for animation to be played.
		yield return null;
		// Waits one frame again so the landing trigger is picked up before the end wait.
		yield return new lwWaitForAnimationEnd(m_animator);

		Destroy(gameObject);
	}

	#endregion
}
