/*
 * Wait screen for a locked content: shows a countdown to an unlock time and rotates random tip
 * texts. SetRemainingTime turns a duration in seconds into an end time based on Unix time. Update
 * recomputes the remaining seconds from that end time each frame. Awake starts a self-rescheduling
 * Invoke chain that changes the tip every 5 to 7 seconds. SetSleep pauses or resumes that chain.
 * Disappear fires the "End" trigger and keeps a callback that OnDisappear runs.
 */
using UnityEngine;

using TMPro;

//----------------------------------------------------------------------------

public class TH_WaitUnlock : MonoBehaviour
{
	//	CONST
	//----------------------------------------
	private		static readonly Vector2		TIME_BETWEEN_DISPLAY_DESC		= new Vector2( 5, 7 );
	/// <summary>
	/// Y position of the time description when the timer is shown; without a timer it sits at zero.
	/// </summary>
	private const	float				TIMEDESCPOSY					= -36;


	//	MEMBERS
	//----------------------------------------
	[SerializeField] private TextMeshProUGUI			m_timeText				= null;
	[SerializeField] private lwLocalizedTextMP			m_timeDescText			= null;
	[SerializeField] private GameObject					m_goTimer				= null;

	[SerializeField] private lwLocalizedTextMP			m_descText				= null;
	[SerializeField] private Animator					m_waitAnimator			= null;

	/// <summary>
	/// Zero means no countdown: the timer is hidden and "coming soon" is shown.
	/// </summary>
	private	uint				m_nRemainingTime	= 0;			//	en secondes
	private	uint				m_endTime			= 0;			//	en secondes
	private	bool				m_bSleeping			= false;
	private	bool				m_bIsDisappearing	= false;
	/// <summary>
	/// -1 lets the first pick be any index.
	/// </summary>
	private	int					m_nLastDescIdx		= -1;
	private	System.Action		m_onUnlockDisappearCbk;
	public bool bIsDisappearing									{ get { return m_bIsDisappearing; } }



	//	UNITY CALLBACKS
	//----------------------------------------
	private void Awake()
	{
		UpdateTimeDesc();
		Invoke( "OnChangeDesc", Random.Range( TIME_BETWEEN_DISPLAY_DESC.x, TIME_BETWEEN_DISPLAY_DESC.y ) );
	}




	//	CALLBACK
	//----------------------------------------
	private void OnChangeDesc()
	{
		// While sleeping the chain stops and is not rescheduled; SetSleep(false) restarts it.
		if ( m_bSleeping )	return;

		string[]	sDescIds				= GameParams.localizationKeys.sTHUnlockWaitDescIds;
		// At least two ids are needed, or the loop below could not find an index different from
		// the last one; with fewer, the chain ends.
		if ( sDescIds != null && sDescIds.Length > 1 )
		{
			// The int overload excludes the max, giving 0 to Length - 1.
			int			nNewDescIdx			= Random.Range( 0, sDescIds.Length );
			while ( nNewDescIdx == m_nLastDescIdx )
			{
				nNewDescIdx				= Random.Range( 0, sDescIds.Length );
			}

			m_nLastDescIdx				= nNewDescIdx;
			m_descText.SetTextId( sDescIds[ nNewDescIdx ] );

			// Next change comes after a random float delay between 5 and 7 seconds.
			Invoke( "OnChangeDesc", Random.Range( TIME_BETWEEN_DISPLAY_DESC.x, TIME_BETWEEN_DISPLAY_DESC.y ) );
		}
	}

	private void OnDisappear()
	{
		if ( m_onUnlockDisappearCbk != null )	m_onUnlockDisappearCbk();

		// The flag is cleared only after the callback has run.
		m_bIsDisappearing			= false;
	}




	//	FUNCTION
	//----------------------------------------
	public void Disappear( System.Action onUnlockDisappearCbk )
	{
		m_bIsDisappearing					= true;
		m_onUnlockDisappearCbk				= onUnlockDisappearCbk;
		m_waitAnimator.SetTrigger( "End" );
	}

	public bool HasRemainingTime()
	{
		return ( m_nRemainingTime != 0 );
	}

	public void SetSleep( bool bSleep )
	{
		m_bSleeping					= bSleep;
		// Waking changes the tip right away, which also schedules the next change; sleeping
		// cancels the pending one.
		if ( m_bSleeping == false )	OnChangeDesc();
		else						CancelInvoke( "OnChangeDesc" );
	}

	public void SetRemainingTime( uint nRemainingTime )
	{
		m_nRemainingTime			= nRemainingTime;
		// E.g. current time 1,000,000 and 90 s remaining gives end 1,000,090.
		m_endTime					= lwTools.GetTimeSinceUnixEpoch( false ) + m_nRemainingTime;

		UpdateTimeDesc();
	}

	private void UpdateTimeDesc()
	{
		if ( m_nRemainingTime > 0 )
		{
			m_goTimer.SetActive( true );
			m_timeText.gameObject.SetActive( true );
			m_timeDescText.SetTextId( "str_th_timerLock" );
			m_timeDescText.GetComponent< RectTransform >().anchoredPosition = new Vector2( 0, TIMEDESCPOSY );
		}
		else
		{
			m_goTimer.SetActive( false );
			m_timeText.gameObject.SetActive( false );
			m_timeDescText.SetTextId( "str_coming_soon" );
			m_timeDescText.GetComponent< RectTransform >().anchoredPosition = Vector2.zero;
		}
	}



	//	UPDATE
	//----------------------------------------
	public void Update()
	{
		// Updates are skipped only when sleeping and disappearing together.
		if ( m_bSleeping && m_bIsDisappearing )	return;

		if ( m_nRemainingTime > 0 )
		{
			lwLanguageManager	langManager	= lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
			uint				nCurrentTime	= lwTools.GetTimeSinceUnixEpoch( false );

			// Comparing first keeps the unsigned subtraction from wrapping below zero.
			if ( nCurrentTime < m_endTime )
			{
				uint	nNewRemainingTime		= m_endTime - nCurrentTime;
				// E.g. end 1,000,090 at time 1,000,030 gives 60; the text is rebuilt only when the
				// second changes.
				if ( nNewRemainingTime != m_nRemainingTime )
				{
					m_nRemainingTime	= nNewRemainingTime;
					m_timeText.text	= langManager.GetTime( m_nRemainingTime, GameParams.localizationKeys.timeUnitShortTexts );
				}
			}
			else
			{
				// After the end time the text shows zero once, and HasRemainingTime returns false
				// from then on.
				m_nRemainingTime	= 0;
				m_timeText.text		= langManager.GetTime( m_nRemainingTime, GameParams.localizationKeys.timeUnitShortTexts );
			}
		}
	}
}
