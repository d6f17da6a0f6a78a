/*
 * Runs the HUD intro that opens a level and reports its stages through m_onEventDlg. StartIntro
 * first sets the HUD synchronously: it shows header and stack parts and pushes the color stack
 * manager and its stacks to the right. It then starts a coroutine. That coroutine raises INTRO and
 * hides the timer and clues, waits for the curtains on normal levels, and slides the stack manager
 * back. Next it plays either the tutorial animation or one intro prefab per level feature.
 * CoreloopIntroEnd then raises GRID_SHOWED, slides the stacks in, selects stack 0 and raises
 * START_PLAYING. CoreloopEnd raises STOP_PLAYING with the last color parameters.
 */
using UnityEngine;
using System.Collections;

public class LevelTransitionManager : MonoBehaviour
{
	public enum EventType
	{
		INTRO = 0,
		GRID_SHOWED,
		START_PLAYING,
		STOP_PLAYING,
		/// <summary>
		/// Count sits after the real events, so its value equals the number of events; this class
		/// never raises it.
		/// </summary>
		Count
	}

	public delegate void OnTransitionEvent(EventType evt, object data = null);

	/// <summary>
	/// These offsets are added to HUD positions; the stack manager is pushed by ten times
	/// STACK_MGR_INTRO_OFFSET in InitCoreloopIntro.
	/// </summary>
	public const float STACK_MGR_INTRO_OFFSET = 1500f;
	public const float STACKS_INTRO_OFFSET = 1500f;
	public const float PREVIEW_INTRO_OFFSET = 250f;

	public OnTransitionEvent m_onEventDlg;
	HUD m_hud;

	/// <summary>
	/// Must run before StartIntro, because the intro steps read m_hud directly without a null
	/// check.
	/// </summary>
	public void Init(HUD hud)
	{
		m_hud = hud;
	}

	public void StartIntro(GridView gridView, Vec2i vGridSize)
	{
		// The layout changes finish before the coroutine starts, so the HUD is already offset on
		// the intro's first frame.
		InitCoreloopIntro();

		StartCoroutine(CoreloopIntroRoutine(gridView));
	}

	public void CoreloopEnd(LevelView levelView, LastColorAsset lastColorParams)
	{
		// The delegate is invoked without a null check, unlike the intro events; LevelView
		// subscribes the HUD handler once the HUD exists.
		m_onEventDlg(EventType.STOP_PLAYING, lastColorParams);
	}

	void OnDestroy()
	{
		m_hud = null;
	}

	// Preparation for intro routines
	void InitCoreloopIntro()
	{
		if(lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode == GameContext.GameMode.Classic)
		{
			ClassicHUD hud = m_hud as ClassicHUD;
			hud.pauseButton.gameObject.SetActive(true);
			if(hud.card != null)
			{
				hud.m_goFooter.SetActive(true);
			}
		}

		m_hud.headerTransform.gameObject.SetActive(true);

		if(m_hud.colorStackMng != null)
		{
			m_hud.colorStackMng.gameObject.SetActive(true);
		}

		// Example with 1500: the manager moves 15000 units right in local space and its stacks a
		// further 1500; CoreloopIntroRoutine and CoreloopIntroEnd slide them back.
		if(m_hud.colorStackMng != null)
		{
			m_hud.colorStackMng.transform.localPosition += Vector3.right * STACK_MGR_INTRO_OFFSET * 10;
			RectTransform rtStacks = m_hud.colorStackMng.rtStacks;
			rtStacks.localPosition = rtStacks.localPosition + Vector3.right * STACKS_INTRO_OFFSET;
		}
	}

	// Coroutine
	IEnumerator CoreloopIntroRoutine(GridView gridView)
	{
		GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
		GameContext gc = pGame.context;

		// Start transition routine
		if(m_onEventDlg != null) m_onEventDlg(EventType.INTRO);

		// Hide set
		if(!gc.bTutoLevel)
		{
			PrepareBrickRoutine();

			// Waiting for curtain to be opened
			while(!lwSingletonMonoBehaviour<GameSingleton>.instance.curtains.isOpened) yield return null;
		}

		// Normal levels always slide the stack manager in; tutorial levels do so only when the
		// tutorial asks for the color button part.
		if(!gc.bTutoLevel || pGame.tutoManager.NeedHudTutoPart(ClassicHUD.HudTutoPart.ColorButton))
		{
			// Display the stack manager
			float fSpeed = 10f;
			// Duration is 0.5 × 0.1 = 0.05 s; the move runs from 13500 to 15000 units left of the
			// manager's current world position.
			float fInvSpeed = 1f / fSpeed;
			yield return SelreniaTools.MoveRoutine(m_hud.colorStackMng.gameObject, 0.5f * fInvSpeed,
												 m_hud.colorStackMng.transform.position + Vector3.left * STACK_MGR_INTRO_OFFSET * 9,
												 m_hud.colorStackMng.transform.position + Vector3.left * STACK_MGR_INTRO_OFFSET * 10,
												 0f);
		}

		if(gc.bTutoLevel)
		{
			yield return AnimationTutoRoutine(gridView);
		}

		if(!gc.bTutoLevel)
		{
			yield return BricksIntroRoutine();
		}
																			
		yield return CoreloopIntroEnd();
	}
	
	/// <summary>
	/// Hides the timer and fades clue arrays to zero at once, under the same two conditions
	/// BricksIntroRoutine later checks to play their intro prefabs.
	/// </summary>
	void PrepareBrickRoutine()
	{
		GameContext pContext = lwSingletonMonoBehaviour<GameSingleton>.instance.context;

		if(pContext.gameMode == GameContext.GameMode.Classic)
		{
			LevelModel lvlModel = pContext.currentLevelModel;

			// Time counter
			if(lvlModel.HasOptionsDefined(Level.Options.Timed))
			{
				(m_hud as ClassicHUD).timeCounter.gameObject.SetActive(false);
			}

			// ClueBrick
			if(lvlModel.gridModel.brickFlag.HasFlagHiddenClues())
			{
				ClueColorView pClueColorView = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView.GetActiveClueColor();
				ClueArrayView[] arrClueArrayView = pClueColorView.GetComponentsInChildren<ClueArrayView>(true);
				for(int c = 0; c < arrClueArrayView.Length; c++)
				{
					arrClueArrayView[c].FadeTo(0f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Values index the "BrickHUDIntro" asset array, so their order must match that array.
	/// </summary>
	enum BrickHUDIntro
	{
		TimedLevel = 0,
		HiddenClues
	}

	/// <summary>
	/// Does nothing when there is no tutorial animation, leaving grid visibility unchanged.
	/// </summary>
	IEnumerator AnimationTutoRoutine(GridView gridView)
	{
		TutoManager tutoMgr = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager;
		if(tutoMgr != null && tutoMgr.tutoAnimation != null)
		{
			Animator animHudHeader = m_hud.headerTransform.GetComponent<Animator>();
			RuntimeAnimatorController animController = animHudHeader.runtimeAnimatorController;
			// Detaching the controller keeps the header from animating until the tutorial
			// animation has started; it is restored below.
			animHudHeader.runtimeAnimatorController = null;

			while(tutoMgr.tutoAnimation != null && !tutoMgr.tutoAnimation.bIsAnimationStarted) yield return null;

			animHudHeader.runtimeAnimatorController = animController;
			animHudHeader.enabled = true;

			while(tutoMgr.tutoAnimation != null && !tutoMgr.tutoAnimation.bIsAnimationUpdated) yield return null;
			// Skipped if tutoAnimation became null during the wait, because the loop above also
			// ends on null.
			if(tutoMgr.tutoAnimation != null) tutoMgr.tutoAnimation.ExecuteCommand("FadeOut");

			yield return new WaitForSeconds(0.2f);
			gridView.SetVisible(true);
			
			animHudHeader.SetTrigger("FadeIn");
		}
	}

	/// <summary>
	/// The timed intro plays before the hidden-clue intro, each waiting for the previous one; other
	/// modes or a null level model play nothing.
	/// </summary>
	IEnumerator BricksIntroRoutine()
	{
		GameContext pContext = lwSingletonMonoBehaviour<GameSingleton>.instance.context;
		if(pContext.gameMode == GameContext.GameMode.Classic)
		{
			LevelModel lvlModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel;
			if(lvlModel == null) { yield break; }

			if(lvlModel.HasOptionsDefined(Level.Options.Timed))
			{
				yield return BrickIntroRoutine(BrickHUDIntro.TimedLevel);
			}

			if(lvlModel.gridModel.brickFlag.HasFlagHiddenClues())
			{
				yield return BrickIntroRoutine(BrickHUDIntro.HiddenClues);
			}
		}
	}

	IEnumerator BrickIntroRoutine(BrickHUDIntro introId)
	{
		GameObject prefab = lwAssetHolder.GetArrayAssetElement<GameObject>("BrickHUDIntro", (int) introId);
		GameObject instance = Instantiate<GameObject>(prefab);
		// The instance is parented to the current level view with its local transform kept, and it
		// is destroyed once its routine ends.
		instance.transform.SetParent(lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.transform, false);
		SelreniaTools.SetSorting(instance, "IntroAnimation");

		BrickHUDIntroComponent introComponent = instance.GetComponent<BrickHUDIntroComponent>();
		yield return introComponent.ProcessRoutine();

		Destroy(instance);
	}

	IEnumerator CoreloopIntroEnd()
	{
		GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
		GameContext gc = pGame.context;

		// Start transition routine
		if(m_onEventDlg != null) m_onEventDlg(EventType.GRID_SHOWED);

		// This slide moves the stacks left by STACKS_INTRO_OFFSET over 0.25 s, undoing the shift
		// from InitCoreloopIntro.
		if(!gc.bTutoLevel || pGame.tutoManager.NeedHudTutoPart(ClassicHUD.HudTutoPart.ColorButton))
		{
			// Display the stack manager
			yield return StartCoroutine(SelreniaTools.MoveRoutine(m_hud.colorStackMng.rtStacks.gameObject, 0.25f,
																m_hud.colorStackMng.rtStacks.position,
																m_hud.colorStackMng.rtStacks.position + Vector3.left * STACKS_INTRO_OFFSET,
																0f));
		}

		// Select first stack
		m_hud.colorStackMng.SelectStack(0, false);

		// Start transition routine
		if(m_onEventDlg != null) m_onEventDlg(EventType.START_PLAYING);
	}
}
