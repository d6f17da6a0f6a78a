/*
 * Plays a timed sequence of pending-cell markers along a list of grid cell ids. For each empty
 * cell it takes a FxTutoCellPending from the fx pool and reports a running count through the level
 * event delegate. StartPending stores its parameters and runs StartPendingRoutine as a coroutine.
 * EndPending stops the coroutine, sends a disabled counter event and ends every marker;
 * RestartPending replays with the stored parameters. The routine waits m_fDelayTime first, then
 * advances one entry every fDelayTime, or every m_fWaitTime + m_fDelayTime for a -1 entry.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class FxTutoCellPendingManager : MonoBehaviour
{
	#region Member
	private List<FxTutoCellPending> m_cellsList;
	private Coroutine m_coroutine;
	private FxManagerView m_fxManagerView;
	private float m_fDuration;
	private float m_fDelayTime;
	private float m_fWaitTime;
	private float m_fHideTime;
	private int m_nCellSize;
	private GridModel m_gridModel;
	private Color m_color;
	private CellArrayView m_cellsView;
	private List<int> m_pendingCellList;
	private bool m_bCanBeInterupt;
	private byte m_nColorId;
	
	private LevelController.EventDelegate m_leveEventDelegate;
	#endregion

	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public bool canBeInterupt
	{
		get
		{
			return m_bCanBeInterupt;
		}
	}
	//-----------------------------------
	public void RestartPending()
	{
		EndPending();
		m_coroutine = StartCoroutine(StartPendingRoutine());
	}
	public void EndPending()
	{
		if (m_coroutine != null)
		{
			StopCoroutine(m_coroutine);
			m_coroutine = null;
		}
		CallCounterEvent(false, 0, Vector3.zero);
		ErasePendingCells();
	}
	//-----------------------------------------------------
	public void StartPending(FxManagerView fxManagerView, bool bCanBeInterupt, float fDelayTime, float fDuration, float fWaitTime, float fHideTime, int nCellSize, GridModel gridModel, Color c, CellArrayView cellsView, List<int> pendingCellList, byte nColorId, LevelController.EventDelegate dlg)
	{
		EndPending();
		m_bCanBeInterupt = bCanBeInterupt;
		m_fxManagerView = fxManagerView;
		m_fDuration = fDuration;
		m_fWaitTime = fWaitTime;
		m_nCellSize = nCellSize;
		m_gridModel = gridModel;
		m_fDelayTime = fDelayTime;
		m_fHideTime = fHideTime;
		m_color = c;
		m_cellsView = cellsView;
		m_pendingCellList = pendingCellList;
		m_leveEventDelegate = dlg;
		m_nColorId = nColorId;
		m_coroutine = StartCoroutine(StartPendingRoutine());
	}
	private IEnumerator StartPendingRoutine()
	{
		float fStartTime = lwEffectMgr.GetCurrenTime();
		// Max(1, …) avoids a zero divisor when there are 0 or 1 valid cells. Example: m_fDuration
		// 2 with 5 valid cells gives 0.5 s per entry.
		float fDelayTime = m_fDuration / Mathf.Max(1,GetValidCellCount(m_pendingCellList) - 1);
		float fNewBlockTime = m_fWaitTime + m_fDelayTime;
		// Each -1 entry adds a wait-plus-delay pause, so the total grows by that much per entry.
		float fDuration = m_fDuration + (GetReleaseCount(m_pendingCellList) * fNewBlockTime);
		int nCurrent = -1;
		lwObjectPool pool = m_fxManagerView.GetFxPool(GameEnums.ViewFxPrefab.TutoCellPending);
		int nCount = m_pendingCellList.Count;
		int nCellCount = 0;
		// Needs a non-empty list; the first id is used as the origin for the direction test.
		int nFirstCell = m_pendingCellList[0];
		int nPrevious = nFirstCell;
		while (nCurrent < nCount)
		{
			float fElapsedTime = lwEffectMgr.GetCurrenTime() - fStartTime;
			// fStartTime is advanced by the nominal interval rather than reset to now, so
			// per-frame lateness does not build up across entries.
			if ((nCurrent == -1) && (fElapsedTime > m_fDelayTime))
			{
				fStartTime = fStartTime + m_fDelayTime;
				nCurrent = 0;
			}
			if (nCurrent != -1 && nCurrent < m_pendingCellList.Count)
			{
				int nCellId = m_pendingCellList[nCurrent];
				float fTestTime = (nCellId == -1) ? fNewBlockTime : fDelayTime;
				// Entry 0 is handled as soon as the initial delay ends; later entries wait their
				// own interval.
				if ((nCurrent == 0) || (fElapsedTime > fTestTime))
				{
					if (nCurrent != 0)
					{
						fStartTime = fStartTime + fTestTime;
					}
					if (nCellId != -1)
					{
						CellModel cModel = m_gridModel.cellArray.GetCellModel(nCellId);
						
						// Cells that are not empty are skipped with no marker, no counter event
						// and no nPrevious update, but they still use up their time slot.
						if (cModel.IsEmpty())
						{
							Vector3 vPos = (Vector3)m_cellsView.GetCellPosition(nCellId);
							// A negative product means the path turned back toward the first cell,
							// and the marker on nPrevious is removed instead. Example: first 10,
							// previous 12, new 11 gives 2 × -1 = -2, so the marker on 12 ends.
							if ((nPrevious - nFirstCell) * (nCellId - nPrevious) >= 0)
							{
								// A repeated id gets no second marker, except for the very first
								// entry.
								if (nPrevious != nCellId || nCurrent == 0)
								{
									// bump plus wait always equals fDuration + m_fWaitTime +
									// m_fDelayTime, so every marker shares one cycle length. The
									// later a marker spawns, the shorter its bump, so the visible
									// phases end about together. Example: fDuration 2, m_fWaitTime
									// 1, fDelayTime 0.5, nCurrent 2 gives a bump of 2 and a wait
									// of m_fDelayTime + 1.
									float fBumpTime = Mathf.Max(0.01f, (fDuration + m_fWaitTime) - (nCurrent * fDelayTime));
									float fWaitTime = ((fDuration + m_fWaitTime + m_fDelayTime) - fBumpTime);
									GameObject obj = pool.GetInstance(vPos, m_fxManagerView.tutoTr);
									if (obj != null)
									{
										obj.transform.SetAsFirstSibling();
										obj.transform.localScale = Vector3.one;
										FxTutoCellPending fx = obj.GetComponent<FxTutoCellPending>();
										fx.Init(new FxBaseView.OnEndFx(m_fxManagerView.OnEndFx), GameEnums.ViewFxPrefab.TutoCellPending, new FxTutoCellPending.FxtutoCellPendingData(fWaitTime, fDuration, fBumpTime, m_fHideTime, m_nCellSize, m_color, nCellId, nCurrent == 0));
										m_cellsList.Add(fx);
										nCellCount++;
									}
								}
							}
							else
							{
								FxTutoCellPending fx = GetFxCellPending(nPrevious);
								if (fx != null)
								{
									fx.EndAnimation();
									m_cellsList.Remove(fx);
									nCellCount--;
								}
							}
							nPrevious = nCellId;
							// The counter is enabled only after the first entry and gets -1 unless
							// more than one marker exists.
							CallCounterEvent(nCurrent > 0, (nCellCount > 1) ? nCellCount : -1, vPos);
							
						}
						
					}
					nCurrent++;
				}
			}
			yield return null;
		}
	}
	/// <summary>
	/// Linear search by cell id; returns the first match or null.
	/// </summary>
	private FxTutoCellPending GetFxCellPending(int nCellId)
	{
		for (int i = 0; i < m_cellsList.Count; i++)
		{
			if (m_cellsList[i].nCellId == nCellId)
			{
				return m_cellsList[i];
			}
		}
		return null;
	}
	//---------------------------------------------------------------
	private void CallCounterEvent(bool bEnable, int nCellCount, Vector3 vPos)
	{
		if (m_leveEventDelegate != null)
		{
			GridController.CounterData data = new GridController.CounterData();
			data.bViewPortPos = false;
			data.bEnable = bEnable;
			data.nColorId = m_nColorId;
			data.nValue = nCellCount;
			
			data.vPos = vPos;
			
			m_leveEventDelegate(LevelController.LevelEvent.COUNTER_CHANGE, data);
		}
	}
	private int GetValidCellCount(List<int> list)
	{
		int nCount = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != -1)
			{
				nCount++;
			}
		}
		return nCount;
	}
	private int GetReleaseCount(List<int> list)
	{
		int nCount = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == -1)
			{
				nCount++;
			}
		}
		return nCount;
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Internal
	//---------------------------------------------------------------------------------------
	void OnDestroy()
	{
		Destroy();
	}

	/// <summary>
	/// The model references are dropped, but m_leveEventDelegate is kept, so EndPending still sends
	/// the disabled counter event.
	/// </summary>
	public void Destroy()
	{
		m_fxManagerView = null;
		m_gridModel = null;
		m_cellsView = null;
		m_pendingCellList = null;
		EndPending();
	}
	private void Awake()
	{
		m_cellsList = new List<FxTutoCellPending>();
	}
	private void ErasePendingCells()
	{
		if (m_cellsList != null)
		{
			for (int i = 0; i < m_cellsList.Count; i++)
			{
				// Unity's overloaded null check also skips markers whose objects were already
				// destroyed.
				if (m_cellsList[i] != null)
				{
					m_cellsList[i].EndAnimation();
				}
			}
			m_cellsList.Clear();
		}
	}
	#endregion
}
