using UnityEngine;
using UnityEngine.UI;

/// Optimisation script for ScrollRects, it will make child RectTransform disable when they are not visible
/// Attach to the scroll rect container's children
[RequireComponent( typeof( RectTransform ) )]
public class RectTransformDisablerOnScroll : MonoBehaviour 
{
	public ScrollRect m_scrollContainer;
	RectTransform m_rtMe = null;
	RectTransform m_rtScroll = null;

	public ScrollRect scrollContainer
	{
		get { return m_scrollContainer; }
		set
		{
			m_scrollContainer = value;
			// Setting the container again adds another listener without removing the previous one.
			Init();
		}
	}
	
	public void Start()
	{
		if( m_scrollContainer != null )
		{
			Init();
		}
	}
	
	void Init()
	{
		// Only the container stored when OnDestroy runs gets its listener removed.
		m_scrollContainer.onValueChanged.AddListener( OnScroll );
		
		m_rtScroll = m_scrollContainer.GetComponent<RectTransform>();
		m_rtMe = GetComponent<RectTransform>();
	}
	
	void OnScroll( Vector2 newPosition )
	{
		// Dont' deal with this if its parent is set to false
		if( transform.parent != null && transform.parent.gameObject.activeInHierarchy == true )
		{
			// Overlap is given a margin of 0; the child stays active only while its rect overlaps
			// the scroll rect.
			gameObject.SetActive( SelreniaTools.Overlap( m_rtScroll, m_rtMe, 0 ) );		
		}
	}

	private void OnDestroy()
	{
		if( m_scrollContainer != null )
		{
			m_scrollContainer.onValueChanged.RemoveListener( OnScroll );		
		}
	}
}
