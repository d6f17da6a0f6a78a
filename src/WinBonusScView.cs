/*
 * Animates a soft-currency bonus. It counts from 0 up to the base value over a duration while an
 * increase sound plays, then shows the exact value and plays a finish sound. Next it waits until
 * OnLuckyAnimalAnimation clears the lucky flag and shows the value after the lucky bonus. Then it
 * waits until OnCoinsDoublerAnimation clears the doubler flag and shows the doubled value. A flag
 * that was false at start skips its wait and its update.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System;

//----------------------------------------------------------------------------

public class WinBonusScView : MonoBehaviour
{
	//	MEMBERS
	//----------------
	[SerializeField] private	TextMeshProUGUI		m_textBonus					= null;
	[SerializeField] private	Animator			m_animator					= null;

	private		bool			m_bCoinsDoubler				= false;
	private		bool			m_bLuckyAnimal				= false;
	private		SoundItem		m_soundSCIncreased			= null;




	public void ShowBonusScWon( int nOriginalValue, int nValueAfterLucky, int nValueAfterDouble, float fDuration, float fDelay, bool bLuckyAnimal, bool bCoinsDoubler, System.Action action = null )
	{
		m_bLuckyAnimal				= bLuckyAnimal;
		m_bCoinsDoubler				= bCoinsDoubler;
		// The flags must be set before the routine starts, since it reads them right away for the
		// Animator.
		StartCoroutine( ShowBonusScWonRoutine( nOriginalValue, nValueAfterLucky, nValueAfterDouble, fDuration, fDelay, action ) );
	}

	public void OnCoinsDoublerAnimation()
	{
		
		m_bCoinsDoubler				= false;
	}

	public void OnLuckyAnimalAnimation()
	{
		m_bLuckyAnimal				= false;
	}



	//	COROUTINE
	//----------------------------------------
	private	IEnumerator	ShowBonusScWonRoutine( int nValue, int nValueAfterLucky, int nValueAfterDouble, float fDuration, float fDelay, System.Action action = null )
	{
		m_animator.SetBool( "DoublerActive", m_bCoinsDoubler );
		m_animator.SetBool( "LuckyActive", m_bLuckyAnimal );
		int		nCurrentCoinValue		= 0;
		m_textBonus.text				= "+ " + nCurrentCoinValue;

		if ( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}

		m_animator.SetBool( "Counting", true );
		m_soundSCIncreased = lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayEndGame( SoundManager.EndGame.SoftCurrencyIncreased );

		//	Update Text
		float	fTime						= Time.time;
		while ( Time.time - fTime < fDuration )
		{
			float	fRatio					= ( Time.time - fTime ) / fDuration;
			// E.g. value 200 and duration 2 s: at 0.5 s the ratio is 0.25, which shows "+ 50".
			int		nNewCoinValue			= Mathf.RoundToInt( fRatio * nValue );

			// The text is rebuilt only when the rounded value changes.
			if ( nNewCoinValue != nCurrentCoinValue )
			{
				nCurrentCoinValue			= nNewCoinValue;
				m_textBonus.text			= "+ " + nCurrentCoinValue;
			}

			yield return null;
		}
		// The final value is always nValue; the loop may end before reaching it
		// exactly.
		nCurrentCoinValue						= nValue;
		m_textBonus.text						= "+ " + nCurrentCoinValue;

		//	Animation end
		m_animator.SetBool( "Counting", false );
		
		// The finish sound plays only if an increase sound was returned and stopped.
		if ( m_soundSCIncreased != null )
		{
			m_soundSCIncreased.Stop();
			m_soundSCIncreased = null;
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayEndGame( SoundManager.EndGame.SoftCurrencyFinished, false );
		}

		// The callback runs after counting, before the bonus waits.
		if ( action != null )		action();

		// The flag is saved because the wait below ends only once the flag is cleared.
		bool	bUpdate			= m_bLuckyAnimal;
		// Waits one frame at a time until OnLuckyAnimalAnimation is called.
		while ( m_bLuckyAnimal )
		{
			yield return null;
		}

		if ( bUpdate )
		{
			m_textBonus.text			= "+ " + nValueAfterLucky;
		}

		bUpdate				= m_bCoinsDoubler;
		// The doubler wait starts only after the lucky step is done.
		while ( m_bCoinsDoubler )
		{
			yield return null;
		}

		if ( bUpdate )
		{
			m_textBonus.text			= "+ " + nValueAfterDouble;
		}
	}



	//	UNITY CALLBACK
	//----------------------------------------
	void OnDestroy()
	{
		// Stops the increase sound if the object is destroyed mid-count.
		if ( m_soundSCIncreased != null )
		{
			m_soundSCIncreased.Stop();
			m_soundSCIncreased = null;
		}
		m_textBonus							= null;
	}
}
