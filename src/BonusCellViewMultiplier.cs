/*
 * Moves a bonus cell from the grid to the HUD multiplier along a sinus path, then destroys it.
 * Awake subscribes to the sibling BonusPointCellView's catch event, which schedules a fallback
 * destroy after three seconds. OnMoveAnimationStarts runs the move coroutine.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BonusPointCellView))]
public class BonusCellViewMultiplier : MonoBehaviour
{
	#region member

	[SerializeField]
	private float m_movementDuration = 0.0f;

	[SerializeField]
	private float m_sinusFactor = 0.0f;

	#endregion

	#region Methods

	public void OnMoveAnimationStarts()
	{
		StartCoroutine(MoveRoutine());
	}

	#endregion

	#region Unity Functions

	void Awake()
	{
		BonusPointCellView point = GetComponent<BonusPointCellView>();
		point.onBonusCatchEvent += DestroyMeIfSomethingGoesWrong;
	}

	void DestroyMeIfSomethingGoesWrong()
	{
		// If something goes wrong, avoid useless plop during level complete or level failed.
		Destroy(gameObject, 3f);
	}

	#endregion

	#region Coroutine

	IEnumerator MoveRoutine()
	{
		ClassicHUD classicHud = GameSingleton.instance.context.currentLevelView.GetHud<ClassicHUD>();

		RectTransform rectTransform = GetComponent<RectTransform>();
		// The parent held before reparenting is the start point of the move.
		Transform startTransform = rectTransform.parent;

		// Change parent to be able to move between GridView and HUD.
		rectTransform.SetParent(classicHud.transform, true);

		// The object is destroyed only after the move finishes. Duration and sinus factor come
		// from the serialized fields, which default to zero.
		yield return SelreniaTools.SinusMove(
				rectTransform,
				startTransform,
				classicHud.multiplier.transform,
				m_movementDuration,
				m_sinusFactor
			);

		Destroy(gameObject);
	}

	#endregion
}
