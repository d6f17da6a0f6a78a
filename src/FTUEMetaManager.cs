/*
 * Tutorial overlay that forwards background clicks to a multicast callback, plays named animator
 * states and shows one lazily created text popup under m_cgRoot. In simulation, Awake clicks the
 * background itself after half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FTUEMetaManager : MonoBehaviour 
{
	public CanvasGroup	m_cgRoot;

	public delegate void BackgroundCallback();
	private BackgroundCallback 	m_callback;

	private Animator    		m_animator;
	private TextPopup 			m_textPopup;

	public void AddCallback( BackgroundCallback cbk )
	{
		m_callback += cbk;
	}

	public void RemoveCallback( BackgroundCallback cbk )
	{
		m_callback -= cbk;
	}

	public void PlayAnim (string sAnim )
	{
        m_animator.Play( sAnim );
	}

	public void ShowTextPopup( bool bShow, string sText = null, Vector2 vPos = default(Vector2) )
	{
		if( bShow )
		{
			if( m_textPopup == null )
			{
				// The popup is created once from the first "HUD" asset and reused; later calls
				// only move it.
				m_textPopup = Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>("HUD", 0) ).GetComponent<TextPopup>();
				lwTools.SetParent(m_textPopup.transform, m_cgRoot.transform, vPos, Vector3.one );
				// Making it the first sibling puts it behind the root's other children.
				m_textPopup.transform.SetAsFirstSibling();
			}
			else
			{
				m_textPopup.GetComponent<RectTransform>().anchoredPosition = vPos;
			}

			m_textPopup.SetEnable( true, sText, false, TextPopup.PopupType.Classic );
		}
		else
		{
			if( m_textPopup != null )
				m_textPopup.SetEnable( false, string.Empty, false, TextPopup.PopupType.Classic );
		}
	}

	public void OnBackgroundClick()
	{
		if( m_callback != null )
			m_callback();
	}

	void Awake () 
	{
		m_animator = gameObject.GetComponent<Animator>();
		
		transform.localPosition	= Vector3.zero;
		transform.localScale	= Vector3.one;

		if( lwSingletonMonoBehaviour<GameSingleton>.instance.context.isInSimulation )
			Invoke( "OnBackgroundClick", 0.5f );
    }
}
