/*
 * Animates a tutorial block marker that hops around a looping list of positions, flashing an
 * exclamation image during each pause. Init reads FxTutoBlockAnimationData from data, resizes the
 * rect and starts a callback chain on the object's own lwEffectMgr. StartTemporisation waits
 * fTEMPO_TIME, then StartHideTime waits fHIDETIME, then OnMove queues a move to the next step,
 * which calls StartTemporisation again. Each pause also schedules ShowExclamation a third of the
 * way in and HideExclamation a third later. RestartAnimation clears the manager and starts the
 * chain again from step 0.
 */
using UnityEngine;
using UnityEngine.UI;



//======================================================================================================
public class FxTutoBlockAnimation : FxTutoHighlightView
{
	public struct FxTutoBlockAnimationData 
	{
		public Color m_color;
		public Vector3[] m_vStepArray;
		public Vector2 m_vSize;
		
		public FxTutoBlockAnimationData(Color c, Vector3[] steps, Vector2 vSize)
		{
			m_color = c;
			m_vStepArray = steps;
			m_vSize = vSize;
		}
	}
	
	private const float fTEMPO_TIME = 1f;
	private const float fMOVE_TIME = 0.01f;
	private const float fHIDETIME = 0.01f;

	public Image m_image = null;
	public Image m_Exclamation = null;
	private RectTransform m_rectTransform;
	public Transform m_trSplineFX;
	
	private FxTutoBlockAnimationData m_animationData;
	private lwEffectMgr m_EffectManager;
	
	private int m_nCurrentStepId;
	
	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);
		
		m_animationData = (FxTutoBlockAnimationData) data;
		if (m_trSplineFX.localScale == Vector3.one)
		{
			Vector2 oSize = m_rectTransform.sizeDelta;
			Vector2 nSize = m_animationData.m_vSize;
			m_trSplineFX.localScale = new Vector3(nSize.x / oSize.x, nSize.y / oSize.y, 1);
		}
		m_rectTransform.sizeDelta = m_animationData.m_vSize;
		m_EffectManager = m_EffectManager = lwEffectMgr.GetGameObjectEffectMng(gameObject);
		RestartAnimation();
	}
	
	public void RestartAnimation()
	{
		// Pending waits are cleared before the step index is reset, so callbacks from the old
		// chain cannot run alongside the new one.
		m_EffectManager.ClearFx(true);
		m_nCurrentStepId = 0;
		StartTemporisation(null);
		// Hides the exclamation in case the restart came while it was shown.
		HideExclamation(null);
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Internal
	//---------------------------------------------------------------------------------------
	private void StartTemporisation(object data)
	{
		m_image.gameObject.SetActive(true);
		m_EffectManager.AddEffect(new lwEffectWait(fTEMPO_TIME), StartHideTime, null);
		StartExclamationTemporisation();
	}
	
	private void StartHideTime(object data)
	{
		m_EffectManager.AddEffect(new lwEffectWait(fHIDETIME), OnMove, null);
	}
	
	private void OnMove(object data)
	{
		Vector3 vLastStep = m_animationData.m_vStepArray[m_nCurrentStepId];
		m_nCurrentStepId = (m_nCurrentStepId + 1) % m_animationData.m_vStepArray.Length;
		Vector3 vNewStep = m_animationData.m_vStepArray[m_nCurrentStepId];
		
		
		lwEffectMove move = new lwEffectMove();
		move.InitWithTime(vLastStep, vNewStep, fMOVE_TIME, false, true);
		m_EffectManager.AddEffect(move, StartTemporisation, null);
	}

	private void Awake()
	{
		// Init uses this cached RectTransform, so Awake must have run before Init.
		m_rectTransform = GetComponent<RectTransform>();
	}
	#endregion
	#region EXCLAMATION
	private void StartExclamationTemporisation()
	{
		// With fTEMPO_TIME of 1 s, the exclamation shows at about 0.33 s into each pause and hides
		// at about 0.67 s.
		m_EffectManager.AddEffect(new lwEffectWait(fTEMPO_TIME / 3), ShowExclamation, null);
	}
	private void ShowExclamation(object data)
	{
		m_Exclamation.enabled= true;
		m_EffectManager.AddEffect(new lwEffectWait(fTEMPO_TIME/3), HideExclamation, null);
	}
	private void HideExclamation(object data)
	{
		m_Exclamation.enabled = false;
	}
	#endregion
}
