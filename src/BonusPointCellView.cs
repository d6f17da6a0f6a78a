/*
 * Specialises the bonus cell for points, multiplier and extra bonuses: Set writes the label from
 * game parameters, and UpdateRemainingMovesFX pulses the alpha of cells with one or two moves
 * left. The catch routine clears that pulse, optionally hides the visuals for a delay and shows
 * them again, prefixes points with "+", then plays the catch animation on the MenuFX sorting
 * layer. If a catch listener is registered it is called and the object is left alive; otherwise
 * the object destroys itself once the animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusPointCellView : BonusCellView
{
	public delegate void OnBonusCatch();
	public OnBonusCatch onBonusCatchEvent;

	// FUNCTIONS

	public override void Set(GameEnums.BonusType eBonusType, int nRarity,int nRemainingMoves)
	{
		base.Set(eBonusType, nRarity, nRemainingMoves);

		switch (eBonusType)
		{
			case GameEnums.BonusType.Points:
				// A negative rarity carries a literal value, so -25 shows "25"; zero or above
				// indexes the score table, so rarity 2 shows scorePoints[2].
				if (nRarity < 0)
				{
					m_pointsText.text = (-nRarity).ToString();
				}
				else
				{
					int[] scorePoints = lwSingletonMonoBehaviour<GameSingleton>.instance.GetScorePointsCellPoints(false);
					m_pointsText.text = scorePoints[nRarity].ToString();
				}
				break;

			case GameEnums.BonusType.Multipliers:
				// Rarity indexes the multiplier table, so a value of 3 there is shown as "x3".
				m_pointsText.text = "x" + GameParams.SCORE_SYSTEM.nMultiplierValue[nRarity];
				break;

			case GameEnums.BonusType.Extra:
				LevelModel levelModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel;
				// Timed levels show the bonus time value; every other level shows the soft
				// currency value.
				if (levelModel.HasOptionsDefined(Level.Options.Timed))
					m_pointsText.text = GameParams.TIMED_LEVEL.bonusTimeValue.ToString();
				else
					m_pointsText.text = GameParams.GRID_BONUS.softCurrencyValue.ToString();
				break;
		}
	}
	
	public void UpdateRemainingMovesFX(float fAlphaMax)
	{
		// Only 1 or 2 remaining moves start an effect; the first argument is 0.25 times the moves
		// (0.25 or 0.5) and alpha ranges from 40% of fAlphaMax up to fAlphaMax.
		switch (m_nRemainingMoves)
		{
			case 1:
			case 2:
				lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng(gameObject);
				// Clearing first keeps repeated calls from stacking several infinite pulses.
				effectMgr.ClearFx();

				float fMin = fAlphaMax * 0.4f;

				// this effect never stops
				effectMgr.AddEffect(new lwEffectCanvasGroupAlphaTint(0.25f*m_nRemainingMoves, fMin, fAlphaMax, lwEffectMgr.LoopType.Infinite));
				break;

			default:
				break;
		}
	}

	protected override IEnumerator OnCatchRoutine()
	{
		
		// The pulse loops forever, so it is cleared and its manager removed before the catch
		// animation plays.
		lwEffectMgr mgr = GetComponent<lwEffectMgr>();
		if(mgr != null)
		{
			mgr.ClearFx();
			Destroy(mgr);
		}
		
		// The hide, wait and show sequence only runs when SkipCellIn was not called; a zero or
		// negative delay shows the visuals again in the same frame.
		if(!m_bSkipActivated)
		{
			m_image.enabled = false;
			m_pointsText.enabled = false;
			if (m_goRibbons != null)
			{
				m_goRibbons.SetActive(false);
			}
			
			if (m_onCatchAnimationStartingDelay > 0f)
				yield return new WaitForSeconds(m_onCatchAnimationStartingDelay);
			
			m_image.enabled = true;
			m_pointsText.enabled = true;
			if (m_goRibbons != null)
			{
				m_goRibbons.SetActive(true);
			}
		}

		if(m_eBonusType == GameEnums.BonusType.Points)
		{
			// Only point bonuses get the "+" prefix; multiplier and extra labels stay unchanged.
			m_pointsText.text = "+" + m_pointsText.text;
		}
		m_animator.SetTrigger(ms_animationOnCatchTrigger);
		SelreniaTools.SetSorting(gameObject, "MenuFX", 0);


		// When a listener is set this routine does not destroy the object.
		if (onBonusCatchEvent != null)
			onBonusCatchEvent();
		else
			yield return DestroyObjectWhenAnimationHasEnded();
	}

	// MONOBEHAVIOUR

	private void Awake()
	{
		m_animator = GetComponent<Animator>();
	}
	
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
