/*
 * Base for tutorial highlights. It records the row flag, sequence id and block id of a highlight
 * so callers can select it with IsConcern and end it with EndAnimationDlg.
 */
using UnityEngine;
using UnityEngine.UI;



//======================================================================================================
public class FxTutoHighlightView : FxBaseView
{
	private bool m_bInRow;
	private int m_nSeqId;
	private int m_nBlockId;
	
	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public void SetSequenceInfo(bool bRow, int nSeqId, int nBlockId)
	{
		m_bInRow = bRow;
		m_nSeqId = nSeqId;
		m_nBlockId = nBlockId;
	}
	public bool IsConcern(bool bRow, int nSeqId, byte nMask)
	{
		// A mask of 0 matches every block; otherwise bit m_nBlockId must be set, so 0b0101 matches
		// blocks 0 and 2. Because the mask is a byte, block ids above 7 match only a zero mask.
		bool bMask = nMask == 0 || ((nMask & (1 << m_nBlockId)) != 0);
		return (m_bInRow == bRow) && (m_nSeqId == nSeqId) && (bMask);
	}
	public void EndAnimationDlg()
	{
		EndFx();
	}
	#endregion
}
