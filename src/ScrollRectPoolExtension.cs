using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

// For ScrollRect > Content, if there is a "Vertical Layout Group" you must disable the the Layout Element's "Flexible Height"
// Attach to ScrollRect > Content
public class ScrollRectPoolExtension : UIBehaviour, ILayoutSelfController, ILayoutController
{
	/// <summary>
	/// When true, a rebuild requested by the layout system is deferred to the next Update instead
	/// of running inside the layout pass.
	/// </summary>
	public bool m_bRebuildOnMainThread = false;
	private bool m_bWaitForRebuildOnMainThread = false;
	
	ScrollRect m_ScrollRect;
	IPooledScrollRectManager m_poolManager;
	
	/// <summary>
	/// Holds every instantiated item; its size stays fixed after Rebuild, and items are recycled by
	/// moving them between the first and last sibling of the content.
	/// </summary>
	List<GameObject> m_goPool = new List<GameObject>();

	/// <summary>
	/// m_nTopIndex and m_nBottomIndex always move together, so their difference stays at the pool
	/// size minus one.
	/// </summary>
	int		m_nTopIndex = 0;		// Index of the first item in the view port
	int 	m_nBottomIndex = 0;		// index of the last item in the viewport
	float 	m_fContentSize = 0;		// combined size of all the children
	
	bool m_bWaitingForInit;
	GameObject m_goItemPrefab;
	int m_nTotalCount;
	Vector2 m_v2LastPosition;
	
	/// <summary>
	/// Cached per-item sizes from the manager, indexed by list position; OnScroll and
	/// CalculateRequiredPoolSize read them, so Rebuild must run first.
	/// </summary>
	float[] m_fSizes;
	
	List<KeyValuePair<RectTransform, int>> m_ObjectsToUpdate = new List<KeyValuePair<RectTransform, int>>();
	List<RectTransform> m_ObjectsToDisable = new List<RectTransform>();

	public int childCount { get { return m_nTotalCount; } }
	
	/// <summary>
	/// Set the initialisation data, this needs to be completed before the Layout System calls "Rebuild" 
	/// </summary>
	/// <param name="manager">The "IPooledScrollRectManager" to query for item sizes, and notify when things setup/change</param>
	/// <param name="goItemPrefab">The prefab object that will be instaniated when items are allocated to the pool</param>
	/// <param name="nTotalCount">The total amount of items in the list, maximum number of times "GetItemSize" will be called</param>
	public virtual void Init( IPooledScrollRectManager manager, GameObject goItemPrefab, int nTotalCount )
	{
		m_goItemPrefab = goItemPrefab;
		m_nTotalCount = nTotalCount;
		m_poolManager = manager;
		m_bWaitingForInit = true;
		m_v2LastPosition = Vector2.zero;
		
		// Rebuild only runs from the layout pass (SetLayoutVertical) or Update, so Init just flags
		// the work and requests a layout pass.
		LayoutRebuilder.MarkLayoutForRebuild( transform as RectTransform );
	}
	
	public int instanceCount { get { return m_goPool.Count; } }
	
	public virtual void Rebuild()
	{
		// Guards against rebuilding twice; the flag is only set by Init and cleared once the
		// content is sized.
		if( m_bWaitingForInit )
		{
			float fCurrentPosition = 0;
			
			// Calculate the total size we need
			m_fSizes = new float[m_nTotalCount];
			m_fContentSize = 0;
			for( int i = 0; i < m_nTotalCount; i++ )
			{
				float fChildSize = m_poolManager.GetItemSize( i );
				
				m_fSizes[i] = fChildSize;
				m_fContentSize += fChildSize;
			}
			
			// Adjust the content to the needed size
			if( m_ScrollRect.vertical == true )
			{
				m_ScrollRect.content.sizeDelta = new Vector2( m_ScrollRect.content.sizeDelta.x, m_fContentSize );
				// Scroll position is reset to the start so the pool below is laid out from index
				// zero.
				m_ScrollRect.content.anchoredPosition = Vector3.zero;
			}
			else
			{
				m_ScrollRect.content.sizeDelta = new Vector2( m_fContentSize, m_ScrollRect.content.sizeDelta.y );
				m_ScrollRect.content.anchoredPosition = Vector3.zero;
			}

			m_bWaitingForInit = false;
			
			// Calculate how many items are needed to fill up the scroll rect
			int nMaxItems = CalculateRequiredPoolSize();
			
			// Add them to the pool
			for( int i = 0; i < nMaxItems; i++ )
			{
				AddToPool( m_goItemPrefab, fCurrentPosition );
				
				// Items are stacked end to end, e.g. sizes 40, 60 and 50 place items at 0, 40 and
				// 100.
				fCurrentPosition += m_fSizes[i];

				// m_nBottomIndex is read by AddToPool before the increment, so each item is queued
				// with its own index.
				m_nBottomIndex++;
			}
			// The loop leaves m_nBottomIndex one past the last pooled item; this brings it back to
			// the last item's index.
			m_nBottomIndex--;

			m_poolManager.OnBuildOver();
		}
	}
	
	public virtual void Empty()
	{
		// Destroy is deferred until the end of the frame, so the children stay in the content for
		// the rest of this frame.
		foreach( Transform t in m_ScrollRect.content.transform )
		{
			Destroy( t.gameObject );
		}
		m_goPool.Clear();
		m_goItemPrefab = null;
		m_nTopIndex = 0;
		m_nBottomIndex = 0;
		m_bWaitingForInit = false;
		m_ObjectsToUpdate.Clear();
		m_ObjectsToDisable.Clear();
		m_nTotalCount = 0;
	}
	
	// Adds an item to the pool, this lets the caller know we need a new object and tells them where the prefab was
	protected virtual void AddToPool( GameObject goItemPrefab, float fPosition )
	{
		GameObject go = GameObject.Instantiate( goItemPrefab );
		go.transform.SetParent( m_ScrollRect.content );

		RectTransform rt = go.transform as RectTransform;
		if( m_ScrollRect.vertical == true )
		{
			rt.anchorMin = new Vector2( 0, 1 );
			rt.anchorMax = new Vector2( 1, 1 );
			// Vertical lists grow downward from the top anchor, hence the negative y offset.
			rt.anchoredPosition = new Vector2( 0, -fPosition );
			rt.offsetMin = new Vector2( 0, rt.offsetMin.y );
			rt.offsetMax = new Vector2( 0, rt.offsetMax.y );
		}
		else
		{
			rt.anchorMin = new Vector2( 0, 0 );
			rt.anchorMax = new Vector2( 0, 1 );
			rt.anchoredPosition = new Vector2( fPosition, 0 );
			rt.offsetMin = new Vector2( rt.offsetMin.x, 0 );
			rt.offsetMax = new Vector2( rt.offsetMax.x, 0 );
		}

		// Add the item to the items list
		m_goPool.Add( go );

		// Add the object as needing an update
		m_ObjectsToUpdate.Add( new KeyValuePair<RectTransform, int>( rt, m_nBottomIndex ) );
	}
	
	// Called as the node starts
	protected override void Awake() 
	{
		base.Awake();

		// Cache the scroll rect and add the OnScroll callback
		m_ScrollRect = GetComponent<ScrollRect>();
		m_ScrollRect.onValueChanged.AddListener( OnScroll );
	}
	
	public void ForceUpdate()
	{
		OnScroll( Vector2.zero );
	}
	
	// Called when the scroll rect gets updated, this is where the objects get re-arranged/updated
	public void OnScroll( Vector2 v2Position )
	{
		// no pool, nothing to be done
		if( m_goPool.Count == 0 ) return;		
		
		// Scroll position is transformed to a 0-1 value below
		v2Position = new Vector2( -m_ScrollRect.content.anchoredPosition.x / m_ScrollRect.content.rect.width, m_ScrollRect.content.anchoredPosition.y / m_ScrollRect.content.rect.height );
		
		// Calculate what is the new topIndex item
		bool bMovingDown = false;
		int nNewTopIndex = -1;
		int nNewBottomIndex = -1;
		float fValue = -1;

		if( m_ScrollRect.vertical == true ) // Vertical Scroll Rect
		{
			bMovingDown = v2Position.y - m_v2LastPosition.y > 0;
			fValue = v2Position.y * m_fContentSize;
		}
		else
		{
			bMovingDown = v2Position.x - m_v2LastPosition.x > 0;
			fValue = v2Position.x * m_fContentSize;
		}

		// find which index falls into the visible range
		float fTotal = 0;
		for( int i = 0; i < m_fSizes.Length && nNewTopIndex == -1; i++ )
		{
			// Finds the first item whose start lies beyond the scroll offset; the item before it
			// is the new top. Offsets inside the last item find nothing, so the method returns
			// without moving items.
			if( fTotal > fValue && nNewTopIndex == -1 )
			{
				nNewTopIndex = i - 1;
				// The visible window keeps its current width, measured in items.
				nNewBottomIndex = nNewTopIndex + (m_nBottomIndex-m_nTopIndex);
				break;
			}
			
			fTotal += m_fSizes[i];
		}

		// found no matching index - nothing to be done
		if( nNewTopIndex == -1 )
		{
			return;
		}

		m_v2LastPosition = v2Position;

		// If the new top index is different from the old top index, we need to move some objects around
		if( nNewTopIndex != m_nTopIndex )
		{
			// down
			if( bMovingDown )
			{
				while( m_nTopIndex < nNewTopIndex )
				{
					// Recycles the first sibling by placing it directly after the current last
					// sibling, using that sibling's position plus its size.
					RectTransform rtReferenceItem = m_ScrollRect.content.GetChild( m_ScrollRect.content.childCount-1 ) as RectTransform;
					RectTransform rt = m_ScrollRect.content.GetChild(0) as RectTransform;
					rt.SetAsLastSibling();
					m_nBottomIndex++;
					m_nTopIndex++;
	
					// is it the last item in the list?
					if( m_nBottomIndex >= m_nTotalCount )
					{
						m_ObjectsToDisable.Add( rt );
					}
					else
					{
						if( m_ScrollRect.vertical == true )
						{
							rt.anchorMin = new Vector2( 0, 1 );
							rt.anchorMax = new Vector2( 1, 1 );
							// The previous item's size is used because the reference is the item
							// just above the new bottom.
							rt.anchoredPosition = new Vector2( 0, rtReferenceItem.anchoredPosition.y - m_fSizes[m_nBottomIndex-1] );
							rt.offsetMin = new Vector2( 0, rt.offsetMin.y );
							rt.offsetMax = new Vector2( 0, rt.offsetMax.y );
							rt.sizeDelta = new Vector2( rt.sizeDelta.x, m_fSizes[m_nBottomIndex] );
						}
						else
						{
							rt.anchorMin = new Vector2( 0, 0 );
							rt.anchorMax = new Vector2( 0, 1 );
							rt.anchoredPosition = new Vector2( rtReferenceItem.anchoredPosition.x + m_fSizes[m_nBottomIndex-1], 0 );
							rt.offsetMin = new Vector2( rt.offsetMin.x, 0 );
							rt.offsetMax = new Vector2( rt.offsetMax.x, 0 );
							rt.sizeDelta = new Vector2( m_fSizes[m_nBottomIndex], rt.sizeDelta.y );
						}
	
						// Is the index in the viewport now?
						if (nNewTopIndex <= m_nBottomIndex && m_nBottomIndex <= nNewBottomIndex)
						{
							rt.gameObject.SetActive( true );
							m_ObjectsToUpdate.Add( new KeyValuePair<RectTransform, int>( rt, m_nBottomIndex ) );
						}
					
					}
				}
			}
			// up
			else
			{
				while( m_nTopIndex > nNewTopIndex )
				{
					RectTransform rtReferenceItem = m_ScrollRect.content.GetChild(0) as RectTransform;
					RectTransform rt = m_ScrollRect.content.GetChild( m_ScrollRect.content.childCount-1 ) as RectTransform;
					rt.SetAsFirstSibling();
					m_nBottomIndex--;
					m_nTopIndex--;
	
					// Has our last index gone beyond bounds?
					if (m_nTopIndex < 0)
					{
						rt.gameObject.SetActive( false );
					}
					else 
					{
						if( m_ScrollRect.vertical == true )
						{
							rt.anchorMin = new Vector2( 0, 1 );
							rt.anchorMax = new Vector2( 1, 1 );
							rt.anchoredPosition = new Vector2( 0, rtReferenceItem.anchoredPosition.y + m_fSizes[m_nTopIndex] );
							rt.offsetMin = new Vector2( 0, rt.offsetMin.y );
							rt.offsetMax = new Vector2( 0, rt.offsetMax.y );
							rt.sizeDelta = new Vector2( rt.sizeDelta.x, m_fSizes[m_nTopIndex] );
						}
						else
						{
							rt.anchorMin = new Vector2( 0, 0 );
							rt.anchorMax = new Vector2( 0, 1 );
							rt.anchoredPosition = new Vector2( rtReferenceItem.anchoredPosition.x - m_fSizes[m_nTopIndex], 0 );
							rt.offsetMin = new Vector2( rt.offsetMin.x, 0 );
							rt.offsetMax = new Vector2( rt.offsetMax.x, 0 );
							rt.sizeDelta = new Vector2( m_fSizes[m_nTopIndex], rt.sizeDelta.y );
						}
	
						// Is the index in the viewport now?
						if (nNewTopIndex <= m_nTopIndex && m_nTopIndex <= nNewBottomIndex)
						{
							rt.gameObject.SetActive( true );
							m_ObjectsToUpdate.Add( new KeyValuePair<RectTransform, int>( rt, m_nTopIndex ) );
						}
					}
				}
			}
		}
	}
	
	public void CallOnPool<T>( string sFuncName ) where T : MonoBehaviour
	{
		if( m_goPool == null ) return;
		
		for( int i = 0; i < m_goPool.Count; i++ )
		{
			if( m_goPool[i] != null )
				m_goPool[i].GetComponent<T>().Invoke( sFuncName, 0 );
		}
	}
	
	// How many items are needed to fill the content box completely?
	protected virtual int CalculateRequiredPoolSize()
	{
		int nMaxRow = 0;
		int nRowCount = 0;
		
		// Calculate the maximum number of items needed to fill the content safely
		float fCurrentSize = 0;
		// A sliding window finds the most consecutive items whose sizes reach the viewport size.
		// E.g. sizes 50,50,100 with viewport 100 gives 2, returned as 3.
		float fViewPortSize = (m_ScrollRect.vertical == true) ? m_ScrollRect.viewport.rect.height : m_ScrollRect.viewport.rect.width;
		for( int i = 0; i < m_nTotalCount; i++ )
		{
			nRowCount++;
			fCurrentSize += m_fSizes[i];
			
			// The second condition keeps the window from shrinking on the last item when no window
			// has yet filled the viewport, so a list that fits returns every item.
			while( fCurrentSize >= fViewPortSize && (nMaxRow != 0 || i != m_nTotalCount-1) )
			{
				nMaxRow = Mathf.Max(nMaxRow, nRowCount);
				fCurrentSize -= m_fSizes[i-nRowCount+1];
				nRowCount--;
			}
		}
		
		// it is possible that everything fits in one view port, this makes sure we get at some objects (all of them in fact), to set up with.
		if( nMaxRow == 0 )
		{
			return nRowCount;
		}
		else
		{
			return Mathf.Max(nMaxRow, nRowCount) + 1; // Need 1 more than the amount required to fill the box, as we shuffle them around
		}
	}

	public virtual Rect GetWorldRect( RectTransform rt )
	{
		// Static buffer shared by all instances to avoid allocating per call.
		rt.GetWorldCorners( vCorners );
		// Position is the world bottom-left corner, but the size is the local rect size, so the
		// result ignores scale.
		return new Rect( vCorners[0], new Vector2( rt.rect.size.x, rt.rect.size.y ) );
	}
	
	static readonly Vector3[] vCorners = new Vector3[4];
	
	#region ILayoutController implementation
	public void SetLayoutHorizontal ()
	{
	}
	public void SetLayoutVertical ()
	{
		if( m_bWaitingForInit == true )
		{
			if( m_bRebuildOnMainThread == false )
			{
				Rebuild();
			}
			else
			{
				m_bWaitForRebuildOnMainThread = true;
			}
		}
	}
	#endregion
	
	void Update()
	{
		if( m_bWaitForRebuildOnMainThread == true )
		{
			m_bWaitForRebuildOnMainThread = false;
			Rebuild();
		}
	}
	
	// LateUpdate is used since we may move items around due a rect change, this makes the things setup
	// much smoother, otherwise you get a flicker when using layout elements
	void LateUpdate()
	{
		// Positions are reported only in LateUpdate, after the scroll callbacks for this frame,
		// which avoids flicker with layout elements.
		for( int i = 0; i < m_ObjectsToUpdate.Count; i++ )
		{
			m_poolManager.OnItemChangedPosition( m_ObjectsToUpdate[i].Key, m_ObjectsToUpdate[i].Value );
		}
		
		for( int i = 0; i < m_ObjectsToDisable.Count; i++ )
		{
			m_ObjectsToDisable[i].gameObject.SetActive( false );
		}
		m_ObjectsToDisable.Clear();
		
		m_ObjectsToUpdate.Clear();
	}
}
