using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Decides whether a set of grid solver dispersions can satisfy a set of criteria dispersions by
/// turning each criteria entry into slots and narrowing which cells can fill which slot, per
/// special state type, until each slot holds one cell or an optional slot holds none.
/// </summary>
public static class GridCollectionDispersionMatchAlgorithm
{
	// Assumption : 
	// IN THIS VERSION we assume that the grid solver can have 1 set of cells matching a given dispersion (index, turn, nOptionsAvailable) only once.
	// to be more permissive and allow multiple cell per dispersion, work on matching each grid solver dispersion to a criteria slot rather than solving it as a whole pool 
	// of cells to fit in the slot sucess from grid solver to grid collection data set
	/// <summary>
	/// grid creator gamedesign dispersion data converted into general data for use in a solver algorithm.
	/// </summary>
	private class SearchSlot
	{
		public readonly bool isMandatory;
		public List<int> m_matchingCellIndexes;

		public SearchSlot(bool a_isMandatory)
		{
			isMandatory = a_isMandatory;
			m_matchingCellIndexes = new List<int>();
		}
	}

	/// <summary>
	/// Holds a group of cells together with the mandatory and optional slot keys they share;
	/// nothing shown reads or writes it.
	/// </summary>
	private struct ReduceSetOfCellsMatchingSameSlotsStructure
	{
		public int[] m_cellIndexes;
		public int[] m_mandatorySlotKeys;
		public int[] m_optionalSlotKeys;
	}

	/// <summary>
	/// ChangesMade means a pass removed at least one candidate, NoChanges means a pass left
	/// everything as it was, and NoMatch means a cell or a mandatory slot has run out of
	/// candidates, so the grid cannot fit.
	/// </summary>
	private enum ReductionResult
	{
		ChangesMade,
		NoChanges,
		NoMatch,
	}
	

	/// <summary>
	/// Assume that criteriaDispersion contains only dispersion of similar type.
	/// </summary>
	public static bool MatchDispersionData(GridCollection.GridCriteria.DispersionData[] criteriaDispersion, GridCollection.GridSolverHeader.DispersionData[] gridSolverDispersion)
	{

        // each criteria slot is divided in as many search slot (max count) they should consume
        Dictionary<GameEnums.CellSpecialState, List<SearchSlot>> map_searchSlotsPerCriteriaDispersion = new Dictionary<GameEnums.CellSpecialState, List<SearchSlot>>();
        // if I have index 3 in map_cellIndexPerGridSolverDispersion with key dispersion type and return a list containing 1, 5, 8 it means that cells 1, 5, 8 have a matching dispersion data for index 3.
        Dictionary<GameEnums.CellSpecialState, Dictionary<int, List<int>>> map_cellIndexPerGridSolverDispersion = new Dictionary<GameEnums.CellSpecialState, Dictionary<int, List<int>>>();
        // use assignment result to accelerate
        Dictionary<GameEnums.CellSpecialState, ReductionResult> map_matchingSearchSlotPerDispersionType = new Dictionary<GameEnums.CellSpecialState, ReductionResult>();

		//// Convert
		for(int i = 0; i < criteriaDispersion.Length; ++i)
		{
			GridCollection.GridCriteria.DispersionData m_gridCriteriaDispersion = criteriaDispersion[i];
			// A criteria entry with minCount 2 and maxCount 3 gives three slots, and only the
			// first two are mandatory. A maxCount of zero adds no slots and leaves the type
			// unregistered.
			for (int n = 0; n < m_gridCriteriaDispersion.maxCount; ++n)
			{
				SearchSlot searchSlot = new SearchSlot(n < m_gridCriteriaDispersion.minCount); // at index bigger than the min count the dispersion is optional.
				
                if (!map_searchSlotsPerCriteriaDispersion.ContainsKey(m_gridCriteriaDispersion.m_type))
				{
                    map_searchSlotsPerCriteriaDispersion.Add(m_gridCriteriaDispersion.m_type, new List<SearchSlot>());
                    map_matchingSearchSlotPerDispersionType.Add(m_gridCriteriaDispersion.m_type, ReductionResult.NoChanges);
                }
				
				// The slot key is the slot's position in the per-type list, so this read has to
				// come before the Add. The cell-to-slot lists refer to slots by this key.
				int nSearchSlotIndex = map_searchSlotsPerCriteriaDispersion[m_gridCriteriaDispersion.m_type].Count;
				map_searchSlotsPerCriteriaDispersion[m_gridCriteriaDispersion.m_type].Add(searchSlot);

				for (int j = 0; j < gridSolverDispersion.Length; ++j)
				{
					GridCollection.GridSolverHeader.DispersionData currentGridSolverDispersion = gridSolverDispersion[j];
					// A cell is a candidate when its type matches, its minMoveCount is at least
					// minMoveCountMin, and its offset lies within [minOffset, maxOffset], bounds
					// included.
					if (currentGridSolverDispersion.type == m_gridCriteriaDispersion.m_type
						&& currentGridSolverDispersion.minMoveCount >= m_gridCriteriaDispersion.dispersion.minMoveCountMin
						&& currentGridSolverDispersion.offset >= m_gridCriteriaDispersion.dispersion.minOffset
						&& currentGridSolverDispersion.offset <= m_gridCriteriaDispersion.dispersion.maxOffset)
					{
                        searchSlot.m_matchingCellIndexes.Add(currentGridSolverDispersion.cellIndex);
                        
                        if (!map_cellIndexPerGridSolverDispersion.ContainsKey(currentGridSolverDispersion.type))
						{
							map_cellIndexPerGridSolverDispersion.Add(currentGridSolverDispersion.type, new Dictionary<int, List<int>>());
						}

						if (!map_cellIndexPerGridSolverDispersion[currentGridSolverDispersion.type].ContainsKey(currentGridSolverDispersion.cellIndex))
						{
							map_cellIndexPerGridSolverDispersion[currentGridSolverDispersion.type].Add(currentGridSolverDispersion.cellIndex, new List<int>());
						}
						// A cell that fits several slots keeps every slot key here, and the Reduce
						// steps remove keys as assignments become certain.
						map_cellIndexPerGridSolverDispersion[currentGridSolverDispersion.type][currentGridSolverDispersion.cellIndex].Add(nSearchSlotIndex);
					}
				}
			}
		}

        bool bSolvable = true;
        do
        {
            // The keys are copied into a new list because the map is written to inside the loop
            // and entries are removed after it.
            List<GameEnums.CellSpecialState> reductionCanBeAttempedList = new List<GameEnums.CellSpecialState>(map_matchingSearchSlotPerDispersionType.Keys);
			List<GameEnums.CellSpecialState> hasNotChangedList = new List<GameEnums.CellSpecialState>();

            for (int j = 0; bSolvable && j < reductionCanBeAttempedList.Count; ++j)
            {
                GameEnums.CellSpecialState specialState = reductionCanBeAttempedList[j];
                List<SearchSlot> searchSlotList = map_searchSlotsPerCriteriaDispersion[specialState];
               
                if (map_cellIndexPerGridSolverDispersion.ContainsKey(specialState))
                {
                    Dictionary<int, List<int>> cellIndexPerGridSolverDispersion = map_cellIndexPerGridSolverDispersion[specialState];
                    ReductionResult reductionResult = Reduce(ref searchSlotList, ref cellIndexPerGridSolverDispersion);

                    // refresh, in case the classes needs to be rewritten.
                    map_searchSlotsPerCriteriaDispersion[specialState] = searchSlotList;
                    map_cellIndexPerGridSolverDispersion[specialState] = cellIndexPerGridSolverDispersion;
                    map_matchingSearchSlotPerDispersionType[specialState] = reductionResult;

					if (reductionResult == ReductionResult.NoChanges)
					{
						hasNotChangedList.Add(specialState);
					}
					else if (reductionResult == ReductionResult.NoMatch)
					{
						bSolvable = false;
					}
				}
                else
                {
                    // The criteria ask for this type but no grid cell of this type met any slot,
                    // so the grid cannot fit unless every slot of this type is optional.
                    bSolvable = !searchSlotList.Exists(slot => slot.isMandatory);
                    // A type in the criteria dispersion set doesn't have been found in the grid dispersion set.
                }
            }

            for (int j = 0; j < hasNotChangedList.Count; ++j)
            {
                // Types that no longer change are dropped from further passes. The loop stops when
                // none are left, when every remaining type gave NoChanges, or when any type gave
                // NoMatch.
                map_matchingSearchSlotPerDispersionType.Remove(hasNotChangedList[j]);
            }
        }
        // This loop has to finish before the check below, because Reduce may still narrow a type
        // on a later pass.
        while (
                bSolvable
                && map_matchingSearchSlotPerDispersionType.Count > 0
                && MergeResult(new List<ReductionResult>(map_matchingSearchSlotPerDispersionType.Values).ToArray()) == ReductionResult.ChangesMade
              );


        Dictionary<GameEnums.CellSpecialState, List<SearchSlot>>.Enumerator enumerator = map_searchSlotsPerCriteriaDispersion.GetEnumerator();
        while (bSolvable && enumerator.MoveNext())
        {
            for (int n = 0; bSolvable && n < enumerator.Current.Value.Count; ++n)
            {
                // a search slot is valid if only one index matches
                // or a slot is optional and we couldn't find a match
                bSolvable = enumerator.Current.Value[n].m_matchingCellIndexes.Count == 1
                    || (!enumerator.Current.Value[n].isMandatory && enumerator.Current.Value[n].m_matchingCellIndexes.Count == 0);
                // we should log a warning if several n indexes match
                if (enumerator.Current.Value[n].m_matchingCellIndexes.Count > 1)
                {
                    bSolvable = false;
                    Debug.LogWarning("We need to reduce the assignments more. Ask a programmer !");
                }
            }
        }
        return bSolvable;
	}

    /// <summary>
    /// NoMatch outranks ChangesMade, and ChangesMade outranks NoChanges. An empty input gives
    /// NoChanges.
    /// </summary>
    private static ReductionResult MergeResult(params ReductionResult[] results)
    {
        ReductionResult result = ReductionResult.NoChanges;
        
        for (int i = 0; i < results.Length && result != ReductionResult.NoMatch; ++i)
        {
            if (results[i] == ReductionResult.NoMatch)
            {
                result = ReductionResult.NoMatch;
            }
            else if (results[i] == ReductionResult.ChangesMade && result == ReductionResult.NoChanges)
            {
                result = ReductionResult.ChangesMade;
            }
        }
        return result;
    }

    /// <summary>
    /// Runs the single-slot-cell pass until it stops changing, then the single-cell-mandatory-slot
    /// pass the same way, then one set-matching pass. Any NoMatch cuts the rest short.
    /// </summary>
    private static ReductionResult Reduce(ref List<SearchSlot> a_solverDispersionPerCriteriaDispersion, ref Dictionary<int, List<int>> a_cellIndexReferences)
    {
        ReductionResult reductionResult = ReductionResult.NoChanges;
        ReductionResult internalReductionResult = ReductionResult.ChangesMade;
        while(reductionResult != ReductionResult.NoMatch && internalReductionResult == ReductionResult.ChangesMade)
        {
            internalReductionResult = ReduceCellMatchingOneSearchSlot(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences);
            reductionResult = MergeResult(reductionResult, internalReductionResult);
        }

        internalReductionResult = ReductionResult.ChangesMade;
        while(reductionResult != ReductionResult.NoMatch && internalReductionResult == ReductionResult.ChangesMade)
        {
            internalReductionResult = ReduceMandatorySlotMatchingOneCell(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences);
            reductionResult = MergeResult(reductionResult, internalReductionResult);
        }
        
		// Complexity is multiplication of the search slots and the multiple match ones. 
		// We could store the number of redundant slot in a dictionary so that the complexity falls to O(slotNbr) 
		// but in the case of map the number of slots is so small that it doesn't worth it.
		if (reductionResult != ReductionResult.NoMatch)
		{
			internalReductionResult = ReduceSetOfCellsMatchingSameSlots(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences);
			reductionResult = MergeResult(reductionResult, internalReductionResult);
		}
        return reductionResult;
    }

    /// <summary>
    /// make sure that all references of a searchslotKey to the concerned cellIndex only have one cell, also make sure that this cell isn't referenced by any
    /// other search slot key.
    /// </summary>
    private static bool MakeMatch(ref List<SearchSlot> a_solverDispersionPerCriteriaDispersion, ref Dictionary<int, List<int>> a_cellIndexReferences, int searchSlotKey, int cellIndex)
    {
        bool assignmentsHaveChanged = false;
        int i = 0;
        // Every other candidate is removed from the chosen slot. Index i advances only when
        // nothing was removed, because RemoveAt shifts the later items down.
        while (i < a_solverDispersionPerCriteriaDispersion[searchSlotKey].m_matchingCellIndexes.Count)
        {
            int currentSearchSlotAvailableCellIndex = a_solverDispersionPerCriteriaDispersion[searchSlotKey].m_matchingCellIndexes[i];
            if (currentSearchSlotAvailableCellIndex != cellIndex)
            {
                int indexInList = a_cellIndexReferences[currentSearchSlotAvailableCellIndex].IndexOf(searchSlotKey);
                a_cellIndexReferences[currentSearchSlotAvailableCellIndex].RemoveAt(indexInList);
                a_solverDispersionPerCriteriaDispersion[searchSlotKey].m_matchingCellIndexes.RemoveAt(i);

                assignmentsHaveChanged = true;
            }
            else
            {
                ++i;
            }
        }

        i = 0;
        // Every other slot loses this cell, so after the call the cell and the slot refer only to
        // each other.
        while(i < a_cellIndexReferences[cellIndex].Count)
        {
			int currentSearchSlotKey = a_cellIndexReferences[cellIndex][i];
			if (currentSearchSlotKey != searchSlotKey)
			{
				bool result = a_solverDispersionPerCriteriaDispersion[currentSearchSlotKey].m_matchingCellIndexes.Remove(cellIndex);
				a_cellIndexReferences[cellIndex].RemoveAt(i);

				assignmentsHaveChanged = true;
			}
			else
			{
				++i;
			}
        }
        return assignmentsHaveChanged;
    }

    private static ReductionResult ReduceCellMatchingOneSearchSlot(ref List<SearchSlot> a_solverDispersionPerCriteriaDispersion, ref Dictionary<int, List<int>> a_cellIndexReferences)
    {
        ReductionResult result = ReductionResult.NoChanges;

        // The keys and values are snapshots, but the value lists are the same objects, so
        // MakeMatch changes show up here while the loop runs.
        List<int> cellIndexList = new List<int>(a_cellIndexReferences.Keys);
        List<List<int>> searchSlotReferenceList = new List<List<int>>(a_cellIndexReferences.Values);

        // This loop visits every cell and stops early only when the result is NoMatch. The outer
        // loop in Reduce calls again while changes are made.
        for (int i = 0; i < cellIndexList.Count && result != ReductionResult.NoMatch; ++i)
        {
            // A cell that lost all its slots gives NoMatch here, even though the final check only
            // counts slots and would not fail on a leftover cell.
            if (searchSlotReferenceList[i].Count == 0)
            {
                result = ReductionResult.NoMatch;
            }
            else if (searchSlotReferenceList[i].Count == 1)
            {
                int currentCellIndex = cellIndexList[i];
                int currentSearchSlotIndex = searchSlotReferenceList[i][0];
                if (MakeMatch(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences, currentSearchSlotIndex, currentCellIndex))
                {
                    result = ReductionResult.ChangesMade;
                }
            }
        }

        return result;
    }

    private static ReductionResult ReduceMandatorySlotMatchingOneCell(ref List<SearchSlot> a_solverDispersionPerCriteriaDispersion, ref Dictionary<int, List<int>> a_cellIndexReferences)
    {
        ReductionResult result = ReductionResult.NoChanges;

        for (int i = 0; result != ReductionResult.NoMatch && i < a_solverDispersionPerCriteriaDispersion.Count; ++i)
        {
            // Optional slots are skipped because they may stay empty. An empty mandatory slot
            // means there is no solution.
            if(a_solverDispersionPerCriteriaDispersion[i].isMandatory)
            {
                if (a_solverDispersionPerCriteriaDispersion[i].m_matchingCellIndexes.Count == 0)
                {
                    result = ReductionResult.NoMatch;
                }
                else if (a_solverDispersionPerCriteriaDispersion[i].m_matchingCellIndexes.Count == 1)
                {
                    int currentCellIndex = a_solverDispersionPerCriteriaDispersion[i].m_matchingCellIndexes[0];
                    int currentSearchSlotIndex = i;
                    if (MakeMatch(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences, currentSearchSlotIndex, currentCellIndex))
                    {
                        result = ReductionResult.ChangesMade;
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    ///  Remove slots references from the least common multiple of slot lists
    ///  e.g. Match four cells to for bombs 
    ///  {
    ///     //search slot references:
    ///     { 1, { 0 } },
    ///     { 2, { 0, 4, 1, 2, 3 } },
    ///     { 6, { 0, 4, 1, 2, 3 } },
    ///     { 7, { 0, 4, 1, 2, 3 } },
    ///     { 8, { 0, 4, 1, 2, 3 } }
    ///     // search slot list are:
    ///     //{ 0 },      <-
    ///     //{ 4, 1, 2, 3 },
    ///     //{ 4, 1, 2, 3 },
    ///     //{ 4, 1, 2, 3 },
    ///     //{ 4, 1, 2, 3 }
    ///  }
    ///  
    /// Thus one can deduce that 
    /// cell 1 -> slot 0
    /// cell 2 -> slot 4 | slot 1 | slot 2 | slot 3
    /// cell 6 -> slot 4 | slot 1 | slot 2 | slot 3
    /// cell 7 -> slot 4 | slot 1 | slot 2 | slot 3
    /// cell 8 -> slot 4 | slot 1 | slot 2 | slot 3
    /// 
    /// only two cell can match 4 slots, optional or not.
    /// So we can say that the least common multiple is the cells {1} and slot that have a 100% cell match ratio 
    /// {
    ///     // we made assignments, now this is the new situation:
    ///     { 1, { 0 } },   <-
    ///     { 2, { 4, 1, 2, 3 } },
    ///     { 6, { 4, 1, 2, 3 } },
    ///     { 7, { 4, 1, 2, 3 } },
    ///     { 8, { 4, 1, 2, 3 } }
    /// } 
    /// 
    /// this function doesn't handle case where the LCM can't be computed because the intersect between matching cells and matching slot isn't 100%.
    /// This is why we continue with the optional slot reduction.
    /// </summary>
    /// <param name="a_solverDispersionPerCriteriaDispersion"></param>
    /// <param name="a_cellIndexReferences"></param>
    private static ReductionResult ReduceSetOfCellsMatchingSameSlots(ref List<SearchSlot> a_solverDispersionPerCriteriaDispersion, ref Dictionary<int, List<int>> a_cellIndexReferences)
    {
        ReductionResult result = ReductionResult.NoChanges;
        List<int> cellIndexList = new List<int>(a_cellIndexReferences.Keys);
        List<List<int>> slotReferencesList = new List<List<int>>(a_cellIndexReferences.Values);

        // The pass stops after the first group it assigns, and Reduce then runs again from
        // MatchDispersionData.
        for (int n = 0; n < cellIndexList.Count && result == ReductionResult.NoChanges; ++n)
        {
            if (slotReferencesList[n].Count > 1)
            {
                for (int i = 0; i < slotReferencesList[n].Count && result == ReductionResult.NoChanges; ++i) // loop on all referenced slots
                {
                    int referencedSlotKey = slotReferencesList[n][i];
                    // The keys are copied because slots are removed from the candidate list while
                    // the inner loop runs.
                    List<int> possibleSlotKeys = new List<int>(slotReferencesList[n]);

                    int[] possibleIndexes = a_solverDispersionPerCriteriaDispersion[referencedSlotKey].m_matchingCellIndexes.ToArray();
                    HashSet<int> possibleIndexSet = new HashSet<int>(possibleIndexes);
                    int searchCount = possibleIndexSet.Count;


                    for (int j = 0; j < possibleSlotKeys.Count;)
                    {
                        referencedSlotKey = possibleSlotKeys[j];
                        List<int> referencesToMatch = a_solverDispersionPerCriteriaDispersion[referencedSlotKey].m_matchingCellIndexes;
                        HashSet<int> unionSet = new HashSet<int>(possibleIndexSet);
                        unionSet.UnionWith(referencesToMatch);

                        // A slot is kept only when its candidate cells form a subset of the
                        // reference slot's cells.
                        if (unionSet.Count == searchCount) // same size means that the union didn't have added new indexes and thus that the dispersions share 100% of their matching cell indexes in common.
                        {
                            ++j;
                            continue;
                        }
                        possibleSlotKeys.RemoveAt(j);
                    }

                    // When the number of cells equals the number of slots, the cells are paired
                    // with the slots in list order, for example 4 cells and 4 slots. Any pairing
                    // is equivalent because every slot accepts every cell in the set.
                    if (possibleIndexes.Length == possibleSlotKeys.Count)
                    {
                        for (int k = 0; k < possibleSlotKeys.Count; ++k)
                        {
                            bool assignmentHasBeenMade = MakeMatch(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences, possibleSlotKeys[k], possibleIndexes[k]);
                        }
                        result = ReductionResult.ChangesMade;
                        continue;
                    }
                    else if (possibleSlotKeys.Count > possibleIndexes.Length)
                    {
                        // not 100% match, reduce based on optional slots
                        List<int> optionalSlotKeyList = new List<int>();
                        // The optional slots are taken out first, and the mandatory slots must
                        // then fit into the shared cells.
                        int k = 0;
                        while (k < possibleSlotKeys.Count)
                        {
                            referencedSlotKey = possibleSlotKeys[k];
                            if (a_solverDispersionPerCriteriaDispersion[referencedSlotKey].isMandatory)
                            {
                                ++k;
                                continue;
                            }
                            optionalSlotKeyList.Add(referencedSlotKey);
                            possibleSlotKeys.RemoveAt(k);
                        }

                        if (possibleIndexes.Length == possibleSlotKeys.Count)
                        {
                            for (k = 0; k < possibleSlotKeys.Count; ++k)
                            {
                                bool assignmentHasBeenMade = MakeMatch(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences, possibleSlotKeys[k], possibleIndexes[k]);
                            }
                            result = ReductionResult.ChangesMade;
                        }
                        else if (possibleSlotKeys.Count > possibleIndexes.Length)
                        {
                            // More mandatory slots than cells means at least one mandatory slot
                            // would stay empty.
                            result = ReductionResult.NoMatch;
                            continue;
                        }
                        else
                        {
                            HashSet<int> possibleSlotSet = new HashSet<int>(possibleSlotKeys);
                            HashSet<int> optionalSlotSet = new HashSet<int>(optionalSlotKeyList);
                    
                            for(int m = 0, l = 0; l < possibleIndexes.Length && m < possibleSlotKeys.Count; ++l)
                            {
                                bool assignAllowed = true;
                                // assign only if this indexes only belong to possible Slots or Optional Slot
                                for (k = 0; k < a_cellIndexReferences[possibleIndexes[l]].Count; ++k)
                                {
                                    assignAllowed = assignAllowed && (possibleSlotSet.Contains(a_cellIndexReferences[possibleIndexes[l]][k]) || optionalSlotSet.Contains(a_cellIndexReferences[possibleIndexes[l]][k]));
                                }

                                if (assignAllowed)
                                {
                                    bool assignmentHasBeenMade = MakeMatch(ref a_solverDispersionPerCriteriaDispersion, ref a_cellIndexReferences, possibleSlotKeys[m], possibleIndexes[l]);
                                    ++m;
                                    result = ReductionResult.ChangesMade;
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
}
