/*
 * Card view for the reveal power. Rolling over it previews the shape: it spawns highlight images
 * on the card that fly to each target cell, and rolling out sends them back to the card, where
 * they are destroyed. Activation plays a sound, asks the controller to raise the Reveal event and
 * fires the activation trigger. OnAnimatorOver lets the controller finish and then destroys the
 * card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PowerUpRevealView
	: PowerView
{
	[SerializeField]
	private Image m_imgPowerIcon = null;

	private PowerUpRevealParameters m_params;
	/// <summary>
	/// Null while no preview is shown; this doubles as the guard that stops highlights being built
	/// twice.
	/// </summary>
	List<Image> m_imgHighlights = null;

	private static readonly int ms_powerUpActivationAnimationTrigger = Animator.StringToHash("OnActivation");

	private static readonly int ms_onRollOverAnimationBoolean = Animator.StringToHash("OnRollOver");

	/// <summary>
	/// Returns null for a negative cell id, which is GetCellPosition's skip value. A null rtParent
	/// parents the highlight to the target cell itself. Each highlight starts rotated 50 degrees
	/// per position index, and HighlightRoutine turns it back to upright.
	/// </summary>
	public static Image AddHighlight(int nCellId, int nPosIndex, bool bMoveToCellPos, CellArrayView cellsView, RectTransform rtParent)
    {
		if (nCellId < 0)
			return null;

		if (rtParent == null)
			rtParent = cellsView.GetCell(nCellId).GetComponent<RectTransform>();

        var image = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<Image>("PowerUpExtras", (int)GameEnums.PowerUpExtraPrefabs.RevealHighlight));
        var rt = image.rectTransform;

        lwTools.SetParent(rt, rtParent);
        rt.localRotation = Quaternion.Euler(0f, 0f, 50f * nPosIndex);
        // The highlight becomes the first sibling, so it draws beneath the parent's other
        // children.
        rt.SetAsFirstSibling();
        rt.sizeDelta = cellsView.GetCellSize(nCellId);
        SelreniaTools.SetSorting(image.gameObject, null, 2);

        if (bMoveToCellPos)
        {
            // The move coroutine runs on the game singleton, so it keeps going if this view is
            // disabled or destroyed.
            lwSingletonMonoBehaviour<GameSingleton>
                .instance
                .StartCoroutine(HighlightRoutine(
                    image,
                    cellsView.GetCellPosition(nCellId)));
        }
        else
        {
            // Without a move, the highlight stays where it was parented and is removed after half
            // a second.
            UnityEngine.Object.Destroy(image.gameObject, 0.5f);
        }

        return image;
    }

    public override void Init(PowerUpManager.EventDelegate cbkEvent, int nPowerIndex, PowerUpParameters parameters)
	{
		base.Init(cbkEvent, nPowerIndex, parameters);

        m_controller = new PowerUpRevealController(cbkEvent);
		m_params = parameters as PowerUpRevealParameters;

        // Uses m_nPowerIndex, which base.Init has just set, so base.Init must run first.
        m_imgPowerIcon.sprite = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentCardModel.GetCurrentPowerIcon(m_nPowerIndex);
        m_imgPowerIcon.SetNativeSize();
    }

	public override void ActivatePower(int nCellId)
	{
		base.ActivatePower(nCellId);

		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.RevealBoostShapeAndRand);

		m_controller.ActivatePower(nCellId, m_params);
		m_animator.SetTrigger(ms_powerUpActivationAnimationTrigger);
	}

	public override void RollOverPower(bool bOver, int nCellId, GridModel gridModel, CellArrayView cellsView, GridView.ClueViewInitFlags turningFlags)
	{
		// Random has no previewable shape, so it only plays its own sound.
		if (m_params.eDirection == PowerUpRevealParameters.Direction.Random)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.RevealBoostRand);
			return;
		}

		// Play sound
		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.RevealBoostShape);

		if (!gameObject.activeSelf)
			gameObject.SetActive(true);

		// Animate Power card
		m_animator.SetBool(ms_onRollOverAnimationBoolean, bOver);

        // Highlight cells
        if (bOver && m_imgHighlights == null)
        {
            m_imgHighlights = new List<Image>();
            int nLoopCount = m_params.GetCellLoopCount();
            int nDistCell = 0;
            int nCount = m_params.GetCount();

            for (int n = 0; n < nCount; ++n)
            {
                // Centers the index on the origin: a count of 5 gives -2 to 2, and a count of 4
                // gives -2 to 1.
                int nOffset = n - (nCount / 2);
                for (int nLoop = 0; nLoop < nLoopCount; ++nLoop)
                {
                    // bCheckDrawn is false, so cells that are already drawn are still highlighted
                    // in the preview.
                    int nCellPos = PowerUpRevealController.GetCellPosition(gridModel, m_params, nCellId, false, nOffset, nLoop, turningFlags, out nDistCell);

					if (nCellPos < 0)
						continue;

                    // Parenting to the card makes each highlight start on the card before flying
                    // to its cell.
                    var highlight = AddHighlight(nCellPos, nOffset, true, cellsView, GetComponent<RectTransform>());

                    if (highlight != null)
                    {
                        m_imgHighlights.Add(highlight);
					}
				}
            }
        }
        // Unhighlight
        else if (!bOver && m_imgHighlights != null)
		{
			for (int n = 0; n < m_imgHighlights.Count; ++n)
            {
				// Each highlight flies back to the card and destroys itself. The list is dropped
				// at once, so the next rollover builds a fresh set.
				StartCoroutine(HighlightRoutine(m_imgHighlights[n], transform.position, true));
            }
			m_imgHighlights.Clear();
			m_imgHighlights = null;
		}
    }

	#region Callbacks
	public void OnAnimatorOver()
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.BoostDroped);
		m_controller.AnimatorOver(m_params);
		Destroy(gameObject);
	}

	protected override void OnDestroy()
	{
		m_params = null;

		base.OnDestroy();
	}
    #endregion

    #region Private Methods
    /// <summary>
    /// Moves with a smoothstep over 0.1 seconds and eases the rotation to identity. At the end it
    /// either destroys the image or snaps it exactly onto the target.
    /// </summary>
    private static IEnumerator HighlightRoutine(Image image, Vector2 vTarget, bool bEndDestroy = false)
    {
        var tr = image.transform;
        var vStart = (Vector2)tr.position;
        var qStart = tr.localRotation;
        float fDuration = 0.1f;
        float fStartTime = Time.time;
        float fEndTime = fStartTime + fDuration;

        // Stops one frame before the end time and stops early if the transform has been destroyed.
        while (Time.time + Time.deltaTime < fEndTime && tr != null)
        {
            // fEndTime - fDuration equals the start time, so this is elapsed time divided by the
            // duration.
            float fLerp = (Time.time + fDuration - fEndTime) / fDuration;
            tr.position = new Vector3(Mathf.SmoothStep(vStart.x, vTarget.x, fLerp), Mathf.SmoothStep(vStart.y, vTarget.y, fLerp));
            tr.localRotation = Quaternion.Lerp(qStart, Quaternion.identity, fLerp);
            yield return null;
        }

        if (bEndDestroy && image != null)
            Destroy(image.gameObject);
        else if (tr != null)
        {
            tr.position = vTarget;
            tr.localRotation = Quaternion.identity;
        }
    }
    #endregion
}
