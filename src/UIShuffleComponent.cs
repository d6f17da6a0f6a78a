/*
 * Drives the card area of the shuffle page. It shows the shuffle manager's current card with its
 * skill-rank bonuses, shows or hides the goals and the shuffle button from tutorial progress, and
 * plays the shuffle animation. WakeUp fills the page; OnEnable repeats it only after that first
 * call. The shuffle routine snapshots the old card into m_texCardPrev, rebuilds the card from the
 * shuffle manager and snapshots it into m_texCardNext. It then tiles the card area with wipe
 * pieces that take the old image out and bring the new one in. m_bShuffling blocks a second
 * routine and defers new-card button updates until the routine ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using TMPro;

[AddComponentMenu("Scripts/UI/Launch Menu/UI Shuffle")]
public class UIShuffleComponent : UIBehaviour
{
	#region Tweak values
	private const float m_fWipeDefaultDuration = 1.0f;
	#endregion

	#region Inspector Data
	[SerializeField] UIShuffleButtonComponent m_shuffleButton = null;
	[SerializeField] private TextMeshProUGUI[] m_skillRanksTexts = null;
	[SerializeField] private string m_skillRankTextFormat = ".<color=green>+{0}</color>";
	[Header("Card")]
	[SerializeField] private RectTransform m_rtCardRoot = null;
	[SerializeField] RectTransform m_rtCardViewRoot = null;
	/// <summary>
	/// Added to the card root's size to size the shuffle FX object, so the default makes it 50
	/// narrower and 20 shorter.
	/// </summary>
	[SerializeField] Vector2 m_v2CardSizeOffset = new Vector2(-50f, -20f);
	[SerializeField] GameObject m_goCardWipe = null;
	[SerializeField] GameObject m_goCardFX = null;
	/// <summary>
	/// Wipe-piece Animator speed is 1 divided by these durations, so a one-second clip takes 0.8 s
	/// to wipe out and 0.4 s to wipe in with the defaults.
	/// </summary>
	[SerializeField] float m_fDisappearDuration = 0.8f;
	[SerializeField] float m_fAppearDuration = 0.4f;
	[Header("Goal")]
	[SerializeField] private GameObject m_goGoalsRoot = null;
	[SerializeField] private GameObject m_goGoalsPdtRoot = null;
	[SerializeField] private Animator[] m_goalAnimatorArray = null;
	/// <summary>
	/// Bounds, in seconds, for the gap between goal shines. The first shine waits between half the
	/// min and twice the max, which is 2 to 12 s with the defaults.
	/// </summary>
	[SerializeField] float m_fGoalFxRandomMinDelay = 4f;
	[SerializeField] float m_fGoalFxRandomMaxDelay = 6f;
	#endregion

	#region Members
	public delegate void OnShuffleAnimationEvent(ShuffleAnimationEvent a_event);
	/// <summary>
	/// Begin and End are raised from the shuffle routine. The start sound and ambiance dimming play
	/// only when a listener is set.
	/// </summary>
	public OnShuffleAnimationEvent onShuffleAnimationEvent = null;

	public enum ShuffleAnimationEvent
	{
		Begin = 0,
		End = 1,
		Rolling = 2,
	}

	bool m_bShuffling = false;
	CardModel[] m_availableCardArray = null;
	ShuffleManager m_shuffleManager = null;
	/// <summary>
	/// Set by the first WakeUp; until then OnEnable does not call WakeUp.
	/// </summary>
	bool m_bFirstWakeUpDone = false;
	/// <summary>
	/// Keeps the looping goal shine coroutines from being started again on later wake-ups.
	/// </summary>
	bool m_bGoalsAnimStarted = false;

	// Card Wipe
	CardMetagameView m_cardView = null;
	/// <summary>
	/// Shared by every CaptureCard call and sized from the first captured card; later cards render
	/// into it at that size.
	/// </summary>
	RenderTexture m_renderTex = null;
	Texture2D m_texCardPrev = null;
	Texture2D m_texCardNext = null;
	#endregion

	#region Properties
	public UIShuffleButtonComponent shuffleButton { get { return m_shuffleButton; } }
	public RectTransform rtCardViewRoot { get { return m_rtCardViewRoot; } }
	public RectTransform rtGoalsRoot { get { return m_goGoalsRoot.GetComponent<RectTransform>(); } }
	public bool bShuffling { get { return m_bShuffling; } }
	public bool bShuffleButtonActive{ get { return m_shuffleButton != null && m_shuffleButton.bShuffleButtonActive; } }
	#endregion

	#region Public Methods
	public void StartShuffleAnimation()
	{
		// The routine sets m_bShuffling on its first step, which runs inside StartCoroutine, so a
		// second call in the same frame is ignored too.
		if(m_bShuffling == false)
		{
			StartCoroutine(ShuffleAnimationRoutine());
		}
	}
	
	public void RefreshShuffleButton(int nAddedPremiumCount = 0, bool bUpdateShuffleButton = true)
	{
		m_shuffleButton.Refresh(nAddedPremiumCount, bUpdateShuffleButton);
	}

	public void RefreshCard()
	{
		// Does nothing until InitInfosFromShuffleManager has created the view; otherwise
		// re-initializes it with the shuffle manager's current card id.
		if(m_cardView != null)
		{
			m_cardView.Init(null,
							m_shuffleManager.cardModel.GetId(),
							CardMetagameView.Context.Shuffle,
							OnCardClick);
		}
	}

	// Called when showing shuffle page
	public void WakeUp()
	{
		// Must come before CanShowShuffleButton, which reads the card array filled here.
		GetAvailableCards();
		InitInfosFromShuffleManager();

		RefreshShuffleButton(0, false);
		m_shuffleButton.SetShuffleButtonVisible(CanShowShuffleButton());

		TutoManager tutoManager = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager;
		// Goals show only when the tutorial has unlocked them and at least one unlocked card is
		// known.
		if(tutoManager.bGoalsUnlocked && m_availableCardArray != null && m_availableCardArray.Length > 0)
		{
			m_goGoalsRoot.SetActive(true);
			m_goGoalsPdtRoot.SetActive(true);

			// Start goal animator randomized
			if(m_bGoalsAnimStarted == false)
			{
				if (m_goalAnimatorArray != null)
				{
					for(int i = 0; i < m_goalAnimatorArray.Length; ++i)
					{
						StartCoroutine(GoalFxRoutine(m_goalAnimatorArray[i]));
					}
				}
				m_bGoalsAnimStarted = true;
			}
		}
		else
		{
			m_goGoalsRoot.SetActive(false);
			m_goGoalsPdtRoot.SetActive(false);
		}

		m_bFirstWakeUpDone = true;
	}
	#endregion

	#region Unity's Methods
	protected override void Awake()
	{
		// OnDestroy removes this same callback.
		GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
		m_shuffleManager = game.shuffleManager;
		game.cardManager.AddNewCardCallback(OnNewCardCallback);

		base.Awake();
		m_bShuffling = false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Reactivation refreshes the page only after the owner's first WakeUp call.
		if(m_bFirstWakeUpDone)
		{
			WakeUp();
		}
		// Deactivating the object stops the shuffle routine, so it starts again here.
		if(m_bShuffling)
		{
			StartCoroutine(ShuffleAnimationRoutine());
		}
	}
	
	protected override void OnDestroy()
	{
		// The singleton may already be gone during teardown, so it is checked before
		// unregistering.
		if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
		{
			GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
			if(game.cardManager != null)
			{
				game.cardManager.RemoveNewCardCallback(OnNewCardCallback);
			}
		}

		m_availableCardArray = null;
		m_shuffleManager = null;

		base.OnDestroy();
	}
	#endregion

	#region Private Methods
	// Retrieve available cards from CardManager (un-taken cards)
	void GetAvailableCards()
	{
		GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
		// Before the first tutorial steps are done, the array keeps its previous value, which is
		// null at first, so the button and goals stay hidden.
		if(game.tutoManager.bFirstStepsDone)
		{
			m_availableCardArray = game.cardManager.GetUnlockedCards();
		}
	}

	void InitInfosFromShuffleManager()
	{
		GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
		if(m_shuffleManager.cardModel != null)
		{
			// The view is built when absent from the first CardCollection asset entry and placed
			// at the view root's centre at 1.4 scale. An existing view is only re-initialized.
			if(m_cardView == null)
			{
				m_cardView = Object.Instantiate(lwAssetHolder.GetArrayAssetElement<CardMetagameView>("CardCollection", 0));
				m_cardView.Init(null,
								m_shuffleManager.cardModel.GetId(),
								CardMetagameView.Context.Shuffle,
								OnCardClick);
				m_cardView.transform.SetParent(m_rtCardViewRoot, false);
				m_cardView.transform.localPosition = Vector3.zero;
				m_cardView.transform.localScale = Vector3.one * 1.4f;
			}
			else
			{
				RefreshCard();
			}
			
			// skill ranks
			int nCurrentSkillId = game.skillRankManager.GetCurrentSkill();
			int nCurrentDifficulty = m_shuffleManager.currentGridSolverHeader.m_nDifficulty;
			if (game.tutoManager.bShuffleUnlocked)
			{
				// The texts read points[i + 1], so index 0 of the returned array is skipped. n
				// texts need at least n + 1 points.
				int[] points = game.skillRankManager.GetSkillPoints((uint)nCurrentSkillId, (uint)nCurrentDifficulty);

				for (int i = 0; i < m_skillRanksTexts.Length; i++)
				{
					m_skillRanksTexts[i].SetText(string.Format(m_skillRankTextFormat, points[i + 1]));
					m_skillRanksTexts[i].gameObject.SetActive(true);
				}
			}
			else
			{
				int[] points = game.tutoManager.GetMetaTutoWinSkillRank();
				for (int i = 0; i < m_skillRanksTexts.Length; i++)
				{
					// Missing or short tutorial arrays show 0 for the remaining texts. Here text i
					// maps straight to points[i].
					int nPoint = points != null && i < points.Length ? points[i] : 0;
					m_skillRanksTexts[i].SetText(string.Format(m_skillRankTextFormat, nPoint));
					m_skillRanksTexts[i].gameObject.SetActive(true);
				}
			}
		}
		else
		{
			// hide skill ranks
			for(int i = 0; i < m_skillRanksTexts.Length; ++i)
			{
				m_skillRanksTexts[i].gameObject.SetActive(false);
			}
		}
	}

	IEnumerator ShuffleAnimationRoutine()
	{
		GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
		// Set before the first yield so StartShuffleAnimation and OnNewCardCallback see the
		// routine as running at once.
		m_bShuffling = true;

		// Wait curtains are opened before starting the shuffle animation
		while(pGame.curtains.isOpened == false)
		{
			// Polls once per frame.
			yield return null;
		}

		// Update View
		if(pGame.tutoManager.IsMetaTutorialFinished() == false)
		{
			pGame.SetHeaderFooterInteractable(false);
		}
		m_shuffleButton.SetShuffleButtonVisible(CanShowShuffleButton());
		m_shuffleButton.SetShuffleButtonActive(false);
		// Moves the object into an overlay sorting layer for the animation; both calls are
		// reversed at the end of the routine.
		SelreniaTools.SetSorting(gameObject, "Menu", 0, true);
		SelreniaTools.UpdateSortingName(gameObject, "Menu", "MenuOverlay");

		// Sound and Callbacks
		if(onShuffleAnimationEvent != null)
		{
			pGame.sound.ChangeAmbianceVolume(0.25f, 2.5f);
			pGame.sound.PlayMenuUI(SoundManager.Menu.ShuffleStart);
			onShuffleAnimationEvent(ShuffleAnimationEvent.Begin);
		}

		// Capture existing card
		if(m_cardView != null)
		{
			RectTransform rt = m_cardView.GetComponent<RectTransform>();
			if(m_texCardPrev == null)
			{
				// Created once from the card's size at first capture and reused afterwards.
				m_texCardPrev = new Texture2D((int)rt.sizeDelta.x, (int)rt.sizeDelta.y, TextureFormat.ARGB32, false);
			}
			CaptureCard(m_cardView, m_texCardPrev);

			// Destroy existing card
			Object.Destroy(m_cardView.gameObject);
			// Clearing the field makes the InitInfosFromShuffleManager call below build a fresh
			// view. If the shuffle manager holds no card, the view stays null and the skill texts
			// are hidden.
			m_cardView = null;
		}

		// Create new card during animation
		InitInfosFromShuffleManager();

		// Start goal animator
		for(int i = 0; i < m_goalAnimatorArray.Length; ++i) 
		{
			m_goalAnimatorArray[i].SetTrigger("Shuffle");
		}

		// Capture new card
		if (m_cardView != null)
		{
			RectTransform rt = m_cardView.GetComponent<RectTransform>();
			if (m_texCardNext == null)
			{
				m_texCardNext = new Texture2D((int)rt.sizeDelta.x, (int)rt.sizeDelta.y, TextureFormat.ARGB32, false);
			}
			CaptureCard(m_cardView, m_texCardNext);
			// Kept hidden while the wipe pieces show its snapshot.
			m_cardView.gameObject.SetActive(false);
		}
		
		// Instantiate and move FX object
		GameObject goFx = Instantiate(m_goCardFX, Vector3.zero, Quaternion.identity) as GameObject;
		RectTransform rtFx = goFx.GetComponent<RectTransform>();
		rtFx.SetParent(m_rtCardRoot.parent);
		rtFx.localPosition = m_rtCardRoot.localPosition;
		rtFx.anchoredPosition = m_rtCardRoot.anchoredPosition;
		rtFx.sizeDelta = m_rtCardRoot.sizeDelta + m_v2CardSizeOffset;

		// Create splitted images
		CreateSplittedImage(m_texCardNext, true, m_fDisappearDuration);
		CreateSplittedImage(m_texCardPrev, false);

		// FX before showing a new card
		yield return new WaitForSeconds(m_fDisappearDuration + m_fAppearDuration);

		// Reached after 0.8 + 0.4 = 1.2 s with the defaults. The FX is told to finish, and the
		// real new card is shown.
		goFx.GetComponentInChildren<Animator>().SetBool("OnFxShuffleEnd", true);
		m_cardView.gameObject.SetActive(true);

		if(onShuffleAnimationEvent != null)
		{
			onShuffleAnimationEvent(ShuffleAnimationEvent.End);
		}
		SelreniaTools.UpdateSortingName(gameObject, "MenuOverlay", "Menu");
		SelreniaTools.RemoveSorting(gameObject);
		m_shuffleButton.SetShuffleButtonActive(true);
		pGame.sound.ChangeAmbianceVolume(1f, 2.5f);

		if(pGame.tutoManager.IsMetaTutorialFinished() == false)
		{
			pGame.SetHeaderFooterInteractable(true);
		}

		// Lets the tutorial react to the end of the shuffle before the flag is cleared.
		pGame.TestMetaTutoStep(MetaTutoStep.Context.EndShuffle);
		m_bShuffling = false;
	}
	#endregion

	#region Events
	void OnNewCardCallback(uint nCardId)
	{
		// During a shuffle the routine sets the button state itself, so this update is skipped.
		if(m_bShuffling)
		{
			return;
		}

		m_shuffleButton.SetShuffleButtonActive(CanShowShuffleButton());
		m_shuffleButton.SetShuffleButtonVisible(CanShowShuffleButton());
	}

	// Capture card with camera
	void CaptureCard(CardMetagameView cardView, Texture2D tex)
	{
		// Save position and scale
		Vector3 oldLocalPos = cardView.transform.localPosition;
		Vector3 oldScale = cardView.transform.localScale;
		RectTransform rtCardCapturing = m_cardView.GetComponent<RectTransform>();

		// Create render texture
		if(m_renderTex == null)
		{
			// Sized from the first card captured and kept for the component's lifetime.
			m_renderTex = new RenderTexture((int)(rtCardCapturing.sizeDelta.x), (int)(rtCardCapturing.sizeDelta.y), 0);
		}
		GameObject goSnapCamera = new GameObject("SnapCamera");
		
		// Setup camera
		Camera cam = goSnapCamera.AddComponent<Camera>();
		// The camera is placed far from the scene and renders only the UI layer. The card is
		// briefly parented under it inside a world-space canvas.
		cam.transform.position = Vector3.one * 10000f;
		cam.cullingMask = 1 << LayerMask.NameToLayer("UI");
		cam.orthographic = true;
		// The orthographic half-height is half the card height, so a 400x600 card gives size 300
		// and aspect 0.667, framing the card exactly.
		cam.orthographicSize = cardView.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
		cam.depth = -1;
		cam.aspect = rtCardCapturing.sizeDelta.x / rtCardCapturing.sizeDelta.y;
		// A negative near plane keeps the canvas, which sits at the camera's own position, inside
		// the clip range.
		cam.nearClipPlane = -1000;
		cam.farClipPlane = 1000;

		// Setup temporary card root berfore rendering
		GameObject goCardRoot = new GameObject("Canvas");
		goCardRoot.transform.SetParent(goSnapCamera.transform);
		{
			goCardRoot.transform.localPosition = Vector3.zero;
			goCardRoot.transform.localScale = Vector3.one;
			goCardRoot.layer = LayerMask.NameToLayer("UI");
			
			Canvas canvas = goCardRoot.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.WorldSpace;
			canvas.worldCamera = cam;
			
			// The card renders at unit scale under the temporary canvas. Its old parent, position
			// and scale are restored after the read.
			cardView.transform.SetParent(goCardRoot.transform);
			cardView.transform.localPosition = Vector3.zero;
			cardView.transform.localScale = Vector3.one;
		}

		// Render
		cam.targetTexture = m_renderTex;
		cam.Render();
		cam.targetTexture = null;
		
		// Fill the texture with RenderTexture on the memory
		RenderTexture.active = m_renderTex;
		Rect readPixel = new Rect(Vector2.zero, rtCardCapturing.sizeDelta);
		// ReadPixels copies from the active render texture, which is why it is set just for the
		// read and cleared after. Apply uploads the pixels.
		tex.ReadPixels(readPixel, 0, 0);
		tex.Apply();
		RenderTexture.active = null;
		
		// Reset card
		cardView.transform.SetParent(m_rtCardViewRoot);
		// The card is moved back out before the camera object is destroyed, since the temporary
		// canvas holding it is destroyed with the camera.
		cardView.transform.localPosition = oldLocalPos;
		cardView.transform.localScale = oldScale;
		
		// Destroy
		Object.Destroy(goSnapCamera);
	}

	// Create card wipe effect object
	void CreateSplittedImage(Texture2D tex, bool bAppear, float fBaseDelay = 0f, int nSizeX = 8, int nSizeY = 12)
	{
		// Splits the card root rect into an nSizeX by nSizeY grid, 8x12 by default. All pieces
		// share one material copy that maps the captured texture across the whole card.
		Rect rtCardRect = m_rtCardRoot.rect;
		Vector3 targetPos = Vector3.zero;
		Vector2 badSplitPivot = Vector2.one * 0.5f;
		Vector2 splitSize = new Vector2(rtCardRect.width / (float)nSizeX, rtCardRect.height / (float)nSizeY);
		RectTransform rtSplit = null;

		// UV for Material
		Material imgMtrl = new Material(m_goCardWipe.GetComponent<RawImage>().material);
		imgMtrl.SetTexture("_CardTex", tex);
		imgMtrl.SetTextureScale("_CardTex", new Vector2(1f / rtCardRect.width, 1f / rtCardRect.height));
		imgMtrl.SetTextureOffset("_CardTex", new Vector2(0.5f, 0.5f - m_cardView.transform.position.y / rtCardRect.height));
		
		for(int j = 0; j < nSizeY; ++j)
		{
			for(int i = 0; i < nSizeX; ++i)
			{
				GameObject goInstance = Instantiate(m_goCardWipe, Vector3.zero, Quaternion.identity) as GameObject;
				RawImage splitImg = goInstance.GetComponent<RawImage>();
				splitImg.transform.SetParent(m_rtCardRoot);
				splitImg.transform.localScale = Vector3.one;
				splitImg.material = imgMtrl;

				// Each piece is centred in its cell. With a 400-wide card and 8 columns, column 0
				// sits at xMin + 25.
				targetPos.x = Mathf.Lerp(rtCardRect.xMin, rtCardRect.xMax, (i + 0.5f) / (float)nSizeX);
				targetPos.y = Mathf.Lerp(rtCardRect.yMin, rtCardRect.yMax, ((float)j + 0.5f) / (float)nSizeY);
				splitImg.transform.localPosition = targetPos;

				rtSplit = splitImg.rectTransform;
				rtSplit.anchorMin = rtSplit.anchorMax = rtSplit.pivot = badSplitPivot;
				rtSplit.sizeDelta = splitSize;

				Animator anim = goInstance.GetComponent<Animator>();
				if(bAppear)
				{
					anim.speed = 1f / m_fAppearDuration;
					anim.SetBool("Appear", true);
					
					// j = 0 is the bottom row. Each row waits (nSizeY - j) * 0.05 plus 0.01 to
					// 0.03 of jitter in animation time, divided by speed to give seconds. With 0.4
					// s appear after a 0.8 s base, row 0 waits about 1.05 s and row 11 about 0.83
					// s, so the top rows go first.
					float delay = fBaseDelay + ((float)(nSizeY - j) * 0.05f + Random.Range(0.01f, 0.03f)) / anim.speed;
					StartCoroutine(SelreniaTools.Delay(delay, () => { anim.SetTrigger("WipeIn"); }));
				}
				else
				{
					anim.speed = 1f / m_fDisappearDuration;
					
					// With 0.8 s disappear and no base delay, row 0 waits about 0.5 s and row 11
					// about 0.06 s.
					float delay = fBaseDelay + ((float)(nSizeY - j) * 0.05f + Random.Range(0.01f, 0.03f)) / anim.speed;
					StartCoroutine(SelreniaTools.Delay(delay, () => { anim.SetTrigger("WipeOut"); }));
				}
			}
		}
	}

	// Start goal fx with randomized delay
	IEnumerator GoalFxRoutine(Animator anim)
	{
		yield return new WaitForSeconds(Random.Range(m_fGoalFxRandomMinDelay * 0.5f, m_fGoalFxRandomMaxDelay * 2f));
		
		// Loops until the animator is destroyed; deactivating this object also stops the
		// coroutine.
		while(anim != null)
		{
			anim.SetTrigger("Shine");
			yield return new WaitForSeconds(Random.Range(m_fGoalFxRandomMinDelay, m_fGoalFxRandomMaxDelay));
		}
	}
	#endregion

	#region Button Events
	bool CanShowShuffleButton()
	{
		bool bShuffleUnlocked = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager.bShuffleUnlocked;
		// Needs at least one unlocked card and the shuffle step of the tutorial unlocked.
		return (m_availableCardArray != null && m_availableCardArray.Length > 0 && bShuffleUnlocked);
	}

	private void OnCardClick(CardView cardView)
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu.OpenCardPopup(cardView.model, null, null, false);
	}
	#endregion
}
