using System.Collections;
using UnityEngine;

//----------------------------------------------------------------------------
// TutorialMaskManager
// Full-screen tutorial mask with rectangular holes (ExtrudeStruct) letting
// the highlighted parts show through; fades in and out with its CanvasGroup.
//----------------------------------------------------------------------------
public class TutorialMaskManager : MonoBehaviour
{
	[SerializeField] private Material[]	m_materials		= null;	// per GameEnums.MaskMaterial
	[SerializeField] private CanvasGroup	m_canvasGroup	= null;

	private ExtrudeStruct[]				m_holes			= new ExtrudeStruct[0];
	private GameEnums.MaskMaterial		m_eMaterial		= GameEnums.MaskMaterial.Black;
	private Coroutine					m_fadeRoutine	= null;

	public ExtrudeStruct[] holes { get { return m_holes; } }
	public GameEnums.MaskMaterial eMaterial { get { return m_eMaterial; } }

	//------------------------------------------------------------------------
	// Replaces the holes of the mask and its material.
	//------------------------------------------------------------------------
	public void CreateMask( ExtrudeStruct[] extrudeArray, GameEnums.MaskMaterial eMaterial )
	{
		m_holes = extrudeArray != null ? extrudeArray : new ExtrudeStruct[0];
		m_eMaterial = eMaterial;

		UnityEngine.UI.Graphic graphic = GetComponent<UnityEngine.UI.Graphic>();
		if( graphic != null && m_materials != null && (int)eMaterial < m_materials.Length )
			graphic.material = m_materials[ (int)eMaterial ];
	}

	//------------------------------------------------------------------------
	// Shows or hides the mask, fading over fDuration seconds (0 = at once).
	//------------------------------------------------------------------------
	public void SetActive( bool bActive, float fDuration )
	{
		if( m_fadeRoutine != null )
		{
			StopCoroutine( m_fadeRoutine );
			m_fadeRoutine = null;
		}

		if( bActive )
			gameObject.SetActive( true );

		if( m_canvasGroup == null || fDuration <= 0.0f || !gameObject.activeInHierarchy )
		{
			if( m_canvasGroup != null )
				m_canvasGroup.alpha = bActive ? 1.0f : 0.0f;
			gameObject.SetActive( bActive );
			return;
		}

		m_fadeRoutine = StartCoroutine( FadeRoutine( bActive, fDuration ) );
	}

	//------------------------------------------------------------------------
	private IEnumerator FadeRoutine( bool bActive, float fDuration )
	{
		float fFrom = m_canvasGroup.alpha;
		float fTo = bActive ? 1.0f : 0.0f;
		float fTime = 0.0f;

		while( fTime < fDuration )
		{
			fTime += Time.deltaTime;
			m_canvasGroup.alpha = Mathf.Lerp( fFrom, fTo, fTime / fDuration );
			yield return null;
		}

		m_canvasGroup.alpha = fTo;
		m_fadeRoutine = null;
		if( !bActive )
			gameObject.SetActive( false );
	}
}
