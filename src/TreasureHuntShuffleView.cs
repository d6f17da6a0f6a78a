/*
 * Swaps the displayed card for a new one on the treasure-hunt menu through a staged animation.
 * PlayShuffleAnimation is a coroutine that waits on flags and counters set by the OnEnd…
 * callbacks, so it only advances when something calls them as the menu's animations finish. The
 * new card is rendered offscreen into a texture by CaptureCard, and CreateSplittedImage tiles that
 * texture into pieces that animate one by one. OnClickCard toggles a zoom on the current card when
 * no shuffle is running. SetMenu must come first, since nearly every method reaches through
 * m_menu.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class TreasureHuntShuffleView
{	
	/// <summary>
	/// Polled every frame after the reveal; the card stays up while it returns true. When no
	/// delegate is set, a timed wait is used instead.
	/// </summary>
	public delegate bool CanHideCardDlg();
	
	private const string ANIM_APPEAR = "Appear";
	private const string ANIM_CARDINSLOT = "CardInSlot";
	private const string ANIM_CARDOUT = "CardOut";
	private const string ANIM_ACTIVATE_SHUFFLE = "Activate";
	/// <summary>
	/// Seconds the revealed card stays up when no canHideCardDlg is set; a mouse press ends the
	/// wait early.
	/// </summary>
	private const float WAIT_SHUFFLE_TIME = 3.0f;
	
	private TreasureHuntMenu				m_menu					= null;
	private CardMetagameView				m_cardView				= null;
	private CardMetagameView				m_newCardView			= null;
	/// <summary>
	/// Set false when CardOut is triggered and back to true by OnEndShuffleCardOut, or true at once
	/// when there is no current card.
	/// </summary>
	private bool							m_bCardOut;
	/// <summary>
	/// Reset to 0 before the wipe; the coroutine resumes on the first OnEndShowWipeIn.
	/// </summary>
	private int								m_nEndShowWipeIn;
	/// <summary>
	/// The coroutine needs at least two OnEndHideWipeIn calls before it continues.
	/// </summary>
	private int								m_nEndHideWipeIn;
	private bool							m_bNewCardViewShown;
	private bool							m_bZoomedCard;
	/// <summary>
	/// Blocks further clicks until OnEndShuffleAppear or OnEndShuffleCardInSlot clears it.
	/// </summary>
	private bool							m_bZooming;
	private bool							m_bShuffling;
	/// <summary>
	/// Created at the first captured card's size and reused until Destroy.
	/// </summary>
	private RenderTexture					m_renderTex				= null;
	private Texture2D						m_texCardNext			= null;
	private CanHideCardDlg 					m_canHideCardDlg		= null;

	/// <summary>
	/// True while a shuffle runs or while the card is zoomed.
	/// </summary>
	public bool								bIsShuffling			{ get { return m_bShuffling || m_bZoomedCard; } }
	public CanHideCardDlg 					canHideCardDlg			{ set { m_canHideCardDlg = value; } }

	
	public bool IsCardViewInitialized()
	{
		return (m_cardView != null);
	}
	
	public void SetMenu(TreasureHuntMenu menu)
	{
		m_menu = menu;
	}
	
	public void Destroy()
	{
		if (m_cardView != null)
		{
			UnityEngine.Object.DestroyObject(m_cardView.gameObject);
			m_cardView = null;
		}
		if (m_renderTex != null)
		{
			UnityEngine.Object.DestroyObject(m_renderTex);
			m_renderTex = null;
		}
		if (m_texCardNext != null)
		{
			UnityEngine.Object.DestroyObject(m_texCardNext);
			m_texCardNext = null;
		}
		m_menu = null;
	}
	
	/// <summary>
	/// Moves the card under a temporary world-space canvas on a new camera, renders one frame into
	/// m_renderTex, then copies the pixels into tex. tex must cover the card's sizeDelta, because
	/// ReadPixels reads that whole rect.
	/// </summary>
	public void CaptureCard(CardMetagameView cardView, Texture2D tex, RectTransform rootTransform)
	{
		Vector3 localPosition = cardView.transform.localPosition;
		Vector3 localScale = cardView.transform.localScale;
		RectTransform rectTrans = cardView.GetComponent<RectTransform>();
		
		if (m_renderTex == null)
		{
			m_renderTex = new RenderTexture((int)rectTrans.sizeDelta.x, (int)rectTrans.sizeDelta.y, 0);
		}
		
		GameObject cameraObj = new GameObject("SnapCamera");
		Camera camera = (Camera)cameraObj.AddComponent(typeof(Camera));
		// The canvas sits at the camera's own position, so the card is rendered far from the rest
		// of the scene, and only the UI layer is drawn.
		camera.transform.position = Vector3.one * 10000f;
		camera.cullingMask = 1 << LayerMask.NameToLayer("UI");
		camera.orthographic = true;
		// Half the height with aspect width/height makes the view match sizeDelta exactly. For
		// example, a 200x300 card gives size 150 and aspect 0.667.
		camera.orthographicSize = cardView.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
		camera.depth = -1;
		camera.aspect = rectTrans.sizeDelta.x / rectTrans.sizeDelta.y;
		// A negative near plane keeps the card inside the clip range, since it sits at the
		// camera's own position.
		camera.nearClipPlane = -1000f;
		camera.farClipPlane = 1000f;
		
		GameObject canvasObj = new GameObject("Canvas");
		canvasObj.transform.SetParent(cameraObj.transform);
		canvasObj.transform.localPosition = Vector3.zero;
		canvasObj.transform.localScale = Vector3.one;
		canvasObj.layer = LayerMask.NameToLayer("UI");
		Canvas canvas = canvasObj.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.worldCamera = camera;
		
		cardView.transform.SetParent(canvasObj.transform);
		cardView.transform.localPosition = Vector3.zero;
		cardView.transform.localScale = Vector3.one;
		
		camera.targetTexture = m_renderTex;
		camera.Render();

		camera.targetTexture = null;
		// ReadPixels reads from the active render texture, so m_renderTex is made active only for
		// the copy and then cleared.
		RenderTexture.active = m_renderTex;
		Rect rect = new Rect(Vector2.zero, rectTrans.sizeDelta);
		tex.ReadPixels(rect, 0, 0);
		tex.Apply();
		RenderTexture.active = null;
		
		// With a null rootTransform the card stays under the canvas and is destroyed together with
		// cameraObj.
		if (rootTransform != null)
		{
			cardView.transform.SetParent(rootTransform);
			cardView.transform.localPosition = localPosition;
			cardView.transform.localScale = localScale;
		}
		
		UnityEngine.Object.DestroyObject(cameraObj);
	}
	
	/// <summary>
	/// Cuts the card root rect into nSizeX by nSizeY tiles (8x12 = 96 by default). Each tile is a
	/// goCardWipe copy, and all of them share one material that samples tex.
	/// </summary>
	private void CreateSplittedImage(Texture2D tex, bool bAppear, float fBaseDelay = 0.0f, int nSizeX = 8, int nSizeY = 12)
	{
		Rect rect = m_menu.rtCardRoot.rect;
		Vector3 localPosition = Vector3.zero;
		Vector2 pivot = new Vector2(0.5f, 0.5f) * 1f;

		// Sizes are floored. For example, a 500-wide rect over 8 columns gives 62-unit tiles.
		Vector2 sizeDelta = new Vector2(Mathf.Floor(rect.width / nSizeX), Mathf.Floor(rect.height / nSizeY));
		
		RectTransform rt = null;
		
		Material baseMat = new Material(m_menu.goCardWipe.GetComponent<RawImage>().material);
		baseMat.SetTexture("_CardTex", tex);
		baseMat.SetTextureScale("_CardTex", new Vector2(Mathf.Clamp01(1f / rect.width), Mathf.Clamp01(1f / rect.height)));
		baseMat.SetTextureOffset("_CardTex", new Vector2(0.5f, 0.5f - m_menu.rtCardRoot.transform.position.y / rect.height));

		for (int i = 0; i < nSizeY; i++)
		{
			for (int j = 0; j < nSizeX; j++)
			{
				GameObject wipeObj = (GameObject)UnityEngine.Object.Instantiate(m_menu.goCardWipe, Vector3.zero, Quaternion.identity);			
				RawImage wipeImage = wipeObj.GetComponent<RawImage>();
				
				wipeImage.transform.SetParent(m_menu.rtCardRoot);
				wipeImage.transform.localScale = Vector3.one;
				wipeImage.material = baseMat;
				
				// Tile centres sit at (index + 0.5) / count across the rect, so column 0 of 8
				// lands at 1/16 of the width.
				localPosition.x = Mathf.Lerp(rect.xMin, rect.xMax, ((float)j + 0.5f) / (float)nSizeX);
				localPosition.y = Mathf.Lerp(rect.yMin, rect.yMax, ((float)i + 0.5f) / (float)nSizeY);
				wipeImage.transform.localPosition = localPosition;
				
				rt = wipeImage.rectTransform;
				rt.pivot = pivot;
				rt.anchorMax = rt.anchorMin = pivot;
				rt.sizeDelta = sizeDelta;
				
				bool bFirst = (i == 0 && j == 0);
				bool bLast = (i == nSizeY - 1 && j == nSizeX - 1);
				
				// Only the first and last tiles get the menu set on their AnimationEvents; the
				// other tiles leave it unset.
				if (bFirst || bLast)
				{
					AnimationEvents eventsScript = wipeObj.GetComponent<AnimationEvents>();
					eventsScript.m_script = m_menu;
				}
				
				Animator anim = wipeObj.GetComponent<Animator>();
				
				if (bAppear)
				{
					anim.SetBool(ANIM_APPEAR, true);
					
					// With 12 rows, row 0 (bottom) waits 0.6 s and row 11 (top) waits 0.05 s, each
					// plus a random 0.01–0.03 s. The top rows therefore start first.
					float fDelay = ((nSizeY - i) * 0.05f) + UnityEngine.Random.Range(0.01f, 0.03f) + fBaseDelay;
					m_menu.StartCoroutine(SelreniaTools.Delay(fDelay, () => anim.SetTrigger("WipeIn")));
				}
				else
				{
					float fDelay = ((nSizeY - i) * 0.05f) + UnityEngine.Random.Range(0.01f, 0.03f) + fBaseDelay;
					m_menu.StartCoroutine(SelreniaTools.Delay(fDelay, () => anim.SetTrigger("WipeOut")));
				}
			}
		}
	}
	
	public CardMetagameView CreateCardMetagameView(uint nCardId, RectTransform rtRoot, CardView.OnClickCallback cbk)
	{
		// Instantiates element 0 of the "CardCollection" asset array and parents it without
		// keeping its world position.
		CardMetagameView result = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<CardMetagameView>("CardCollection", 0)) as CardMetagameView;
		result.Init(null, nCardId, CardMetagameView.Context.Shuffle, cbk, null);
		result.transform.SetParent(rtRoot, false);
		LazyUITools.MakeNonLazy(result.gameObject);
		
		return result;
	}

	public IEnumerator PlayShuffleAnimation(CardModel cardModel)
	{
		if (cardModel == null)
		{
			yield break;
		}

		GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

		// Back, Play and the event system are disabled, and the menu is moved to the overlay
		// sorting layer. All of these are restored near the end of the coroutine.
		m_bShuffling = true;
		m_menu.btnBack.interactable = false;
		m_menu.btnPlay.interactable = false;
		
		m_menu.shuffleBkg.SetActive(true);
		m_menu.shuffleButton.SetShuffleButtonActive(false);
		pGame.SetEventSystemEnabled(false);
		SelreniaTools.SetSorting(m_menu.gameObject, "Menu", 0, true);
		SelreniaTools.UpdateSortingName(m_menu.gameObject, "Menu", "MenuOverlay");
		
		pGame.sound.ChangeAmbianceVolume(0.25f, 2.5f);
		pGame.sound.PlayMenuUI(SoundManager.Menu.ShuffleStart, false, true);
		
		yield return new WaitForSeconds(0.5f);
		
		// With no current card there is nothing to slide out, so the sequence moves on at once.
		if (m_cardView != null)
		{
			m_menu.shuffleAnimator.SetTrigger(ANIM_CARDOUT);
			m_bCardOut = false;
		}
		else
		{
			m_bCardOut = true;
		}
		
		while (m_bCardOut == false)
		{
			yield return null;
		}
		
		if (m_newCardView != null)
		{
			UnityEngine.Object.DestroyObject(m_newCardView.gameObject);
			m_newCardView = null;
		}

		if (cardModel != null)
		{
			m_newCardView = CreateCardMetagameView(cardModel.GetId(), m_menu.rtCardViewRoot, this.OnClickCard);
			m_newCardView.transform.localPosition = new Vector3(0f, 194f, 0f);
			m_newCardView.transform.localScale = Vector3.one * 1.7f;
		}
		
		if (m_newCardView != null)
		{
			RectTransform rt = m_newCardView.GetComponent<RectTransform>();
			
			// Allocated once at the first new card's size and reused on later shuffles.
			if (m_texCardNext == null)
			{
				m_texCardNext = new Texture2D((int)rt.sizeDelta.x, (int)rt.sizeDelta.y, TextureFormat.RGBA32, false);
			}
			
			this.CaptureCard(m_newCardView, m_texCardNext, m_menu.rtCardViewRoot);
		}
		
		// Hidden so that only the tile wipe shows; OnEndShuffleAppear turns it back on.
		m_newCardView.gameObject.SetActive(false);
		
		GameObject goFx = UnityEngine.Object.Instantiate(m_menu.goCardFX, Vector3.zero, Quaternion.identity) as GameObject;
		RectTransform rtFx = goFx.GetComponent<RectTransform>();
		
		rtFx.SetParent(m_menu.rtCardRoot.parent);
		rtFx.localPosition = m_menu.rtCardRoot.localPosition;
		rtFx.anchoredPosition = m_menu.rtCardRoot.anchoredPosition;
		// The effect copies the card root's placement, enlarged by v2CardSizeOffset.
		rtFx.sizeDelta = m_menu.rtCardRoot.sizeDelta + m_menu.v2CardSizeOffset;
		
		m_nEndShowWipeIn = 0;
		CreateSplittedImage(m_texCardNext, true);
		
		while (m_nEndShowWipeIn == 0)
		{
			yield return null;
		}
		
		m_nEndHideWipeIn = 0;
		m_bNewCardViewShown = false;
		m_menu.shuffleAnimator.SetTrigger(ANIM_APPEAR);
		
		bool bHasClicked = false;
		// Waits until the new card is shown and two hide-wipe events have arrived. A mouse press
		// during this wait is remembered and skips the timed wait later on.
		while ((m_bNewCardViewShown == false) || (m_nEndHideWipeIn < 2))
		{
			if (Input.GetMouseButton(0))
			{
				bHasClicked = true;
			}
			
			yield return null;
		}
		
		goFx.GetComponentInChildren<Animator>().SetBool("OnFxShuffleEnd", true);

		float fStartWaitTime = Time.time;

		if (m_canHideCardDlg != null) 
		{
			while(m_canHideCardDlg())
			{
				yield return null;
			}
		}
		else
		{
			while (fStartWaitTime + WAIT_SHUFFLE_TIME > Time.time && !bHasClicked)
			{
				if (Input.GetMouseButton(0))
				{
					bHasClicked = true;
				}
				
				yield return null;
			}
		}
		
		m_menu.shuffleAnimator.SetTrigger(ANIM_CARDINSLOT);

		// The old card's quality sound plays before it is destroyed, then the new card becomes
		// current.
		if (m_cardView != null)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayOpeningSequenceChest(m_cardView.model.eQuality);
			UnityEngine.Object.Destroy(m_cardView.gameObject);
		}
		
		m_cardView = m_newCardView;
		m_newCardView = null;
		
		SelreniaTools.UpdateSortingName(m_menu.gameObject, "MenuOverlay", "Menu");
		SelreniaTools.RemoveSorting(m_menu.gameObject);
		pGame.SetEventSystemEnabled(true);

		m_menu.EndOfShuffleAnimation();
		
		pGame.sound.ChangeAmbianceVolume(1.0f, 2.5f);
		
		// Cleared last, so bIsShuffling stays true until all the restoring above is done.
		m_bShuffling = false;
	}
	
	/// <summary>
	/// Ignored during a shuffle or an unfinished zoom. Each accepted click flips the zoom: Appear
	/// zooms in and CardInSlot zooms out.
	/// </summary>
	public void OnClickCard(CardView card)
	{
		if (m_bShuffling || m_bZooming)
		{
			return;
		}
		
		m_bZooming = true;
		m_bZoomedCard = (m_bZoomedCard == false);
		
		if (m_bZoomedCard == true)
		{
			m_menu.shuffleAnimator.SetTrigger(ANIM_APPEAR);
		}
		else
		{
			m_menu.shuffleAnimator.SetTrigger(ANIM_CARDINSLOT);
		}
	}
	
	public void OnEndShowWipeIn()
	{
		++m_nEndShowWipeIn;
	}
	
	public void OnEndHideWipeIn()
	{
		++m_nEndHideWipeIn;
	}
	
	/// <summary>
	/// During a shuffle this reveals the hidden new card. It also ends a zoom-in, because zooming
	/// in uses the same Appear trigger.
	/// </summary>
	public void OnEndShuffleAppear()
	{
		if (m_bShuffling == true && m_newCardView != null)
		{
			m_newCardView.gameObject.SetActive(true);
			m_bNewCardViewShown = true;
		}
		
		if (m_bZooming == true)
		{
			m_bZooming = false;
		}
	}
	
	public void OnEndShuffleCardInSlot()
	{
		if (m_bZooming == true)
		{
			m_bZooming = false;
		}
	}
	
	/// <summary>
	/// Hides the old card and releases the coroutine's card-out wait.
	/// </summary>
	public void OnEndShuffleCardOut()
	{
		if (m_cardView != null)
		{
			m_cardView.gameObject.SetActive(false);
		}
		m_bCardOut = true;
	}
}
