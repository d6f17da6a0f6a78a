/*
 * Base class for power card views. It caches the Animator in Awake and holds the controller that
 * subclasses create in their Init. It also provides show and hide, preparation for activation, and
 * a blink warning. Subclasses call the base versions of Init, ActivatePower and OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class PowerView
	: MonoBehaviour
{
	protected Animator m_animator;
	protected PowerUpController m_controller = null;

    protected int m_nPowerIndex;

	public virtual void Init(PowerUpManager.EventDelegate cbkEvent, int nPowerIndex, PowerUpParameters parameters)
	{
        m_nPowerIndex = nPowerIndex;
    }

	public virtual void Enable(bool bEnable)
	{
		if (gameObject != null)
		{
			gameObject.SetActive(bEnable);
			// Showing or hiding the card also clears any rotation.
			transform.rotation = Quaternion.identity;
		}
	}

	public virtual void ActivatePower(int nCellId)
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);

		// Clear previous animations
		var effectManager = GetComponent<lwEffectMgr>();
		if (effectManager != null)
		{
			effectManager.ClearFx(true);
			Destroy(effectManager);
		}

		SelreniaTools.SetSorting(gameObject, "MenuFX", 0, false);
	}

	public virtual void RollOverPower(bool bOver, int nCellId, GridModel gridModel, CellArrayView cellsView, GridView.ClueViewInitFlags turningFlags)
    {
    }

	public void Blink(int nRemainingMoves)
	{
		// Only one or two remaining moves start a ping-pong alpha blink lasting 0.25 seconds per
		// move, so 2 gives 0.5 seconds and 1 gives 0.25 seconds. Any other value leaves existing
		// effects untouched.
		switch (nRemainingMoves)
		{
			case 1:
			case 2:
				var effectManager = lwEffectMgr.GetGameObjectEffectMng(gameObject);
				effectManager.ClearFx(true);
				effectManager.AddEffect(new lwEffectCanvasGroupAlphaTint(
					animDuration: 0.25f * nRemainingMoves,
					alphaMax: 0.4f,
					loopType: lwEffectMgr.LoopType.PINGPONG
					));
				break;
        }
	}

	protected virtual void Awake()
    {
		m_animator = GetComponent<Animator>();
	}

	protected virtual void OnDestroy()
	{
		m_animator = null;
		m_controller = null;
	}
}
