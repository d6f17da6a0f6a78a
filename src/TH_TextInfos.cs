/*
 * Shows a log of info messages in a ScrollRect, one at a time with a scroll animation. AddMessage
 * only queues a text. Each Update with no scroll running appends the oldest queued message on a
 * new line and starts ScrollAnimation. That coroutine moves the view to the bottom over
 * SCROLL_DURATION and then releases the next message. Sleeping skips the animation: queued
 * messages are written at once and the view snaps to the bottom.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using TMPro;

//----------------------------------------------------------------------------

public class TH_TextInfos : MonoBehaviour
{
	//	CONST
	//----------------------------------------
	private const	float		SCROLL_DURATION			= 0.5f;

	//	MEMBERS
	//----------------------------------------
	[SerializeField]	private ScrollRect							m_scrollRect		= null;
	[SerializeField]	private TextMeshProUGUI						m_infosText			= null;

	private	bool												m_bScrolling		= false;
	private	bool												m_bSleeping			= false;
	private	List< string >										m_awaitingMessages	= new List< string >();

	//	UNITY CALLBACKS
	//----------------------------------------
	void Update()
	{
		// While sleeping, queued messages wait in the list until SetSleep flushes them.
		if ( m_bSleeping )			return;
		// Only one message is appended per scroll; the rest wait for m_bScrolling to clear.
		if ( m_bScrolling )			return;
		if ( m_awaitingMessages.Count == 0 )	return;

		//	On display un message
		m_bScrolling				= true;

		// A newline is added only when text already exists, so the first line has no leading blank
		// line.
		if ( !string.IsNullOrEmpty( m_infosText.text ) )	m_infosText.text += "\n";
		m_infosText.text			+= m_awaitingMessages[ 0 ];
		m_awaitingMessages.RemoveAt( 0 );

		StartCoroutine( ScrollAnimation() );
	}

	void OnDisable()
	{
		if ( m_bScrolling )
		{
			m_bScrolling				= false;
			// Deactivating the object stops its coroutines, so the flag is reset here or Update
			// would never append another message.
			m_scrollRect.verticalNormalizedPosition	= 0;
		}
	}




	//	SLEEP
	//----------------------------------------
	public void SetSleep( bool bSleep )
	{
		//	Trigger Messages on Sleep
		if ( m_bSleeping != bSleep )
		{
			// Any change of sleep state, going to sleep or waking, flushes the whole queue.
			m_bSleeping				= bSleep;

			//	On affiche les messages d'un coup si on dort
			for ( int n = 0; n < m_awaitingMessages.Count; ++n )
			{
				if ( !string.IsNullOrEmpty( m_infosText.text ) )	m_infosText.text += "\n";
				m_infosText.text		+= m_awaitingMessages[ n ];
			}
			m_awaitingMessages.Clear();

			m_scrollRect.verticalNormalizedPosition	= 0;
			// Forces a layout rebuild so the new text height is known right away.
			Canvas.ForceUpdateCanvases();
		}
	}




	//	COROUTINE
	//----------------------------------------
	private IEnumerator ScrollAnimation()
	{
		// Rebuilds layout first so the start position reflects the newly appended line.
		Canvas.ForceUpdateCanvases();

		float	fStartTime			= Time.time;
		float	fBeginScroll		= m_scrollRect.verticalNormalizedPosition;

		while ( SCROLL_DURATION + fStartTime > Time.time )
		{
			float	fRatio			= ( Time.time - fStartTime ) / SCROLL_DURATION;
			// E.g. starting at 0.8, after 0.25 s the ratio is 0.5 and the position is 0.4; 0 is
			// the bottom.
			float	fCurrentScroll	= Mathf.Lerp( fBeginScroll, 0, fRatio );

			m_scrollRect.verticalNormalizedPosition	= fCurrentScroll;
			Canvas.ForceUpdateCanvases();

			yield return null;
		}

		// Snaps to exactly 0 because the last frame's ratio is below 1.
		m_scrollRect.verticalNormalizedPosition	= 0;
		m_bScrolling						= false;
	}



	//	PUBLIC
	//----------------------------------------
	public void AddMessage( string sTxt )
	{
		m_awaitingMessages.Add( sTxt );
	}

	public void ClearMessages()
	{
		m_awaitingMessages.Clear();
		m_infosText.text					= string.Empty;
		m_scrollRect.verticalNormalizedPosition	= 0;
		Canvas.ForceUpdateCanvases();
	}
}
