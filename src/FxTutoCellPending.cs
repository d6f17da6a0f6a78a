/*
 * Shows one pending grid cell as a tinted square that alternates between a visible bump phase and
 * a hidden phase. Init reads FxtutoCellPendingData, sizes the rect to a square of m_nCellSize and
 * calls StartBump. StartBump shows the images, queues a scale pulse and then waits m_fDuration
 * before calling OnEndBumb. OnEndBumb hides the images and waits m_fHideDuration + m_fWaitDuration
 * before calling StartBump again. m_fTestTimer holds the nominal start of each phase, so a
 * callback that fires late shortens the next wait by the overrun and the cycle does not drift.
 * Every effect runs on m_goSelected's effect manager, which EndAnimation clears before ending the
 * fx.
 */
using UnityEngine;
using UnityEngine.UI;


public class FxTutoCellPending : FxBaseView 
{
	#region Data
	//-----------------------------------------------------------
	public struct FxtutoCellPendingData
	{
		public float m_fDuration;
		public float m_fScaleDuration;
		public float m_fWaitDuration;
		public float m_fHideDuration;
		public int m_nCellSize;
		public Color m_color;
		public int m_nCellId;
		
		public bool m_bIsFirstCell;
		
		//--------------
		public FxtutoCellPendingData(float fWaitTime, float fScaleDuration, float fDuration, float fHideTime, int nCellSize, Color color, int nCellId, bool bFirstCell)
		{
			m_fWaitDuration = fWaitTime;
			m_fScaleDuration = fScaleDuration;
			m_fDuration = fDuration;
			m_nCellSize = nCellSize;
			m_fHideDuration = fHideTime;
			m_color = color;
			m_nCellId = nCellId;
			m_bIsFirstCell = bFirstCell;
		}
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Member
	private FxtutoCellPendingData m_data;
	public Image m_image;
	public Image m_shadow;
	public GameObject m_goSelected;
	public GameObject m_goFirstCell;
	
	/// <summary>
	/// Nominal start time of the current phase; 0 means no phase has run yet, so no correction is
	/// applied.
	/// </summary>
	private float m_fTestTimer;
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public int nCellId
	{
		get
		{
			return m_data.m_nCellId;
		}
	}
	//--------------
	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);
		
		m_data = (FxtutoCellPendingData)data;
		
		RectTransform rectTransform = GetComponent<RectTransform>();
		rectTransform.sizeDelta = new Vector2(m_data.m_nCellSize, m_data.m_nCellSize);
		
		// The alpha is forced to 0.8 whatever colour was passed. m_data is a struct copy, so the
		// caller's value is not changed.
		m_data.m_color.a = 0.8f;
		
		m_image.color = m_data.m_color;
		
		m_goFirstCell.SetActive(m_data.m_bIsFirstCell);
		if (m_data.m_bIsFirstCell)
		{
			Color color = SelreniaTools.GetTextColorFromBkgColor(m_data.m_color);
			m_goFirstCell.GetComponent<Image>().color = color;
		}
		// Resetting to 0 makes the first StartBump skip the lateness correction.
		m_fTestTimer = 0;
		StartBump(null);
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Internal
	//---------------------------------------------------------------------------------------
	public void StartBump(object data)
	{
		m_image.enabled = true;
		if (m_shadow != null)
		{
			m_shadow.enabled = true;
		}
		lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng(m_goSelected);
		// Clear previous in case of
		effectMgr.ClearFx(true);
		// The pulse has its own fixed timing, apart from the durations in m_data: 4/3 s split into
		// about 0.133 s of scaling and 1.2 s of waiting.
		float fDuration = (4f/3f);
		float fScaleDuration = fDuration * 0.1f;
		float fWaitDuration = fDuration - fScaleDuration;
		
		float fMaxScale = 1.2f;
		Vector3[] vArray = {Vector3.one, Vector3.one*fMaxScale, Vector3.one, Vector3.one*fMaxScale, Vector3.one, Vector3.one*fMaxScale, Vector3.one};
		float[] fArray = new float[7];
		float fTimer = 0;
		// fTimer stays 0, so the entries alternate rather than accumulate: about 0.133 for even i
		// and 1.2 for odd i, one per key in vArray.
		for (int i = 0; i < 7; i++)
		{
			fArray[i] = fTimer + ((i%2==0)? fScaleDuration : fWaitDuration);
		}
		
		float fCurTime = lwEffectMgr.GetCurrenTime();
		// Example: OnEndBumb left m_fTestTimer at 12.0, wait plus hide is 1.5, and the time is now
		// 13.6. That gives 0.1 extra, so m_fTestTimer becomes 13.5 and the visible wait is
		// m_fDuration - 0.1.
		float fAdditionalTime = m_fTestTimer != 0 ? ((fCurTime - m_fTestTimer) - (m_data.m_fWaitDuration + m_data.m_fHideDuration)) : 0;
		m_fTestTimer = fCurTime - fAdditionalTime;

		lwEffectScaleArray scale = new lwEffectScaleArray(vArray, fArray, false);
		effectMgr.AddEffect(scale, null, null);
		
		effectMgr.AddEffect(new lwEffectWait(m_data.m_fDuration - fAdditionalTime), OnEndBumb, null);
	}
	
	public void OnEndBumb(object data)
	{
		float fCurTime = lwEffectMgr.GetCurrenTime();
		m_image.enabled = false;
		if (m_shadow != null)
		{
			m_shadow.enabled = false;
		}
		lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng(m_goSelected);
		// Clear previous in case of
		effectMgr.ClearFx(true);

		// This is the same correction for the visible phase: the time since its nominal start,
		// minus m_fDuration, is taken off the hidden wait.
		float fAdditionalTime = ((fCurTime - m_fTestTimer) - m_data.m_fDuration);
		m_fTestTimer = fCurTime - fAdditionalTime;
		effectMgr.AddEffect(new lwEffectWait(m_data.m_fHideDuration + m_data.m_fWaitDuration - fAdditionalTime), StartBump, null);
	}
	
	public void EndAnimation()
	{
		lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng(m_goSelected);
		// Clear previous in case of
		effectMgr.ClearFx(true);
		EndFx();
	}
	#endregion
}
