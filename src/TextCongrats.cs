/*
 * Congratulation banner whose text and animation depend on a Context. SetContext stores the
 * context and looks up its localization id in m_contextTexts. Show sets the Animator bool YouWon
 * for YouWin, Retry for Retry, and LastColor for any other context. ShowAndHide activates the
 * object, shows it, sets Hidding after a delay and deactivates the object two seconds later.
 * OnEnable can run this on its own when m_bShowWhenEnabled is set.
 */
using UnityEngine;

using System;
using System.Collections;

//----------------------------------------------------------------------------

public class TextCongrats : MonoBehaviour
{
	[Serializable]	private class ContextTextArray	: lwEnumArray< Context, string > { }

	public enum AnimState
	{
		YouWon,
		Hidding,
		LastColor,
		Retry,
		Count
	};

	public enum Context
	{
		LastColor,
		YouWin,
		TimedLevel,
		NoGrey,
		WellDone,
		Retry,
		LastColor2,
	}

	public	Animator			m_animator	;
	public	lwLocalizedTextMP	m_ltFront	;

	[Header( "Localization" )]
	[SerializeField]	private		ContextTextArray	m_contextTexts			= null;

	public 		Context	m_eContext					= 0;
	public		bool	m_bShowWhenEnabled			= false;
	public		bool 	m_useShowAndHideRoutine		= false;
	public		float	m_showRoutineDuration		= 2f;
	//	MONO CALLBACKS
	//------------------------------
	void OnEnable()
	{
		if ( m_bShowWhenEnabled )
		{
			// The stored context is applied again so the text matches it before showing.
			SetContext( m_eContext );
			if ( m_useShowAndHideRoutine )
			{
				ShowAndHide( m_showRoutineDuration );
			}
			else
			{
				Show();
			}
		}
	}


	//	FUNCTIONS
	//------------------------------
	public void SetTextId( string sTextId )
	{
		m_ltFront.SetTextId( sTextId );
	}

	public void SetContext( Context eContext )
	{
		m_eContext				= eContext;
		SetTextId( m_contextTexts[ m_eContext ] );
	}

	public void Reset()
	{
		// Clears every AnimState bool from 0 up to, but not including, Count.
		for ( int e = (int)AnimState.Count, n = 0; n < e; ++n )
		{
			Play( (AnimState)n, false );
		}

		// Jumps straight to the off state instead of waiting for transitions.
		if ( m_animator.isActiveAndEnabled )	m_animator.Play( "Congrats_FX_Off" );
	}

	public void Show()
	{
		switch ( m_eContext )
		{
			case Context.YouWin: Play( AnimState.YouWon, true); break;
			case Context.Retry: Play( AnimState.Retry, true ); break;
			default: Play( AnimState.LastColor, true ); break;
		}
	}


	public void ShowAndHide( float fShowDuration = 1f )
	{
		// The object is activated first because a coroutine cannot start on an inactive
		// GameObject.
		gameObject.SetActive( true );
		StartCoroutine( ShowAndHideRoutine( fShowDuration ) );
	}

	private IEnumerator ShowAndHideRoutine( float fShowDuration = 1f )
	{
		Show();

		// A duration of zero or less sets Hidding right after Show.
		if ( fShowDuration > 0 )
		{
			yield return new WaitForSeconds( fShowDuration );
		}

		Hide();

		// Waits a fixed 2 seconds after Hidding, whatever fShowDuration is, before deactivating.
		yield return new WaitForSeconds( 2 );

		gameObject.SetActive( false );
		yield break;
	}



	public void Hide()
	{
		Play( AnimState.Hidding, true);
	}

	private void Play( AnimState state, bool bActive = true )
	{
		// With the animator inactive, the call is dropped and nothing is queued for later.
		if ( m_animator.isActiveAndEnabled ) m_animator.SetBool( state.ToString(), bActive );
	}
}
