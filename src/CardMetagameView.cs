/*
 * Shows a card in the metagame menus on top of CardView. For a CardModel it builds the quality
 * frame, the grid, the brick icons and the localized texts. It also sets the animator flags
 * Upgradable, MaxLevel, Locked and New, and the visibility of the progress text, from the model
 * and the Context. Each instance keeps scheduling glitter sparkles through Invoke. The owning menu
 * may refuse a sparkle, and every accepted sparkle is counted both here and in the menu until its
 * routine ends or Pool hands the remaining count back. Awake subscribes to language changes and
 * OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ParticlePlayground;

public class CardMetagameView : CardView
{	
	//=====================================
	// Attributes and types
	//=====================================
	public enum Context
	{
		/// <summary>
		/// The context decides which animator flags and texts apply. For example, ShopMenu shows
		/// locked cards with their grid and bricks, and Collection shows the lock state.
		/// </summary>
		Collection,
		Shuffle,
		Reward,
		PlayerMenu,
		ShopMenu
	}

	//---------------------------------------
	private const float BRICK_SPACING = 80f;

	//---------------------------------------
	[SerializeField] private ColorPerQualityArray m_colorDescs;
	/// <summary>
	/// Indexed by the card quality enum value, like m_colorDescs.
	/// </summary>
	[SerializeField] private SpritePerQualityArray m_spriteFrames;
	[SerializeField] private Image m_imgFrame;
	[SerializeField] private RectTransform m_rtBricks;
	[SerializeField] private RectTransform m_rtGrid;
	[SerializeField] private TextMeshProUGUI m_txtDesc;
	[SerializeField] private TextMeshProUGUI m_txtDifficulty;
	[SerializeField] private RectTransform m_rtGlitters;
	[SerializeField] private GameObject m_goLegendaryParticles;
	[SerializeField] private PlaygroundParticlesC m_particlesUpgrade;
	/// <summary>
	/// Null when the view is built through InitPlayerCard. Glitters are then not limited by any
	/// menu.
	/// </summary>
	private CardCollectionMenu m_menu = null;
	private GameBrickView[] m_bricks = null;
	private CardGridView m_grid = null;
	private readonly Vector2 FRAME_SIZE = new Vector2(340f, 514f);
	//---------------------------------------
	private OnClickCallback m_cbkClick = null;
	/// <summary>
	/// Glitters started by this card and not yet reported as finished to the menu.
	/// </summary>
	private int m_nGlitterCount = 0;
	private Context m_eContext = Context.Collection;
	
	//=====================================
	// Methods
	//=====================================
	public void Init(CardCollectionMenu menu, uint nCardId, Context eContext, OnClickCallback cbkClick = null, System.Action cbkLevelUpComplete = null)
	{
		Init(menu, GameSingleton.instance.cardManager.GetCardModel(nCardId), eContext, cbkClick, cbkLevelUpComplete);
	}
	/// <summary>
	/// Initializes the card view associated to the player's card
	/// </summary>
	public void InitPlayerCard(CardModel cardModel)
	{
		Init(null, cardModel, CardMetagameView.Context.PlayerMenu);
	}
	//---------------------------------------
	public void Pool(bool bForce = false)
	{
		// Favorite cards stay as they are unless bForce is set.
		if(!bForce && GameSingleton.instance.cardManager.IsCardFavorite(m_cardModel))
			return;
		
		// Stopping the routines means their final RemoveGlitter calls never run. That is why the
		// whole remaining count is handed back to the menu below.
		StopAllCoroutines();

		m_grid.Disable();
		if(m_rtGlitters != null)
		{
			CardGlitter[] glitters = m_rtGlitters.GetComponentsInChildren<CardGlitter>();
			for(int i=0; i < glitters.Length; ++i)
				Destroy(glitters[i].gameObject);
		}
		
		if(m_menu != null)
			m_menu.RemoveGlitter(m_nGlitterCount);
		m_nGlitterCount = 0;
	}
	public void OnClick()
	{
		// Locked cards ignore clicks, and no press sound plays when no callback is set.
		if(m_cbkClick != null && !m_cardModel.bIsLocked)
		{
			GameSingleton.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
			m_cbkClick(this);
		}
	}
	public void OnLevelTextFontChanged()
	{
		// Rebuilds the level text mesh so the new font asset shows at once.
		m_txtLevel.UpdateFontAsset();
		m_txtLevel.ForceMeshUpdate();
		m_txtLevel.UpdateMeshPadding();
	}
	public void OnLanguageChanged()
	{
		lwLanguageManager langManager = GameSingleton.instance.langManager;
		
		if(m_cardModel != null)
		{
			m_txtDesc.text = langManager.GetString(m_cardModel.sNameLocalizedKey);
			m_txtDifficulty.text = langManager.GetString(m_cardModel.sDifficultyTextId);
		}
	}
	public void RefreshNewState()
	{
		if(m_cardModel != null)
		{
			// In the shop, New follows the locked state. In Collection and Reward it needs an
			// unlocked card flagged as new. In every other context it is false.
			bool bIsNew = (m_eContext == Context.ShopMenu)? m_cardModel.bIsLocked : (m_eContext == Context.Collection || m_eContext == Context.Reward) && !m_cardModel.bIsLocked && m_cardModel.bNew;
			SelreniaTools.SetAnimParamBool(m_animator, "New", bIsNew);
		}
	}
	public void EnableMaskedMode()
	{
		// Removes both particle objects for good; this view has no way to recreate them.
		LazyUITools.MakeNonLazy(this.gameObject);
		Destroy(m_particlesUpgrade.gameObject);
		Destroy(m_goLegendaryParticles.gameObject);
	}
	//---------------------------------------
	protected override void LevelUp()
	{
		// Base level-up handling runs first; then the flags and the progress text are read again
		// from the model.
		base.LevelUp();

		RefreshUpgradeState();
		RefreshMaxLevel();
		RefreshProgress();
	}
	//---------------------------------------
	protected override void UpdateProgress()
	{
		base.UpdateProgress();
		
		m_goLegendaryParticles.SetActive(!m_cardModel.bIsLocked && m_cardModel.eQuality == CardAsset.Quality.Legendary);
		
		RefreshUpgradeState();
		RefreshMaxLevel();
		RefreshLockState();
		RefreshNewState();
		RefreshProgress();
	}
	//---------------------------------------
	protected override void OnDestroy()
	{
		// The singleton or its language manager may already be gone during teardown, so
		// unsubscribing is skipped then.
		if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() && GameSingleton.instance.langManager != null)
			GameSingleton.instance.langManager.m_onLanguageChangedEvent -= OnLanguageChanged;
		base.OnDestroy();
	}
	//---------------------------------------
	private void Awake()
	{
		m_grid = CardGridView.Create(m_rtGrid);
		m_grid.gameObject.SetActive(false); //Must be done after being created (the Grid component will be modified once instanciated)
		
		// The first glitter comes after a random 0.5 to 8 s delay, which staggers the cards. After
		// that, AddGlitter reschedules itself.
		Invoke("AddGlitter", Random.Range(0.5f, 8f));

		//Events
		var langManager = GameSingleton.instance.langManager;
		langManager.m_onLanguageChangedEvent += OnLanguageChanged;
	}
	//---------------------------------------
	private void OnEnable()
	{
		// Animator parameters are applied again on each enable.
		RefreshUpgradeState();
		RefreshMaxLevel();
		RefreshLockState();
		RefreshNewState();
		RefreshProgress();
	}
	//---------------------------------------	
	private void Init(CardCollectionMenu menu, CardModel cardModel, Context eContext, OnClickCallback cbkClick = null, System.Action cbkLevelUpComplete = null)
	{
    // The grid is turned back on because Pool disables it.
    m_grid.gameObject.SetActive(true);

		m_eContext = eContext;
		// The base Init runs first because the code below reads m_cardModel.
		Init(cardModel, cbkLevelUpComplete);
		
    m_menu = menu;

		m_cbkClick = cbkClick;		

		//_____
		// Visuals
		m_imgFrame.sprite = m_spriteFrames[(int)m_cardModel.eQuality];
		m_imgFrame.rectTransform.sizeDelta = FRAME_SIZE;

		// Locked cards get no grid, except in the shop, where unowned cards are shown in full.
		if(!m_cardModel.bIsLocked || eContext == Context.ShopMenu)
			m_grid.Init(m_cardModel, false);

		SetBricks();

		lwLanguageManager langManager = GameSingleton.instance.langManager;

		m_txtDesc.color = m_colorDescs[(int)m_cardModel.eQuality];
		m_txtDesc.text = langManager.GetString(m_cardModel.sNameLocalizedKey);
		m_txtDifficulty.text = langManager.GetString(m_cardModel.sDifficultyTextId);
		
		if(eContext == Context.ShopMenu)
			GetComponent<CanvasGroup>().blocksRaycasts = false;
	}
	//---------------------------------------
	private void AddGlitter()
	{
		// The next attempt is scheduled before any check, so the chain keeps running while the
		// card is inactive or the menu refuses. The next try comes after 2 to 24 s.
		Invoke("AddGlitter", UnityEngine.Random.Range(2f, 24f));

		// && binds tighter than ||. The method returns when the object is inactive, or when a menu
		// exists and refuses. With no menu, an active card always gets a glitter.
		if(!gameObject.activeInHierarchy || m_menu != null && !m_menu.AddGlitter())
			return;
		
		++m_nGlitterCount;

		//_____
		CardGlitter glitter = Instantiate<CardGlitter>(lwAssetHolder.GetArrayAssetElement<CardGlitter>(AssetConstantSet.CardCollection, (int)CardCollectionMenu.SpecialAssetType.CardGlitter));
		RectTransform glitterRT = glitter.GetComponent<RectTransform>();
		glitterRT.SetParent(m_rtGlitters);
		
		// Picks one of the four corners at random; anchorMin and anchorMax are equal, so the
		// glitter is a point at that corner.
		glitterRT.anchorMax = glitterRT.anchorMin = new Vector2(Random.value < 0.5f ? 0f : 1f, Random.value < 0.5f ? 0f : 1f);
		glitterRT.anchoredPosition = Vector2.zero;
		
		//_____
		RectTransform trailRT = glitter.m_imgTrail.GetComponent<RectTransform>();
		bool bHorizontal = Random.value < 0.5f;
		float fStartValue;
		float fTargetValue;
		if(bHorizontal)
		{
			fStartValue = glitterRT.anchorMin.x;
			// The glitter travels to the opposite edge: anchor 0 goes to 1 and anchor 1 goes to 0.
			fTargetValue = glitterRT.anchorMin.x < 0.5f? 1f : 0f;
			
			glitter.m_imgFx.transform.localScale = new Vector3(1.5f, 1f, 1f);
		}
		else
		{
			fStartValue = glitterRT.anchorMin.y;
			fTargetValue = glitterRT.anchorMin.y < 0.5f? 1f : 0f;
			
			glitter.m_imgFx.transform.localScale = new Vector3(1f, 1.5f, 1f);
			// A vertical trail is turned 90 degrees to lie along the y axis.
			trailRT.Rotate(0, 0, 90);
		}
		if(fTargetValue > 0.5f)
			trailRT.Rotate(0, 0, 180);

		//Adjust the start value to make the slide appear seamless
		if(glitterRT.anchorMin == Vector2.right)
		{
			// For corner (1,0), a horizontal run starts at 0.9 instead of 1 and a vertical run
			// starts at 0.06 instead of 0. Corners (1,1) and (0,0) change the target instead.
			fStartValue = bHorizontal? 0.9f : 0.06f;
		}
		else if(glitterRT.anchorMin == Vector2.one)
		{
			if(!bHorizontal)
				fTargetValue = 0.06f;
		}
		else if(glitterRT.anchorMin == Vector2.zero)
		{
			if(bHorizontal)
				fTargetValue = 0.9f;
		}
		
		//_____		
		StartCoroutine(GlitterRoutine(glitter, bHorizontal, fStartValue, fTargetValue));
	}
	//---------------------------------------
	IEnumerator GlitterRoutine(CardGlitter glitter, bool bHorizontal, float fStartValue, float fTargetValue)
	{
		RectTransform rt = glitter.GetComponent<RectTransform>();
		RectTransform trail = glitter.m_imgTrail.rectTransform;
		// The length of the container along the axis of motion sets both the duration and the
		// trail size.
		float fParentLength = bHorizontal? m_rtGlitters.rect.width : m_rtGlitters.rect.height;
		
		float fTrailLength = 0f;

		//_____
		float fAnimTime = 1f * (fParentLength / 250f);
		float fAnimEndTime = Time.time + fAnimTime;
		float fCurrValue = fStartValue;
		while(Time.time < fAnimEndTime)
		{
			// The fraction of time elapsed, from 0 to 1.
			float fRate = 1f - (fAnimEndTime - Time.time) / fAnimTime;
			
			if(bHorizontal)
				rt.anchorMax = rt.anchorMin = new Vector2(fCurrValue, rt.anchorMin.y);
			else
				rt.anchorMax = rt.anchorMin = new Vector2(rt.anchorMin.x, fCurrValue);
			
			fCurrValue = Mathf.Lerp(fStartValue, fTargetValue, fRate);
			
			//Adjust trail
			fTrailLength = Mathf.Min(fParentLength * 0.7f, Mathf.Abs(fStartValue - fCurrValue) * fParentLength);
			trail.sizeDelta = new Vector2(fTrailLength, trail.sizeDelta.y);
						
			yield return null;
		}

		//_____
		if(bHorizontal)
			rt.anchorMax = rt.anchorMin = new Vector2(fTargetValue, rt.anchorMin.y);
		else
			rt.anchorMax = rt.anchorMin = new Vector2(rt.anchorMin.x, fTargetValue);
		
		Color cStartFx = glitter.m_imgFx.color;
		Color cStartTrail = glitter.m_imgTrail.color;
		// Second phase: over 1 s, both images fade to zero alpha and the trail shrinks from its
		// last length to 0.
		fStartValue = fTrailLength;
		fTargetValue = 0f;
		fAnimTime = 1f;
		fAnimEndTime = Time.time + fAnimTime;
		while(Time.time < fAnimEndTime)
		{
			float fRate = 1f - (fAnimEndTime - Time.time) / fAnimTime;
			glitter.m_imgFx.color = new Color(cStartFx.r, cStartFx.g, cStartFx.b, 1f - fRate);
			glitter.m_imgTrail.color = new Color(cStartTrail.r, cStartTrail.g, cStartTrail.b, 1f - fRate);
			
			fTrailLength = Mathf.Lerp(fStartValue, fTargetValue, fRate);
			trail.sizeDelta = new Vector2(fTrailLength, trail.sizeDelta.y);
			
			yield return null;
		}
		
		//_____
		Destroy(rt.gameObject);
		// Matches the increments made in AddGlitter, both in the menu and here.
		if(m_menu != null)
			m_menu.RemoveGlitter();
		--m_nGlitterCount;
	}
	//---------------------------------------
	private void SetBricks()
	{
		if(m_bricks != null)
		{
			for(int i=0; i < m_bricks.Length; ++i)
				Destroy(m_bricks[i].gameObject);
			m_bricks = null;
		}
		
		if(m_cardModel.bIsLocked && m_eContext != Context.ShopMenu)
			return;

		//_____
		List<CardAsset.GameBrickData> bricks = new List<CardAsset.GameBrickData>(m_cardModel.gameBricks);
		for(int i=0; i < bricks.Count; ++i)
		{
			if(bricks[i].eType == GameEnums.GridBrick.Shape)
				bricks.RemoveAt(i--);
		}

		if(bricks.Count == 0)
			return;

		//_____
		int nCount = bricks.Count;
		GameBrickView goPrefab = lwAssetHolder.GetArrayAssetElement<GameBrickView>("MenuMisc", 4);
		
		m_bricks = new GameBrickView[nCount];
		for(int i=0; i < nCount; ++i)
		{
			m_bricks[i] = Instantiate(goPrefab);
			
			// Centers the row on x = 0. For 3 bricks this gives x = -80, 0 and 80.
			Vector2 vPos = new Vector2(BRICK_SPACING * i - BRICK_SPACING * (nCount - 1) * 0.5f, 0f);
			lwTools.SetParent(m_bricks[i].GetComponent<RectTransform>(), m_rtBricks, vPos, Vector3.one * 0.55f);
			
			m_bricks[i].Init(bricks[i], false, false);
		}
	}
	//---------------------------------------
	private void RefreshUpgradeState()
	{
		if(m_cardModel != null)
		{
			bool bIsPlayerInventory = m_eContext == Context.PlayerMenu;
			
			// Never upgradable in the player menu. Elsewhere the card needs to be unlocked and
			// have enough occurrences to level up.
			SelreniaTools.SetAnimParamBool(m_animator, "Upgradable", !bIsPlayerInventory && !m_cardModel.bIsLocked && m_cardModel.HasEnoughOccurrencesToLevelUp());
		}
	}
	private void RefreshMaxLevel()
	{
		if(m_cardModel != null)
			SelreniaTools.SetAnimParamBool(m_animator, "MaxLevel", !m_cardModel.bIsLocked && m_cardModel.bHasReachedMaxLevel);
	}
	private void RefreshLockState()
	{
		if(m_cardModel != null)
		{
			// The lock flag can only be true in Collection.
			bool bRes = (m_eContext == Context.ShopMenu)? false : (m_eContext == Context.Collection && m_cardModel.bIsLocked);
			SelreniaTools.SetAnimParamBool(m_animator, "Locked", bRes);
		}
	}
	private void RefreshProgress()
	{
		if(m_cardModel != null)
			m_txtProgress.gameObject.SetActive((m_eContext == Context.Collection || m_eContext == Context.Reward || m_eContext == Context.ShopMenu) && (!m_cardModel.bIsLocked || m_eContext == Context.ShopMenu) && !m_cardModel.bHasReachedMaxLevel);
	}
}
