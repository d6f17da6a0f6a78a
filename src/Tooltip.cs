using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

//----------------------------------------------------------------------------
// Tooltip
// The shared tooltip (one at a time, made by GameSingleton.GetTooltip from the "Tooltip" prefab
// array, indexed by Type). Callers fill m_parameters, then call one of the Show methods. It dims
// the screen, points at its targets (arrow, finger, duplicated targets), shows a title, a text and
// the "tap to continue" line, and closes on a tap (bTapToClose) or through ForceClose. A closed
// tooltip is destroyed, so GameSingleton.HasTooltip turns false.
//----------------------------------------------------------------------------
public class Tooltip : MonoBehaviour, IPointerClickHandler
{
	//------------------------------------------------
	// Types
	//------------------------------------------------
	// Index into the "Tooltip" prefab array.
	public enum Type
	{
		Normal,
		Tutorial,
		FilterOnly,
	}

	public enum FingerType
	{
		None,
		Right,
		Left,
		HandDown,
		FinderRepeat,
	}

	public enum Alignment
	{
		Auto,
		Left,
	}

	[Serializable]
	public class Parameters
	{
		public List<RectTransform>	rtTargets					= new List<RectTransform>();
		public string				sText						= string.Empty;
		public string				sTitle						= string.Empty;
		public bool					bInputPassedToTarget		= false;
		public bool					bTapToClose					= true;
		public bool					bUseArrow					= true;
		public bool					bUseInputBlocker			= true;
		public bool					bAdjustX					= true;
		public bool					bEnableTapToContinueText	= true;
		public bool					bForceTapToContinueText		= false;
		public bool					duplicateTargets			= false;
		public FingerType			eFingerType					= FingerType.None;
		public Alignment			eAlignment					= Alignment.Auto;
		public float				fBackgroundAlpha			= 0.6f;
		public float				fAdditionalHeight			= 0f;
		public float				fLockInputsDuration			= 0f;
		public float				fTooltipSizeOffsetLeft		= 0f;
		public float				fTooltipSizeOffsetRight		= 0f;
		public float				fArrowOffsetX				= 0f;
		// 0 takes every target into the bounds the panel avoids.
		public int					nTargetCountForBounds		= 0;
		// Finger place inside the first target, as a fraction of its size from its bottom-left.
		public Vector2				v2FingerPosition			= new Vector2( 0.9f, 0.5f );
		public Vector2				v2TooltipOffset				= Vector2.zero;
		public Vector2				v2ThumbnailOffset			= Vector2.zero;
		public Sprite				spImage						= null;
		public RectTransform		rtReferenceRect				= null;
	}

	//------------------------------------------------
	// Members
	//------------------------------------------------
	public Type					m_type					= Type.Normal;
	public Parameters			m_parameters			= new Parameters();
	// The panel holding the title, the text and the thumbnail.
	public RectTransform		m_rtTooltip				= null;
	public Canvas				canvas					= null;
	public TextMeshProUGUI		txtMain					= null;
	public TextMeshProUGUI		txtTitle				= null;

	[SerializeField] private Image				m_imgBackground			= null;
	[SerializeField] private GameObject			m_goInputBlocker		= null;
	[SerializeField] private Image				m_imgThumbnail			= null;
	[SerializeField] private RectTransform		m_rtArrow				= null;
	[SerializeField] private RectTransform		m_rtFinger				= null;
	[SerializeField] private TextMeshProUGUI	m_txtTapToContinue		= null;
	[SerializeField] private string				m_sTapToContinueTextId	= "TAP_TO_CONTINUE";
	// Gap between the targets and the panel.
	[SerializeField] private float				m_fMargin				= 20f;

	private GameObject			m_goInstance;
	private Action				m_cbkClose;
	private float				m_fInputUnlockTime;
	private bool				m_bShown;
	private List<GameObject>	m_goDuplicates			= new List<GameObject>();

	//------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------
	// The prefab instance the tooltip sits in; closing destroys all of it.
	private void Awake()
	{
		m_goInstance = transform.root.gameObject;
	}

	//------------------------------------------------
	// Show
	//------------------------------------------------
	public void ShowWithoutThumbnail( Action cbkClose = null )
	{
		Show( null, null, cbkClose );
	}

	public void ShowUsingSprite( Action cbkClose )
	{
		Show( m_parameters.spImage, null, cbkClose );
	}

	// The panel is placed against rtReferenceRect instead of the targets.
	public void ShowUsingRectTransform( Action cbkClose )
	{
		Show( null, m_parameters.rtReferenceRect, cbkClose );
	}

	// Only the finger, at (fX, fY) of each target's size; no panel, no dimming, and the touches go
	// through to the targets.
	public void ShowOnlyFinger( RectTransform[] rtTargets, float fX, float fY, FingerType eFingerType = FingerType.Right )
	{
		ResetParameters();
		m_parameters.rtTargets.AddRange( rtTargets );
		m_parameters.v2FingerPosition = new Vector2( fX, fY );
		m_parameters.eFingerType = eFingerType;
		m_parameters.bInputPassedToTarget = true;
		m_parameters.bTapToClose = false;
		m_parameters.bUseInputBlocker = false;
		m_parameters.bUseArrow = false;
		m_parameters.fBackgroundAlpha = 0f;
		m_parameters.sText = string.Empty;
		m_parameters.sTitle = string.Empty;

		Show( null, null, null );
		if( m_rtTooltip != null )
			m_rtTooltip.gameObject.SetActive( false );
	}

	//------------------------------------------------
	// Close
	//------------------------------------------------
	public void ForceClose()
	{
		Close();
	}

	public void ResetParameters()
	{
		m_parameters = new Parameters();
	}

	public void OnPointerClick( PointerEventData eventData )
	{
		if( m_bShown && m_parameters.bTapToClose && Time.time >= m_fInputUnlockTime )
			Close();
	}

	//------------------------------------------------
	// Internals
	//------------------------------------------------
	private void Show( Sprite spThumbnail, RectTransform rtReference, Action cbkClose )
	{
		m_cbkClose = cbkClose;
		m_bShown = true;
		m_fInputUnlockTime = Time.time + m_parameters.fLockInputsDuration;
		gameObject.SetActive( true );

		// Texts
		bool bHasText = !string.IsNullOrEmpty( m_parameters.sText );
		bool bHasTitle = !string.IsNullOrEmpty( m_parameters.sTitle );
		if( txtMain != null )
		{
			txtMain.text = m_parameters.sText;
			txtMain.gameObject.SetActive( bHasText );
		}
		if( txtTitle != null )
		{
			txtTitle.text = m_parameters.sTitle;
			txtTitle.gameObject.SetActive( bHasTitle );
		}
		if( m_rtTooltip != null )
			m_rtTooltip.gameObject.SetActive( bHasText || bHasTitle || spThumbnail != null );

		// "Tap to continue" is shown for a tap-to-close tooltip that allows it, or when forced
		if( m_txtTapToContinue != null )
		{
			bool bTapText = m_parameters.bForceTapToContinueText || ( m_parameters.bTapToClose && m_parameters.bEnableTapToContinueText );
			m_txtTapToContinue.gameObject.SetActive( bTapText );
			if( bTapText && lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() )
				m_txtTapToContinue.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString( m_sTapToContinueTextId );
		}

		// Thumbnail
		if( m_imgThumbnail != null )
		{
			m_imgThumbnail.gameObject.SetActive( spThumbnail != null );
			m_imgThumbnail.sprite = spThumbnail;
			m_imgThumbnail.rectTransform.anchoredPosition = m_parameters.v2ThumbnailOffset;
		}

		// Dimming and input blocking
		if( m_imgBackground != null )
		{
			Color c = m_imgBackground.color;
			c.a = m_parameters.fBackgroundAlpha;
			m_imgBackground.color = c;
			// With input passed to the targets the dimmer does not catch touches.
			m_imgBackground.raycastTarget = !m_parameters.bInputPassedToTarget || m_parameters.bTapToClose;
		}
		if( m_goInputBlocker != null )
			m_goInputBlocker.SetActive( m_parameters.bUseInputBlocker );

		DuplicateTargets();
		Place( rtReference );
	}

	private void Close()
	{
		if( !m_bShown )
			return;

		m_bShown = false;
		ClearDuplicates();

		Action cbk = m_cbkClose;
		m_cbkClose = null;

		gameObject.SetActive( false );
		Destroy( m_goInstance != null ? m_goInstance : gameObject );

		if( cbk != null )
			cbk();
	}

	// Copies of the targets drawn above the dimmer, at the targets' places.
	private void DuplicateTargets()
	{
		ClearDuplicates();
		if( !m_parameters.duplicateTargets )
			return;

		for( int i = 0; i < m_parameters.rtTargets.Count; ++i )
		{
			RectTransform rtTarget = m_parameters.rtTargets[i];
			if( rtTarget == null )
				continue;

			GameObject goCopy = Instantiate( rtTarget.gameObject );
			goCopy.transform.SetParent( transform, false );
			goCopy.transform.position = rtTarget.position;
			goCopy.transform.localScale = rtTarget.lossyScale;
			m_goDuplicates.Add( goCopy );
		}
	}

	private void ClearDuplicates()
	{
		for( int i = 0; i < m_goDuplicates.Count; ++i )
		{
			if( m_goDuplicates[i] != null )
				Destroy( m_goDuplicates[i] );
		}
		m_goDuplicates.Clear();
	}

	// Bounds of the targets (or of the reference rect) in this tooltip's space.
	private bool GetTargetBounds( RectTransform rtReference, out Rect rBounds )
	{
		rBounds = new Rect();
		bool bFound = false;
		Vector3[] vCorners = new Vector3[4];
		int nCount = m_parameters.rtTargets.Count;
		if( m_parameters.nTargetCountForBounds > 0 )
			nCount = Mathf.Min( nCount, m_parameters.nTargetCountForBounds );

		for( int i = -1; i < nCount; ++i )
		{
			RectTransform rt = ( i < 0 ) ? rtReference : m_parameters.rtTargets[i];
			if( rt == null || ( i >= 0 && rtReference != null ) )
				continue;

			rt.GetWorldCorners( vCorners );
			for( int c = 0; c < 4; ++c )
			{
				Vector2 v = transform.InverseTransformPoint( vCorners[c] );
				if( !bFound )
				{
					rBounds = new Rect( v, Vector2.zero );
					bFound = true;
				}
				else
				{
					rBounds.xMin = Mathf.Min( rBounds.xMin, v.x );
					rBounds.xMax = Mathf.Max( rBounds.xMax, v.x );
					rBounds.yMin = Mathf.Min( rBounds.yMin, v.y );
					rBounds.yMax = Mathf.Max( rBounds.yMax, v.y );
				}
			}
		}
		return bFound;
	}

	// The panel goes above the targets when they sit in the lower half of the screen, else below;
	// the arrow points at them and the finger sits on the first one.
	private void Place( RectTransform rtReference )
	{
		Rect rTargets;
		bool bHasTargets = GetTargetBounds( rtReference, out rTargets );

		if( m_rtTooltip != null && m_rtTooltip.gameObject.activeSelf )
		{
			Vector2 vSize = m_rtTooltip.sizeDelta;
			vSize.x += m_parameters.fTooltipSizeOffsetLeft + m_parameters.fTooltipSizeOffsetRight;
			vSize.y += m_parameters.fAdditionalHeight;
			m_rtTooltip.sizeDelta = vSize;

			Vector2 vPos = Vector2.zero;
			if( bHasTargets )
			{
				bool bAbove = rTargets.center.y < 0f;
				vPos.y = bAbove ? rTargets.yMax + m_fMargin + vSize.y * 0.5f : rTargets.yMin - m_fMargin - vSize.y * 0.5f;
				if( m_parameters.eAlignment == Alignment.Left )
					vPos.x = rTargets.xMin + vSize.x * 0.5f - m_parameters.fTooltipSizeOffsetLeft;
				else if( m_parameters.bAdjustX )
					vPos.x = rTargets.center.x;

				// The panel is kept inside this tooltip's rect
				RectTransform rtSelf = transform as RectTransform;
				if( m_parameters.bAdjustX && rtSelf != null )
				{
					float fHalfSpace = Mathf.Max( 0f, ( rtSelf.rect.width - vSize.x ) * 0.5f );
					vPos.x = Mathf.Clamp( vPos.x, -fHalfSpace, fHalfSpace );
				}
			}
			m_rtTooltip.localPosition = vPos + m_parameters.v2TooltipOffset;

			if( m_rtArrow != null )
			{
				m_rtArrow.gameObject.SetActive( m_parameters.bUseArrow && bHasTargets );
				if( bHasTargets )
				{
					bool bAbove = rTargets.center.y < 0f;
					m_rtArrow.localPosition = new Vector2( rTargets.center.x + m_parameters.fArrowOffsetX, bAbove ? rTargets.yMax + m_fMargin * 0.5f : rTargets.yMin - m_fMargin * 0.5f );
					m_rtArrow.localRotation = Quaternion.Euler( 0f, 0f, bAbove ? 180f : 0f );
				}
			}
		}
		else if( m_rtArrow != null )
		{
			m_rtArrow.gameObject.SetActive( false );
		}

		if( m_rtFinger != null )
		{
			RectTransform rtFirst = m_parameters.rtTargets.Count > 0 ? m_parameters.rtTargets[0] : null;
			bool bFinger = m_parameters.eFingerType != FingerType.None && rtFirst != null;
			m_rtFinger.gameObject.SetActive( bFinger );
			if( bFinger )
			{
				Vector3[] vCorners = new Vector3[4];
				rtFirst.GetWorldCorners( vCorners );
				Vector3 vBottomLeft = transform.InverseTransformPoint( vCorners[0] );
				Vector3 vTopRight = transform.InverseTransformPoint( vCorners[2] );
				m_rtFinger.localPosition = new Vector2( Mathf.Lerp( vBottomLeft.x, vTopRight.x, m_parameters.v2FingerPosition.x ), Mathf.Lerp( vBottomLeft.y, vTopRight.y, m_parameters.v2FingerPosition.y ) );
				// The right-hand finger points left; the other ones are mirrored
				m_rtFinger.localScale = ( m_parameters.eFingerType == FingerType.Left ) ? new Vector3( -1f, 1f, 1f ) : Vector3.one;
			}
		}
	}

	private void OnDestroy()
	{
		ClearDuplicates();
		m_cbkClose = null;
	}
}
