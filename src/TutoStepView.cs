/*
 * Keeps the tutorial effects of one step grouped by color index. Each group holds clue and cell
 * highlights, arrows, block animations, one finger and one pending-cell manager. The Set methods
 * create effects through FxManagerView and store them under a color. ComputeLines turns a text
 * parameter into cell-position pairs for cell highlights and fingers. ManageViewEvent then drives
 * the groups. ChangeColor enables only the chosen color's group. TouchOn and TouchOff hide or
 * restart that group's interruptible finger and pending effects. ClueEnd removes highlights that
 * match a finished sequence. Destroy ends every effect and clears the array, so no other call
 * works after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutoStepView
{
	#region members

	/// <summary>
	/// Indexed directly by color id. An id outside 0 to nColorCount - 1 throws
	/// IndexOutOfRangeException.
	/// </summary>
	private HighlightedObject[] m_HighlightedObjectArray;
	/// <summary>
	/// Set by ChangeColor. TouchOn and TouchOff do nothing while it holds 255.
	/// </summary>
	private byte m_nCurrentHighlightedId;

	#endregion

	#region classes

	/// <summary>
	/// Effects shown for a single color, switched on and off together.
	/// </summary>
	private class HighlightedObject
	{
		public List<FxTutoClueHighlight> m_clueList;
		public List<FxTutoCellsHighlight> m_cellsList;
		public List<FxTutoArrow> m_arrowsList;
		public List<FxTutoBlockAnimation> m_blockanimationList;
		public FxTutoFinger m_finger;
		public FxTutoCellPendingManager m_pendingManager;

		public HighlightedObject()
		{
			m_clueList = new List<FxTutoClueHighlight>();
			m_cellsList = new List<FxTutoCellsHighlight>();
			m_arrowsList = new List<FxTutoArrow>();
			m_blockanimationList = new List<FxTutoBlockAnimation>();
			m_pendingManager = null;
		}

		/// <summary>
		/// Lists are toggled by activating their GameObjects. The finger restarts its animation
		/// when enabled. The pending manager is restarted or ended rather than deactivated.
		/// </summary>
		public void SetEnable(bool bEnable)
		{
			SetEnable(m_clueList, bEnable);
			SetEnable(m_cellsList, bEnable);
			SetEnable(m_blockanimationList, bEnable);
			SetEnable(m_arrowsList, bEnable);

			if (m_finger != null)
			{
				m_finger.gameObject.SetActive(bEnable);
				if (bEnable)
					m_finger.RestartAnimation();
			}

			if (m_pendingManager != null)
			{
				if (bEnable)
					m_pendingManager.RestartPending();
				else
					m_pendingManager.EndPending();
			}
		}

		public void SetEnable<T>(List<T> list, bool bEnable) where T : FxBaseView
		{
			if (list == null)
				return;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].gameObject.SetActive(bEnable);
			}
		}

		/// <summary>
		/// Ends each entry's animation and clears its slot to null.
		/// </summary>
		public void DestroyList<T>(List<T> list) where T : FxTutoHighlightView
		{
			if (list != null)
			{
				for (int i = 0; i < list.Count; ++i)
				{
					list[i].EndAnimationDlg();
					list[i] = null;
				}
			}
			list = null;
		}

		/// <summary>
		/// The pending manager is given its own Destroy call before its GameObject is destroyed.
		/// </summary>
		public void Destroy()
		{
			DestroyList(m_clueList);
			DestroyList(m_cellsList);
			DestroyList(m_blockanimationList);
			DestroyList(m_arrowsList);

			if (m_finger != null)
			{
				m_finger.EndAnimationDlg();
				m_finger = null;
			}

			if (m_pendingManager != null)
			{
				m_pendingManager.Destroy();
				UnityEngine.GameObject.Destroy(m_pendingManager.gameObject);
			}
		}

		/// <summary>
		/// Block animations are not checked here, so a finished clue never removes them.
		/// </summary>
		public void CheckEndHighlight(bool bRow, int nSeqId, byte nClueMask)
		{
			CheckHighlightList(m_clueList, bRow, nSeqId, nClueMask);
			CheckHighlightList(m_cellsList, bRow, nSeqId, nClueMask);
			CheckHighlightList(m_arrowsList, bRow, nSeqId, nClueMask);
		}

		private void CheckHighlightList<T>(List<T> list, bool bRow, int nSeqId, byte nClueMask) where T : FxTutoHighlightView
		{
			if (list == null)
				return;
			int nId = list.Count - 1;
			// Walks backwards so removing an entry does not shift entries that are still to be
			// visited.
			for (int i = nId; i >= 0; --i)
			{
				if (list[i].IsConcern(bRow, nSeqId, nClueMask))
				{
					list[i].EndAnimationDlg();
					list.Remove(list[i]);
				}
			}
		}
	}
		
	#endregion

	#region public methods
	
	/// <summary>
	/// Creates one empty group per color, with no finger and no pending manager.
	/// </summary>
	public TutoStepView(int nColorCount)
	{
		m_HighlightedObjectArray = new HighlightedObject[nColorCount];
		for (int i = 0; i < nColorCount; i++)
		{
			m_HighlightedObjectArray[i] = new HighlightedObject();
		}
	}

	public void Destroy()
	{
		for (int i = 0; i < m_HighlightedObjectArray.Length; i++)
		{
			m_HighlightedObjectArray[i].Destroy();
		}
		m_HighlightedObjectArray = null;
	}

	public bool IsShowingHighlight(int nColorId)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[nColorId];
		// Arrows and the pending manager do not count toward this result.
		return highlightedObjects.m_cellsList.Count > 0 || highlightedObjects.m_clueList.Count > 0 || highlightedObjects.m_blockanimationList.Count > 0 || highlightedObjects.m_finger != null;
	}

	/// <summary>
	/// vArray holds one position per clue, and its index becomes the clue id stored on the
	/// highlight. When nCluesId is given, only the listed indices are highlighted. Null results
	/// from FxMng are skipped.
	/// </summary>
	public void SetClueHighlight(FxManagerView FxMng, int nColorId, int nCellSize, Vector3[] vArray, bool bRow, int nSeqId, List<int> nCluesId = null)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[nColorId];
		for (int i = 0; i < vArray.Length; i++)
		{
			if (nCluesId != null && !nCluesId.Contains(i))
				continue;
			FxTutoClueHighlight highlight = FxMng.HighlightClue(vArray[i], nCellSize);
			if (highlight != null)
			{
				highlight.SetSequenceInfo(bRow, nSeqId, i);
				highlightedObjects.m_clueList.Add(highlight);
			}
		}
	}

	public void SetCellsHighlight(FxManagerView FxMng, int nGridWidth, int nColorId, int nCellSize, CellArrayView cellArray, string sParam)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[nColorId];
		int nSeqId;
		List<Vector3[]> listArrayV3 = ComputeLines(sParam, cellArray, nGridWidth, out nSeqId);
		for (int i = 0; i < listArrayV3.Count; i++)
		{
			Vector3 vStart = listArrayV3[i][0];
			Vector3 vEnd = listArrayV3[i][1];
			Vector3 vDist = vEnd - vStart;
			// Example with a cell size of 100: a start of (0,0) and an end of (-200,0) give a dist
			// of (-200,0). That makes it a row, inversed, with vVec (300,100,100) and a centre at
			// (-100,0), so the box spans three cells. Only the first two positions of each entry
			// are read.
			bool bRow = Mathf.Abs(vDist.x) >= Mathf.Abs(vDist.y);
			bool bInversed = (bRow ? vEnd.x < vStart.x : vEnd.y < vStart.y);
			Vector3 vVec = (bInversed ? -vDist : vDist) + Vector3.one * nCellSize;
			Vector3 vPos = (vStart + vDist * 0.5f);
			FxTutoCellsHighlight highlight = FxMng.HighlightCells(vPos, vVec);
			if (highlight != null)
			{
				highlight.SetSequenceInfo(bRow, nSeqId, i);
				highlightedObjects.m_cellsList.Add(highlight);
			}
		}
	}

	public void SetCellPending(FxManagerView FxMng, GridModel gridModel, CellArrayView cellArray, int nGridWidth, TutoGridStep.PendingCellData pendingData, int nCellSize, Color c, LevelController.EventDelegate dlg)
	{
		// An existing manager has its pending ended and is reused. Otherwise a new GameObject is
		// created to hold one.
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[pendingData.m_nColorId];
		if (highlightedObjects.m_pendingManager != null)
		{
			highlightedObjects.m_pendingManager.EndPending();
		}
		else
		{
			GameObject manager = new GameObject("PendingManager");
			highlightedObjects.m_pendingManager = manager.AddComponent<FxTutoCellPendingManager>();
		}
		highlightedObjects.m_pendingManager.StartPending(FxMng, pendingData.m_bCanBeInterupt, pendingData.m_fDelayTime, pendingData.m_fBumpTime, pendingData.m_fWaitTime, pendingData.m_fHideTime, nCellSize, gridModel, c, cellArray, pendingData.GetCellList(nGridWidth), (byte)pendingData.m_nColorId, pendingData.m_bUseCounter ? dlg : null);
	}

	public void SetBlockAnimation(FxManagerView FxMng, int nGridWidth, int nCellSize, CellArrayView cellArray, TutoGridStep.TutoBlockAnimation animationData, Color c)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[animationData.m_nColorId];
		bool bRow = animationData.m_bRow;
		// Row sequences start at seqId * width and step by 1. Columns start at seqId and step by
		// width.
		int nId = bRow ? animationData.m_nSeqId * nGridWidth : animationData.m_nSeqId;
		Vector2 vSize = new Vector2(bRow ? animationData.m_nSize : 1, bRow ? 1 : animationData.m_nSize) * nCellSize;
		Vector2 vDec = Vector3.zero;
		// Movement on left for rows or on top for columns.
		if (bRow)
			vDec.x += vSize.x / 2 - nCellSize / 2f;
		else
			vDec.y -= vSize.y / 2 - nCellSize / 2f;
			
		// m_sStep lists comma-separated offsets along the sequence. int.Parse throws on any token
		// that is not a number.
		string[] blockStep = animationData.m_sStep.Split(',');
		Vector3[] blockPos = new Vector3[blockStep.Length];
		for (int i = 0; i < blockStep.Length; i += 1)
		{
			int nValue = int.Parse(blockStep[i]);
			blockPos[i] = cellArray.GetCellPosition(nId + (bRow ? nValue : nValue * nGridWidth)) + vDec;
		}
		
		// All step positions go into a single block animation, tagged as clue 0 of the sequence.
		FxTutoBlockAnimation blockAnimation = FxMng.SetBlockAnimation(c, vSize, blockPos);
		if (blockAnimation != null)
		{
			blockAnimation.SetSequenceInfo(bRow, animationData.m_nSeqId, 0);
			highlightedObjects.m_blockanimationList.Add(blockAnimation);
		}
	}

	public void SetFinger(ClassicHUD hud, FxManagerView FxMng, int nGridWidth, int nCellSize, CellArrayView cellArray, TutoGridStep.FingerData fingerData)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[fingerData.nColorId];
		List<Vector3[]> listArrayV3 = null;
		int nCellSizeTmp = 0;

		// Cells uses ComputeLines with the real cell size. Button reads "Part" or "Part-extra":
		// Part parses to HudTutoPart, falling back to Count, and extra goes to GetButtonPos. A
		// Button gets one zero-length segment with size 0. Any other element leaves the list null,
		// so no finger is played.
		switch (fingerData.element)
		{
		case TutoGridStep.TutoGridElement.Cells :
			int nId;
			listArrayV3 = ComputeLines(fingerData.sParam, cellArray, nGridWidth, out nId);
			nCellSizeTmp = nCellSize;
			break;
		case TutoGridStep.TutoGridElement.Button :
			string[] param = fingerData.sParam.Split('-');

			ClassicHUD.HudTutoPart eButton = lwParseTools.ParseEnumSafe<ClassicHUD.HudTutoPart>(param[0], ClassicHUD.HudTutoPart.Count);
			
			Vector3 vPos = hud.GetButtonPos(eButton, param.Length > 1 ? param[1] : null);

			listArrayV3 = new List<Vector3[]>();
			listArrayV3.Add(new Vector3[]{vPos, vPos});
			nCellSizeTmp = 0;
			break;
		}

		if (listArrayV3 != null)
		{
			// A flag in the finger data picks the repeating finger type; otherwise the hand-down
			// type is used.
			highlightedObjects.m_finger = FxMng.PlayFinger(new FxTutoFinger.FxFingerData(nCellSizeTmp, listArrayV3, fingerData.fPressTime, fingerData.fAnimTime, fingerData.fReleaseTime, fingerData.bCanBeInterupt, fingerData.bFinger ? Tooltip.FingerType.FinderRepeat : Tooltip.FingerType.HandDown));
		}
	}
		
	public void SetArrow(FxManagerView fxManagerView, int nColorId, bool bRow, int nSeqId, int nCellSize, Vector2 vFrom, Vector2 vTo, int nClueId, bool bInversed, int nSpriteId)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[nColorId];
		// The flag is true when the group holds an even number of arrows, so it alternates between
		// consecutive arrows. The clue id is stored on the arrow so ClueEnd can match it.
		FxTutoArrow tutoArrow = fxManagerView.AddTutoArrow(nCellSize, new Vector2[]{vFrom, vTo}, bRow, highlightedObjects.m_arrowsList.Count % 2 == 0, bInversed, nSpriteId);
		if (tutoArrow != null)
		{
			tutoArrow.SetSequenceInfo(bRow, nSeqId, nClueId);
			highlightedObjects.m_arrowsList.Add(tutoArrow);
		}
	}

	public void SetArrowStraight(FxManagerView fxManagerView, int nColorId, bool bRow, int nCellSize, Vector2 vFrom, Vector2 vTo, bool bInversed)
	{
		HighlightedObject highlightedObjects = m_HighlightedObjectArray[nColorId];
		// No sequence info is set on straight arrows.
		FxTutoArrow tutoArrow = fxManagerView.AddTutoArrowStraight(nCellSize, new Vector2[]{vFrom, vTo}, bRow, false, bInversed);
		if (tutoArrow != null)
		{
			highlightedObjects.m_arrowsList.Add(tutoArrow);
		}
	}
	#endregion

	#region private methods

	/// <summary>
	/// Format is "ROW:n,a,b-c,...". A first token that is not ROW, in any case, means a column.
	/// Each later token is a single cell, which becomes a pair of the same position, or
	/// dash-separated cells, which keep every position. Example with width 10: "ROW:2,0-3,5" gives
	/// [cell 20, cell 23] and [cell 25, cell 25]. With only one comma token the list is empty. A
	/// first token without a colon returns null. Numbers that fail to parse become 0.
	/// </summary>
	public List<Vector3[]> ComputeLines(string sParam, CellArrayView cellArray, int nGridWidth, out int nSeqId)
	{
		List<Vector3[]> listArrayV3 = new List<Vector3[]>();
		string[] param = sParam.Split(',');
		nSeqId = 0;
		
		if (param.Length > 1)
		{
			string[] param0 = param[0].Split(':');
			if (param0.Length < 2)
				return null;
			bool bRow = param0[0].ToUpper() == "ROW";

			int.TryParse(param0[1], out nSeqId);
			int nSeqStartId = bRow ? nSeqId * nGridWidth : nSeqId;
			for (int i = 1; i < param.Length; i++)
			{
				param0 = param[i].Split('-');
				if (param0.Length > 0)
				{
					if (param0.Length == 1)
					{
						AddLineSegment(ref listArrayV3, param0[0], param0[0], cellArray, nGridWidth, bRow, nSeqStartId);
					}
					else
					{
						Vector3[] vCells = new Vector3[param0.Length];
						for (int j = 0; j < param0.Length; j++)
						{
							int nCellValue;
							int.TryParse(param0[j], out nCellValue);
							vCells[j] = cellArray.GetCellPosition(nSeqStartId + (bRow ? nCellValue : nCellValue * nGridWidth));
						}
						listArrayV3.Add(vCells);
					}
				}
			}
		}
		return listArrayV3;
	}

	/// <summary>
	/// Both ends are parsed, and a failed parse counts as offset 0.
	/// </summary>
	private void AddLineSegment(ref List<Vector3[]> list, string s0, string s1, CellArrayView cellArray, int nGridWidth, bool bRow, int nSeqStartId)
	{
		int nValue0 = 0;
		int nValue1 = 0;
		
		int.TryParse(s0, out nValue0);
		int.TryParse(s1, out nValue1);
		
		Vector3 vPos0 = cellArray.GetCellPosition(nSeqStartId + (bRow ? nValue0 : nValue0 * nGridWidth));
		Vector3 vPos1 = cellArray.GetCellPosition(nSeqStartId + (bRow ? nValue1 : nValue1 * nGridWidth));
		
		list.Add(new Vector3[]{vPos0, vPos1});
	}

	/// <summary>
	/// The type of data depends on the event: a boxed byte for ChangeColor and
	/// GridController.EndHintData for ClueEnd. The touch events ignore it.
	/// </summary>
	public void ManageViewEvent(GridView.TutoViewEvent viewEvent, object data)
	{
		switch (viewEvent)
		{
		case GridView.TutoViewEvent.TouchOff:
			if (m_nCurrentHighlightedId != 255)
			{
				// Only interruptible effects react to touch. TouchOff shows and restarts the
				// finger and restarts pending; TouchOn hides the finger and ends pending.
				if (m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger != null && m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger.canBeInterupt)
				{
					m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger.gameObject.SetActive(true);
					m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger.RestartAnimation();
				}
				if (m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager != null && m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager.canBeInterupt)
				{
					m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager.RestartPending();
				}
			}
			break;
		case GridView.TutoViewEvent.TouchOn:
			if (m_nCurrentHighlightedId != 255)
			{
				if (m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger != null && m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger.canBeInterupt)
				{
					m_HighlightedObjectArray[m_nCurrentHighlightedId].m_finger.gameObject.SetActive(false);
				}
				if (m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager != null && m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager.canBeInterupt)
				{
					m_HighlightedObjectArray[m_nCurrentHighlightedId].m_pendingManager.EndPending();
				}
			}
			break;
		case GridView.TutoViewEvent.ChangeColor :
			// This unboxes data, so it must be a boxed byte; a boxed int throws
			// InvalidCastException.
			m_nCurrentHighlightedId = (byte)data;
			for (int i = 0; i < m_HighlightedObjectArray.Length; i++)
			{
				// Only the selected group stays enabled. A value of 255 disables every group
				// whenever there are fewer than 256 colors.
				m_HighlightedObjectArray[i].SetEnable(i == m_nCurrentHighlightedId);
			}
			break;
		case GridView.TutoViewEvent.ClueEnd :
			GridController.EndHintData endData = (GridController.EndHintData)data;
			HighlightedObject highlightedObjects = m_HighlightedObjectArray[endData.nColorId];
			highlightedObjects.CheckEndHighlight(endData.bIsRow, endData.nSeqId, endData.nClueMask);
			break;
		}
	}

	#endregion
}
