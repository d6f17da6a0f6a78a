/*
 * Displays a card's level and collection progress, and keeps both current by listening to the
 * bound model's level-up and occurrence-change events. Init binds the model through SetModel,
 * which moves both subscriptions from the old model to the new one. It hides the object when given
 * no model and otherwise fills both texts. OnDestroy binds null so the view stops listening before
 * it goes away. Subclasses can override LevelUp and UpdateProgress, which the model events call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using System;

public class CardView : BaseView<CardModel> {
	[Serializable]
	public class FramePerQualityArray : lwEnumArray<CardAsset.Quality, Image> {}
	[Serializable]
	public class SpritePerQualityArray : lwEnumArray<CardAsset.Quality, Sprite> {}
	[Serializable]
	public class ColorPerQualityArray : lwEnumArray<CardAsset.Quality, Color> {}

	//--- Delegate ---------------------------------------------------------
	public delegate void OnClickCallback(CardView card);


	//--- Attributs -------------------------------
	[SerializeField] protected Animator	m_animator           = null;
	[SerializeField] protected TextMeshProUGUI m_txtLevel    = null;
	[SerializeField] protected TextMeshProUGUI m_txtProgress = null;

	protected CardModel			m_cardModel			= null;
	private Action				m_cbkLevelUpComplete;

	//----------------------------


	//--- Properties ---
	public CardModel		model { get { return m_cardModel; } }


	//--- Methods ---
	public virtual void OnLevelUpComplete() {
		if (m_cbkLevelUpComplete != null)
			m_cbkLevelUpComplete();
	}
	protected void Init(CardModel card, Action cbkLevelUpComplete) {
		SetModel(card);

		// A null card still goes through SetModel first, so the previous model's handlers are
		// removed before the object is hidden.
		if (card == null) {
			gameObject.SetActive(false);
			return;
		}
		else {
			gameObject.SetActive(true);
		}

		m_cbkLevelUpComplete = cbkLevelUpComplete;

		// Locked cards show neither the level text nor the progress text, but both texts are still
		// filled below.
		m_txtLevel.gameObject.SetActive(!m_cardModel.bIsLocked);
		m_txtProgress.gameObject.SetActive(!m_cardModel.bIsLocked);

		UpdateLevelText();
		UpdateProgress();
	}
	protected virtual void LevelUp() {
		UpdateLevelText();
		UpdateProgress();
	}
	private void UpdateLevelText() {
		// nLevel is shown one-based: a stored level of 0 displays as 1.
		m_txtLevel.text = (m_cardModel.nLevel+1).ToString();
	}
	protected virtual void UpdateProgress() {
		int nCurrRequired = m_cardModel.GetCurrentCardsRequired(1);
		// An int.MaxValue requirement is treated like the max-level flag. Otherwise the text reads
		// owned/required, for example 3/10.
		if (m_cardModel.bHasReachedMaxLevel || nCurrRequired == int.MaxValue)
			m_txtProgress.text = "MAX";
		else
			m_txtProgress.text = m_cardModel.nOccurrencesCount + "/" + nCurrRequired;
	}


	protected override void OnDestroy() {
		SetModel(null);
		base.OnDestroy();
	}
	private void SetModel(CardModel cardModel) {
		// Passing the model that is already bound returns early, so repeated Init calls with one
		// model never add a second subscription.
		if (cardModel != m_cardModel) {
			if (m_cardModel != null) {
				m_cardModel.onLevelUp			-= LevelUp;
				m_cardModel.onOccurrencesChanged-= UpdateProgress;
			}

			m_cardModel = cardModel;
			base.SetModel(m_cardModel);

			if(m_cardModel != null) {
				m_cardModel.onLevelUp			+= LevelUp;
				m_cardModel.onOccurrencesChanged+= UpdateProgress;
			}
		}
	}
}
