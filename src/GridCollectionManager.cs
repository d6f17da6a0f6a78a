/*
 * Loads grid collections from the "GridCollection" asset array (or "TutorialGridCollection" for
 * tutorial name searches) and turns one stored grid into a GridModel, chosen by index, at random,
 * by name or by puzzle criteria. Every public lookup except the count and the synchronous random
 * pick starts a coroutine that waits for the collection to load, deserializes the chosen grid and
 * then reports it through GridModelFoundCbk. The SearchWithCriteria overloads fill in defaults
 * (any collection, no difficulty bricks, no tactic constraints) and all end in
 * SearchWithCriteriaInternal. The callback runs only at the end of a coroutine, so callers must
 * not expect a result when the public method returns.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Solver;

public class GridCollectionManager : MonoBehaviour
{
	/// <summary>
	/// Receives the collection index and grid index that were actually used, after clamping or
	/// searching, together with the model; the model is null when a search found nothing.
	/// </summary>
	public delegate void GridModelFoundCbk(int gridCollectionIndex, int gridIndex, GridModel gridCollection);

	public       int          GetGridCollectionCount()
	{
		// The false argument is passed through unchanged; the count is read again on each call
		// rather than cached.
		int nAssetCount = lwAssetHolder.GetAssetArrayCount(
			"GridCollection",
			false);
		return nAssetCount;
	}

	public       GridModel    GetRandomGrid(
		int collectionIndex,
		out int gridChosenIndex)
	{
		// Uses the synchronous overload of GetArrayAssetElement, unlike the coroutine methods
		// below, so the collection must be loadable immediately.
		GridCollection gridCollection = lwAssetHolder.GetArrayAssetElement<GridCollection>("GridCollection", collectionIndex);
		// Integer Random.Range excludes the upper bound, so with gridCount 12 the index is 0 to
		// 11.
		gridChosenIndex = UnityEngine.Random.Range(0, gridCollection.gridCount);
		GridModel gridModelFound = GridModel.DeserializeFromStorage(gridCollection, gridChosenIndex);
		return gridModelFound;
	}

	public       void         GetGridModel(
		int nNumCollection,
		int nNumGrid,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		StartCoroutine(GetGridModelInternal(nNumCollection, nNumGrid, onGridModelFoundCbk));
	}

	private      IEnumerator  GetGridModelInternal(
		int nNumCollection,
		int nNumGrid,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		const string CSTR_ARRAY_NAME = "GridCollection";
		int nCollectionCount = GetGridCollectionCount();
		// Out-of-range requests are pulled to the nearest valid collection, so asking for
		// collection 9 with 4 collections loads collection 3.
		nNumCollection = Mathf.Clamp(nNumCollection, 0, nCollectionCount - 1);
		GridCollection gridCollection = null;
		// Waits for the asset load to finish; the lambda is the only way the loaded collection
		// reaches this coroutine.
		yield return StartCoroutine(lwAssetHolder.GetArrayAssetElement<GridCollection>(CSTR_ARRAY_NAME, nNumCollection, (GridCollection value) => { gridCollection = value; }));
		int nGridCount = gridCollection.gridCount;
		// The grid index is clamped in the same way, and the clamped values, not the requested
		// ones, are passed to the callback.
		nNumGrid = Mathf.Clamp(nNumGrid, 0, nGridCount - 1);
		GridModel gridModel = GridModel.DeserializeFromStorage(gridCollection, nNumGrid);
		if (onGridModelFoundCbk != null)
		{
			onGridModelFoundCbk(nNumCollection, nNumGrid, gridModel);
		}
	}


	public       void         SearchWithName(
		string name,
		GridModelFoundCbk onGridModelFoundCbk,
		bool isTutorialGrid = false)
	{
		// A collection index of -1 means searching every collection from the first.
		SearchWithName(-1, 0, name, onGridModelFoundCbk, isTutorialGrid);
	}

	public       void         SearchWithName(
		int gridCollectionIndex,
		int gridIndex,
		string name,
		GridModelFoundCbk onGridModelFoundCbk,
		bool isTutorialGrid = false)
	{
		StartCoroutine(SearchWithNameInternal(gridCollectionIndex, gridIndex, name, onGridModelFoundCbk, isTutorialGrid));
	}

	private      IEnumerator  SearchWithNameInternal(
		int gridCollectionIndex,
		int gridIndex,
		string name,
		GridModelFoundCbk onGridModelFoundCbk,
		bool isTutorialGrid)
	{
		string assetArrayName = isTutorialGrid ? "TutorialGridCollection" : "GridCollection";
		int gridCollectionCount = lwAssetHolder.GetAssetArrayCount(assetArrayName, false);
		GridModel gridModel = null;
		// A negative index searches from collection 0; a non-negative index starts there and still
		// moves on to later collections if the name is absent.
		bool bSearchInAllCollection = gridCollectionIndex < 0;
		if (bSearchInAllCollection)
		{
			gridCollectionIndex = 0;
		}
		// The incoming grid index is always discarded, because the name lookup decides it.
		gridIndex = 0;
		while (gridModel == null && gridCollectionIndex < gridCollectionCount)
		{
			GridCollection gridCollection = null;
			yield return StartCoroutine(lwAssetHolder.GetArrayAssetElement<GridCollection>(assetArrayName, gridCollectionIndex, (GridCollection value) => { gridCollection = value; }));
			// A negative result means the name is not in this collection, which advances the loop
			// to the next one.
			gridIndex = gridCollection.GetGridIndexWithName(name);
			if (gridIndex >= 0)
			{
				gridModel = GridModel.DeserializeFromStorage(gridCollection, gridIndex);
			}
			else
			{
				gridCollectionIndex += 1;
			}
		}
		// The callback runs even when nothing matched; in that case the model is null and the
		// collection index equals the collection count.
		if (onGridModelFoundCbk != null)
		{
			onGridModelFoundCbk(gridCollectionIndex, gridIndex, gridModel);
		}
	}

	public       void         SearchWithCriteria(
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		const int CI_RESULT_GRID_COLLECTION_INDEX = -1;
		const int CI_RESULT_GRID_INDEX = 0;
		SearchWithCriteria(CI_RESULT_GRID_COLLECTION_INDEX, CI_RESULT_GRID_INDEX
			, nAskedWidth, nAskedHeight
			, nColorsMin, nColorsMax
			, nDiffMin, nDiffMax
			, default(DifficultyBrickFlag)
			, Constants.noTactics
			, Constants.noTactics
			, onGridModelFoundCbk);
	}

	public       void         SearchWithCriteria(
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		lwEnumFlag<Solver.Tactic> xTacticMask,
		lwEnumFlag<Solver.Tactic> xForbidTacticMask,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		const int CI_RESULT_GRID_COLLECTION_INDEX = -1;
		const int CI_RESULT_GRID_INDEX = 0;
		SearchWithCriteria(CI_RESULT_GRID_COLLECTION_INDEX, CI_RESULT_GRID_INDEX
			, nAskedWidth, nAskedHeight
			, nColorsMin, nColorsMax
			, nDiffMin, nDiffMax
			, default(DifficultyBrickFlag)
			, xTacticMask
			, xForbidTacticMask
			, onGridModelFoundCbk);
	}

	public       void         SearchWithCriteria(
		int nResultGridCollectionIndex,
		int nResultGridIndex,
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		SearchWithCriteria(nResultGridCollectionIndex, nResultGridIndex
			, nAskedWidth, nAskedHeight
			, nColorsMin, nColorsMax, nDiffMin, nDiffMax
			, default(DifficultyBrickFlag)
			, onGridModelFoundCbk);
	}

	public       void         SearchWithCriteria(
		int nResultGridCollectionIndex,
		int nResultGridIndex,
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		DifficultyBrickFlag requestedBrickFlags,
		GridModelFoundCbk onGridModelFoundCbk)
	{
		SearchWithCriteria(nResultGridCollectionIndex, nResultGridIndex, nAskedWidth, nAskedHeight, nColorsMin, nColorsMax, nDiffMin, nDiffMax
			, requestedBrickFlags
			, Constants.noTactics
			, Constants.noTactics
			, onGridModelFoundCbk);
	}

	public       void         SearchWithCriteria(
		int nResultGridCollectionIndex,
		int nResultGridIndex,
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		DifficultyBrickFlag requestedBrickFlags,
		lwEnumFlag<Solver.Tactic> xTacticMask,
		lwEnumFlag<Solver.Tactic> xForbidTacticMask,
		GridModelFoundCbk onGridModelFoundCbk,
		bool bFallback = true)
	{
		StartCoroutine(SearchWithCriteriaInternal(nResultGridCollectionIndex, nResultGridIndex, nAskedWidth, nAskedHeight, nColorsMin, nColorsMax, nDiffMin, nDiffMax, requestedBrickFlags, xTacticMask, xForbidTacticMask, onGridModelFoundCbk, bFallback));
	}

	private      IEnumerator  SearchWithCriteriaInternal(
		int nResultGridCollectionIndex,
		int nResultGridIndex,
		int nAskedWidth,
		int nAskedHeight,
		int nColorsMin,
		int nColorsMax,
		int nDiffMin,
		int nDiffMax,
		DifficultyBrickFlag requestedBrickFlags,
		lwEnumFlag<Solver.Tactic> xTacticMask,
		lwEnumFlag<Solver.Tactic> xForbidTacticMask,
		GridModelFoundCbk onGridModelFoundCbk,
		bool bFallback)
	{
		// Criteria store the larger side as width, so a request of 5x8 is searched as 8x5 and both
		// orientations match.
		int nSearchedWidth      = Mathf.Max(nAskedWidth, nAskedHeight);
		int nSearchedHeight     = Mathf.Min(nAskedWidth, nAskedHeight);
		// A negative width or height switches to the matcher that ignores size.
		bool bTakeCareOfSize    = nAskedWidth >= 0 && nAskedHeight >= 0;

		GridCollection.GridCriteria criteria = new GridCollection.GridCriteria();
		criteria.m_requestedWidth               = nSearchedWidth;
		criteria.m_requestedHeight              = nSearchedHeight;
		criteria.m_requestedMinimalColorCount   = nColorsMin;
		criteria.m_requestedMaximalColorCount   = nColorsMax;
		criteria.m_requestedMinimalDifficulty   = nDiffMin;
		criteria.m_requestedMaximalDifficulty   = nDiffMax;
		criteria.m_requestedDifficultyBricks    = requestedBrickFlags;
		// Allowed bricks equal requested bricks, so a grid may not contain any brick that was not
		// asked for.
		criteria.m_allowedDifficultyBricks      = requestedBrickFlags;
		// Tactics are allowed unless forbidden; with an empty forbid mask every tactic is allowed.
		criteria.m_allowedTactics               = ~xForbidTacticMask;
		criteria.m_requestedTactics             = xTacticMask;
		criteria.m_dispersionData               = null;

		int nGridCollectionCount = GetGridCollectionCount();
		Dictionary <GridCollection, int>  gridCollectionIndexDic    = new Dictionary<GridCollection, int>();
		List<KeyValuePair<GridCollection, int>> availableGrids      = new List<KeyValuePair<GridCollection, int>>();

		// A collection index of -1 scans all collections; any other value scans only that one
		// collection.
		int nGridCollectionIndexMin = nResultGridCollectionIndex == -1 ? 0 : nResultGridCollectionIndex;
		int nGridCollectionIndexMax = nResultGridCollectionIndex == -1 ? nGridCollectionCount : nResultGridCollectionIndex + 1;

		
		// Counts every stored grid that was scanned, matching or not, so the fallback is attempted
		// only when there was something to search.
		int nSumGridCount = 0;
		for (int nGridCollectionIndex = nGridCollectionIndexMin
			; nGridCollectionIndex < nGridCollectionIndexMax
			; ++nGridCollectionIndex)
		{
			GridCollection gridCollection = null;
			yield return StartCoroutine(lwAssetHolder.GetArrayAssetElement<GridCollection>("GridCollection", nGridCollectionIndex, (GridCollection value) => { gridCollection = value; }));

			if (gridCollection != null && gridCollection.gridCount > 0)
			{
				nSumGridCount += gridCollection.gridCount;

				int[] nIndexes = null;
				if (bTakeCareOfSize)
				{
					nIndexes = gridCollection.GetGridIndexesMatchingCriteria(criteria);
				}
				else
				{
					nIndexes = gridCollection.GetGridIndexesMatchingCriteriaDontCareSize(criteria);
				}
				
				// Maps each loaded collection object back to its array index, since the candidate
				// list keeps only the object.
				gridCollectionIndexDic.Add(gridCollection, nGridCollectionIndex);
				for (int i = 0; i < nIndexes.Length; ++i)
				{
					// Each candidate pairs a collection with one matching grid index, so the
					// random pick is uniform over all matching grids in all scanned collections.
					availableGrids.Add(new KeyValuePair<GridCollection, int>(gridCollection, nIndexes[i]));
				}
			}
		}

		// retriving 1 random grid
		GridModel gridModel = null;
		if (availableGrids.Count > 0)
		{
			availableGrids.Shuffle();
			int nRandomIndex = UnityEngine.Random.Range(0, availableGrids.Count);
			KeyValuePair<GridCollection, int> gridPair = availableGrids[nRandomIndex];
			nResultGridIndex = gridPair.Value;
			nResultGridCollectionIndex = gridCollectionIndexDic[gridPair.Key];
			gridModel = GridModel.DeserializeFromStorage(gridPair.Key, gridPair.Value);
		}

		// When nothing matched, the search is repeated once with the same size and collection
		// scope but with colors 2 to 7, difficulty 0 to 250 and no brick or tactic constraints;
		// bFallback false stops any further retry.
		if (gridModel == null && bFallback && nSumGridCount > 0)
		{
			Debug.LogWarningFormat("No grid found with criteria :\n{0}x{1}, colors [{2};{3}], difficulty [{4};{5}], tactics : {6} and {7}"
				, nAskedWidth, nAskedHeight
				, nColorsMin, nColorsMax
				, nDiffMin, nDiffMax
				, xTacticMask, xForbidTacticMask);

			// The indices passed in are still the caller's request, because they change only when
			// a grid is picked.
			yield return StartCoroutine(SearchWithCriteriaInternal(
				nResultGridCollectionIndex, nResultGridIndex
				, nAskedWidth, nAskedHeight
				, 2, 7
				, 0, 250
				, (DifficultyBrickFlag)0
				, Constants.noTactics
				, Constants.noTactics
				, (int a, int nGridIndex, GridModel gridModelFound) =>
				{ nResultGridCollectionIndex = a;
					nResultGridIndex = nGridIndex;
					gridModel = gridModelFound;
				}
				, false));
		}

		// A failed search always reports grid index -1, while the collection index keeps the
		// requested value or the one set by the fallback.
		if (gridModel == null)
		{
			nResultGridIndex = -1;
		}

		if (onGridModelFoundCbk != null)
		{
			onGridModelFoundCbk(nResultGridCollectionIndex, nResultGridIndex, gridModel);
		}
	}
}
