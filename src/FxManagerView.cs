/*
 * Creates one object pool per effect prefab and hands out effect views from those pools, parented
 * under the main root or the tutorial root. Start builds the pools one per frame and sets bIsReady
 * only at the end; the play methods index the pools, so they cannot be used before then. Most
 * effects go through GetViewFxInstance, which caps live instances per prefab and passes OnEndFx as
 * the end delegate so that finished effects return to their pool. The last-colour jumper and grid
 * instead keep one cached instance each, reused by later play calls until the matching Stop method
 * pools it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxManagerView : MonoBehaviour
{
	private lwObjectPool[]		m_FxPool;
	private FxBaseView[]		m_FxPrefab;
	private Transform			m_trFxRoot;
	private Transform			m_tutoFxRoot;

	private FxLastColorJumper	m_lastColorJumper;
	private FxLastColorGrid		m_lastColorGrid;

	private bool				m_bIsReady;

	/// <summary>
	/// Indexed by prefab enum value. Each entry is both the pool's initial size and the most
	/// instances GetViewFxInstance allows in use at once.
	/// </summary>
	static readonly int[] INIT_POOL_COUNT = new int[] {
		5,
		8,
		8,
		1,
		2,
		3,
		2,
		8,
		32,
		32,
		32,
		1, // LastColorJumper
		1, // LastColorGrid
		3,
		8,
		5,
		3
	};
	
	public Transform tutoTr 			{	get { return m_tutoFxRoot;      }	}
	public Transform trFxRoot			{	get { return m_trFxRoot;		}	}
	public bool bIsReady				{	get { return m_bIsReady;		}	}

	public void SetFxRoot(GameObject goRoot)		{	m_trFxRoot   = goRoot.transform;		}
	public void SetTutoLayout(GameObject fXTutoLayout)	{ m_tutoFxRoot = fXTutoLayout.transform; }
	public lwObjectPool GetFxPool(GameEnums.ViewFxPrefab FxPool) {	return m_FxPool[(int)FxPool];		}

	#region Draw Fx
	// Status FX
	public void PlayDrawAnim(Vector3 vPos, int nCellSize, Color c, bool bIsInLastColor) {
		GetViewFxInstance<FxCellDraw>(bIsInLastColor == true ? GameEnums.ViewFxPrefab.DrawFxLastColor : GameEnums.ViewFxPrefab.DrawFxNormal, vPos, m_trFxRoot, new FxCellDraw.FxCellDrawData(c, nCellSize, true, false));
	}

	public void PlayMissAnim(Vector3 vPos, int nCellSize, Color c, bool bInPowerUpSelection) {
		GetViewFxInstance<FxCellDraw>(GameEnums.ViewFxPrefab.DrawFxWrong, vPos, m_trFxRoot, new FxCellDraw.FxCellDrawData(c, nCellSize, true, bInPowerUpSelection));
	}
	#endregion

	#region Tuto
	public FxTutoClueHighlight HighlightClue(Vector3 vPos, int nCellSize) {
		return (GetViewFxInstance<FxTutoClueHighlight>(GameEnums.ViewFxPrefab.TutoClueHighlight, vPos, m_tutoFxRoot, nCellSize));
	}

	public FxTutoCellsHighlight HighlightCells(Vector3 vStart, Vector3 vSize) {
		return (GetViewFxInstance<FxTutoCellsHighlight>(GameEnums.ViewFxPrefab.TutoCellHighlight, vStart, m_tutoFxRoot, vSize));
	}


	public FxTutoBlockAnimation SetBlockAnimation(Color c, Vector2 vSize, Vector3[] vStepArray)
	{
		return (GetViewFxInstance<FxTutoBlockAnimation>(GameEnums.ViewFxPrefab.TutoAnimationBlock, vStepArray[0], m_tutoFxRoot, new FxTutoBlockAnimation.FxTutoBlockAnimationData(c, vStepArray, vSize)));
	}


	public FxTutoFinger PlayFinger(FxTutoFinger.FxFingerData data) {
		return (GetViewFxInstance<FxTutoFinger>(GameEnums.ViewFxPrefab.TutoFinger, Vector3.zero, m_tutoFxRoot, data));
	}

	public void ReleaseFinger(FxTutoFinger finger) {
		if (finger != null) {
			// The finger goes back to pool slot 3 by number rather than by its prefab id, so this
			// depends on that pool's position.
			m_FxPool[3].PoolObject(finger.gameObject);
		}
	}

	public FxTutoArrow AddTutoArrow(int nCellSize, Vector2[] vArray, bool bInRow, bool bReverse, bool bInversed, int nSpriteId) {
		return (GetViewFxInstance<FxTutoArrow>(GameEnums.ViewFxPrefab.TutoArrow, Vector3.zero, m_tutoFxRoot, new FxTutoArrow.FxTutoArrowData(nCellSize, vArray, bInRow, bReverse, false, bInversed, nSpriteId)));
	}

	public FxTutoArrow AddTutoArrowStraight(int nCellSize, Vector2[] vArray, bool bInRow, bool bReverse, bool bInversed) {
		return (GetViewFxInstance<FxTutoArrow>(GameEnums.ViewFxPrefab.TutoArrowStraight, Vector3.zero, m_tutoFxRoot, new FxTutoArrow.FxTutoArrowData(nCellSize, vArray, bInRow, bReverse, true, bInversed, 0)));
	}
	
	#endregion

	#region Clue Fx
	public void PlayFeedBackAnim(Vector3 vPos, string sMsg) {
		// The bounds are the root's world x plus or minus half its width. For a width of 1080 at x
		// 0, the popup is kept between -540 and 540.
		RectTransform rt = m_trFxRoot.GetComponent<RectTransform>();
		float fCanvasXSize = (rt.sizeDelta.x / 2);

		FxFeedBackPop.FxFeedBackData fbData = new FxFeedBackPop.FxFeedBackData(
			sMsg,						// message
			vPos,						// Position
			0.1f,						// Start Scale
			1.0f,						// End Scale
			1.0f,						// Anim Time
			rt.position.x - fCanvasXSize,	// Min X
			rt.position.x + fCanvasXSize,	// Max X
			0.1f						// Wait Time
		);
		GetViewFxInstance<FxFeedBackPop>(GameEnums.ViewFxPrefab.FeedBack, vPos, m_trFxRoot, fbData);
	}

	/// <summary>
	/// Returns any effect given this delegate to the pool matching its prefab id, so prefabId must
	/// match the pool the effect came from.
	/// </summary>
	public void OnEndFx(FxBaseView fx) {
		int nFXPoolIndex = (int)fx.prefabId;
		m_FxPool[nFXPoolIndex].PoolObject(fx.gameObject);
	}

	#endregion

	#region LineEnded Fx
	/// <summary>
	/// This bypasses the instance cap and reuses the cached jumper, so a second call restarts the
	/// same object with new data.
	/// </summary>
	public void PlayLastColorJumper(FxBaseView.OnEndFx OnEndFx, Vector2 vStart, Vector2 vEnd, Color color, float fDuration) {
		if (m_lastColorJumper == null) {
			lwObjectPool pool	= m_FxPool[(int)GameEnums.ViewFxPrefab.LastColorJumper];
			GameObject obj		= pool.GetInstance(vStart, m_tutoFxRoot);
			obj.transform.localScale = Vector3.one;
			m_lastColorJumper	= obj.GetComponent <FxLastColorJumper>();
		}
		m_lastColorJumper.Init(OnEndFx, GameEnums.ViewFxPrefab.LastColorJumper, new FxLastColorJumper.fxLastColorJumperData(vStart, vEnd, color, fDuration));
	}

	/// <summary>
	/// Clearing the field makes the next play call take a fresh instance from the pool.
	/// </summary>
	public void StopLastColorJumper() {
		if (m_lastColorJumper != null) {
			m_FxPool[(int)GameEnums.ViewFxPrefab.LastColorJumper].PoolObject(m_lastColorJumper.gameObject);
			m_lastColorJumper = null;
		}
	}

	public void PlayLastColorGrid(FxBaseView.OnEndFx OnEndFx, Vector2 vGridCenter, Vector2 vGridSize, GridView.TurningAngle eAngle, float fDuration) {
		if (m_lastColorGrid == null) {
			lwObjectPool pool	= m_FxPool[(int)GameEnums.ViewFxPrefab.LastColorGrid];
			GameObject obj		= pool.GetInstance(vGridCenter, m_tutoFxRoot);
			obj.transform.localScale = Vector3.one;
			m_lastColorGrid		= obj.GetComponent<FxLastColorGrid>();
		}

		// A quarter turn or three-quarter turn swaps width and height, so 400 by 600 becomes 600
		// by 400; other angles keep the size.
		switch (eAngle) {
			case GridView.TurningAngle.Rotation90:
			case GridView.TurningAngle.Rotation270:
				vGridSize = new Vector2(vGridSize.y, vGridSize.x);
				break;
		}

		m_lastColorGrid.Init(OnEndFx, GameEnums.ViewFxPrefab.LastColorGrid, new FxLastColorGrid.fxLastColorGridData(vGridCenter, vGridSize, fDuration));
	}

	public void StopLastColorGrid() {
		if (m_lastColorGrid != null) {
			m_FxPool[(int)GameEnums.ViewFxPrefab.LastColorGrid].PoolObject(m_lastColorGrid.gameObject);
			m_lastColorGrid = null;
		}
	}

	/// <summary>
	/// Tile wipes are neither cached nor capped, so each call takes a new instance, which the
	/// effect returns through OnEndFx.
	/// </summary>
	public void PlayLastColorTileWide(Vector2 v2Pos, float fDuration) {
		lwObjectPool pool = m_FxPool[(int)GameEnums.ViewFxPrefab.LastColorTileWipe];
		GameObject obj = pool.GetInstance(v2Pos, m_tutoFxRoot);
		obj.transform.localScale = Vector3.one;
		FxLastColorTileWipe fxTileWide = obj.GetComponent<FxLastColorTileWipe>();
		fxTileWide.Init(OnEndFx, GameEnums.ViewFxPrefab.LastColorTileWipe, new FxLastColorTileWipe.fxLastColorTileWipeData(v2Pos, fDuration));
	}
	#endregion

	#region Score Fx
	public void PlayScoreFX(GameEnums.ViewFxPrefab ePrefab, Vector3 vPos) {
		GetViewFxInstance<FxShowSprite>(ePrefab, vPos, m_trFxRoot, null);
	}
	#endregion

	/// <summary>
	/// Returns null with a warning when the pool already has as many instances in use as its table
	/// entry, so callers must handle null. Example: with 32 instances of a prefab capped at 32
	/// still live, the next request is refused until one ends.
	/// </summary>
	T GetViewFxInstance<T>(GameEnums.ViewFxPrefab ePrefab, Vector3 vPos, Transform fxParenTr, object data) where T : FxBaseView {
		int nFXPoolIndex = (int)ePrefab;
		lwObjectPool pool = m_FxPool[nFXPoolIndex];
		if (pool.GetUsedInstanceCount() >= INIT_POOL_COUNT[nFXPoolIndex]) {
			Debug.LogWarning("GetViewFxInstance of " + ePrefab + " rejected! (" + INIT_POOL_COUNT[nFXPoolIndex] + ")");
			return null;
		}
		GameObject obj		= pool.GetInstance(vPos, fxParenTr);
		obj.transform.localScale = Vector3.one;
		T fx				= obj.GetComponent<T>();
		fx.Init(OnEndFx, ePrefab, data);
		return fx;
	}

	/// <summary>
	/// Waits one frame before loading prefabs from the asset holder, then yields after each pool so
	/// that setup is spread across frames.
	/// </summary>
	IEnumerator Start() {
		int nCount = (int)GameEnums.ViewFxPrefab.Count;
		m_FxPool = new lwObjectPool[nCount];
		m_FxPrefab = new FxBaseView[nCount];

		yield return null;
		{
			for (int i = 0; i < nCount; ++i) {
				m_FxPrefab[i] = lwAssetHolder.GetArrayAssetElement<FxBaseView>("ViewFX", i);
				m_FxPool[i] = gameObject.AddComponent<lwObjectPool>();
				m_FxPool[i].Init(m_FxPrefab[i].gameObject, i < INIT_POOL_COUNT.Length ? INIT_POOL_COUNT[i] : 0, transform);
				yield return null;
			}
		}

		// Kept across scene loads so that this object and its pools survive.
		DontDestroyOnLoad(gameObject);
		m_bIsReady = true;
	}
}
