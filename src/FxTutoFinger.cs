/*
 * Animates a tutorial finger that loops through a list of polylines, switching sprites between
 * release, press and hold. Init computes a per-cell speed so that all lines together take
 * m_fAnimTime, then calls RestartAnimation. For each line, StartCurrentLine lowers the finger onto
 * the start point, OnEndPush moves it along each segment, OnEndLine moves to the next segment or
 * waits the release time, and OnRelease wraps to the next line. m_fTestTimer holds nominal phase
 * starts, so each step is shortened by the previous step's overrun. IsRaycastLocationValid returns
 * false, so the finger never catches UI raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

//======================================================================================================
public class FxTutoFinger : FxBaseView, ICanvasRaycastFilter
{
	public enum FingerStatus
	{
		Release = 0,
		Press,
		Hold,
		Count,
	};

	public struct FxFingerData 
	{
		public int m_nCellSize;
		public List<Vector3[]> m_nLinesList;
		public float m_fPressTime;
		public float m_fAnimTime;
		public float m_fReleaseTime;
		public bool m_bCanBeInterupt;
		public Tooltip.FingerType m_eFingerType;
		
		public FxFingerData(int nCellSize, List<Vector3[]> list, float fPressTime, float fAnimTime, float fReleaseTime, bool bCanBeInterupt, Tooltip.FingerType eFingerType)
		{
			m_nLinesList = list;
			m_nCellSize = nCellSize;
			m_fPressTime = fPressTime;
			m_fAnimTime = fAnimTime;
			m_fReleaseTime = fReleaseTime;
			m_bCanBeInterupt = bCanBeInterupt;
			m_eFingerType = eFingerType;
		}
	}
	
	//---------------------------------------------------------------------------------------
	#region Member

	public Image m_image = null;
	public Sprite[] m_StatusSprite;
	public Image m_arrowImage;
	/// <summary>
	/// Set by ComputeSpeed in Init; the default is only a placeholder until then.
	/// </summary>
	private float m_fCellTime = 1f;
	
	private FxFingerData m_fingerData;
	private lwEffectMgr m_EffectManager;
	
	private int m_nCurrentLine;
	private int m_nCurrentSubLine;
	/// <summary>
	/// -1 means no previous phase; the &gt; 0 checks then skip the lateness correction.
	/// </summary>
	private float m_fTestTimer = -1;
	private Tooltip.FingerType m_eFingerType;
	#endregion
	#region External
	public bool canBeInterupt
	{
		get
		{
			return m_fingerData.m_bCanBeInterupt;
		}
	}

	//---------------------------------------------------------------------------------------------
	public bool IsRaycastLocationValid(Vector2 v, Camera cam)
	{
		return false;
	}
	//---------------------------------------------------------------------------------------
	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);
		m_fingerData = (FxFingerData) data;
		m_eFingerType = m_fingerData.m_eFingerType;
		//--
		m_EffectManager = m_EffectManager = lwEffectMgr.GetGameObjectEffectMng(gameObject);
		
		ComputeSpeed();
		RestartAnimation();
		
		if (m_arrowImage != null)
		{
			// The arrow is shown only for FingerType.None; the finger image is shown otherwise,
			// and SetTexture leaves sprites alone for None.
			m_arrowImage.gameObject.SetActive(m_eFingerType == Tooltip.FingerType.None);
		}
		m_image.enabled = m_eFingerType != Tooltip.FingerType.None;
	}
	public void EndAnimationDlg()
	{
		EndFx();
	}
	public void RestartAnimation()
	{
		m_EffectManager.ClearFx(true);
		m_nCurrentLine = 0;
		m_fTestTimer = -1;
		m_image.transform.localPosition = m_fingerData.m_nLinesList[m_nCurrentLine][0];
		
		
		// Right keeps the natural orientation; any other type mirrors the image horizontally.
		m_image.transform.localScale = (m_eFingerType == Tooltip.FingerType.Right) ? Vector3.one : new Vector3(-1, 1, 1);
		
		StartCurrentLine();
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Internal
	//---------------------------------------------------------------------------------------
	private void SetTexture(FingerStatus status)
	{
		int nIndex = (int)status;
		if(m_eFingerType != Tooltip.FingerType.None)
		{
			if (m_image != null && nIndex < m_StatusSprite.Length)
			{
				m_image.sprite = m_StatusSprite[nIndex];
			}
		}
	}
	private void StartCurrentLine()
	{
		float fCurTime = lwEffectMgr.GetCurrenTime();
		m_nCurrentSubLine = 0;
		Vector3 vStart = m_fingerData.m_nLinesList[m_nCurrentLine][m_nCurrentSubLine];
		// The press starts one cell above the start point and moves down onto it over
		// m_fPressTime.
		Vector3 vEnd = vStart + Vector3.up * m_fingerData.m_nCellSize;
		
		SetTexture(FingerStatus.Release);
		
		lwEffectMove move = new lwEffectMove();
		float fAdditionalTime = (m_fTestTimer > 0) ? ((fCurTime - m_fTestTimer) - m_fingerData.m_fReleaseTime) : 0;
		m_fTestTimer = fCurTime - fAdditionalTime;
		move.InitWithTime(vEnd, vStart, m_fingerData.m_fPressTime - fAdditionalTime, false, true);
		m_EffectManager.AddEffect(move, OnStartPush, null);
	}
	private void OnStartPush(object data)
	{
		SetTexture(FingerStatus.Press);
		OnEndPush(null);
	}
	private void OnEndPush(object data)
	{
		float fCurTime = lwEffectMgr.GetCurrenTime();
		Vector3 vEnd = m_fingerData.m_nLinesList[m_nCurrentLine][m_nCurrentSubLine + 1];
		Vector3 vStart = m_fingerData.m_nLinesList[m_nCurrentLine][m_nCurrentSubLine];
		SetTexture(FingerStatus.Hold);
		lwEffectMove move = new lwEffectMove();
		int nLineCellSize = ComputeLineCellSize(m_nCurrentLine);
		
		float fAdditionalTime = (m_fTestTimer > 0) ? ((fCurTime - m_fTestTimer) - m_fingerData.m_fPressTime) : 0;
		m_fTestTimer = fCurTime - fAdditionalTime;
		float lineTime = nLineCellSize * m_fCellTime;
		move.InitWithTime(vStart, vEnd, lineTime - fAdditionalTime, false, true);
		// lineTime is passed as callback data so OnEndLine can compute the overrun against it.
		m_EffectManager.AddEffect(move, OnEndLine, lineTime);
	}
	private void OnEndLine(object data)
	{
		float fCurTime = lwEffectMgr.GetCurrenTime();
		float lineTime = (float)data;
		float fAdditionalTime = (m_fTestTimer > 0) ? ((fCurTime - m_fTestTimer) - lineTime) : 0;
		m_fTestTimer = fCurTime - fAdditionalTime;
		// A line of n points has n - 1 segments, so the sub-line index runs from 0 to n - 2. With
		// 3 points, segments 0 and 1 play before the release.
		if(m_nCurrentSubLine < m_fingerData.m_nLinesList[m_nCurrentLine].Length - 2)
		{
			m_nCurrentSubLine++;
			OnEndPush(null);
			return;
		}
		SetTexture(FingerStatus.Release);
		
		m_EffectManager.AddEffect(new lwEffectWait(m_fingerData.m_fReleaseTime - fAdditionalTime), OnRelease, null);
	}
	
	private void OnRelease(object data)
	{
		// Wraps to the first line, so the animation loops until it is cleared.
		m_nCurrentLine = (m_nCurrentLine + 1) % m_fingerData.m_nLinesList.Count;
		StartCurrentLine();
	}
	private void ComputeSpeed()
	{
		int size = 0;
		
		for(int i = 0; i < m_fingerData.m_nLinesList.Count; i++)
			size += ComputeLineCellSize(i);
		
		// Example: m_fAnimTime 4 over two lines of 4 cells each gives 0.5 s per cell. Each line
		// counts at least 1 cell, but an empty list leaves size 0.
		m_fCellTime = m_fingerData.m_fAnimTime/size;
	}
	
	
	private int ComputeLineCellSize(int nLineId)
	{
		// Only the first two points of a line are measured, and every segment of that line uses
		// the result. Example: a length of 120 with a cell size of 40 gives 3 + 1 = 4 cells.
		return (int)((m_fingerData.m_nLinesList[nLineId][1] - m_fingerData.m_nLinesList[nLineId][0]).magnitude/m_fingerData.m_nCellSize) + 1;
	}
	#endregion
}
