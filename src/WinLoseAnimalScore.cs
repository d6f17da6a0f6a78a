/*
 * End-of-game score panel. Init reads the score and current card model from GameSingleton and sets
 * the BestAnimal and BestPersonal Animator bools with their star messages. It also builds the card
 * view and hides the lucky image unless the card is a favourite and favourite shuffle is on.
 * UpdateScoreRoutine then counts the score up, shaped by m_scoreCurve. Init must run first, since
 * it sets the score that the routine counts to.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections;

public class WinLoseAnimalScore : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI			m_txtBestAnimal					= null;
	[SerializeField] TextMeshProUGUI			m_txtBestPersonal				= null;

	[Header( "Localization" )]
	[SerializeField]	string							m_animalBestMessage;
	[SerializeField]	string							m_highscoreMessage;

	[SerializeField] AnimationCurve						m_scoreCurve			= null;
	[SerializeField] Animator							m_animAnimalScore		= null;
	[SerializeField] TextMeshProUGUI					m_scoreCounter			= null;

	[SerializeField] RectTransform						m_rtCardGrid			= null;
	[SerializeField] Image								m_imageLucky			= null;



	int m_nScore;



	public void Init( bool bForceBestAnimal = false, bool bForceBestPersonal = false )
	{
		GameSingleton	gs			= lwSingletonMonoBehaviour<GameSingleton>.instance;
		m_nScore					= gs.stats.nScore;

		CardModel		model		= gs.context.currentCardModel;
		bool			bFavorite	= gs.cardManager.IsCardFavorite( model );
		// Both conditions are needed for the lucky image to stay shown.
		bool			bLuckyAnimal= gs.shuffleManager.bFavoriteOnShuffle && bFavorite;

		if ( model != null )
		{
			// Forcing a personal best also counts as an animal best, so the best-animal part is
			// shown too.
			bool		bBestAnimal	= gs.stats.bCardScoreBeaten || bForceBestAnimal || bForceBestPersonal;
			if ( bBestAnimal )
			{
				// BestPersonal is set only in this branch; otherwise the Animator keeps its
				// current value.
				m_animAnimalScore.SetBool( "BestPersonal",	bForceBestPersonal || gs.stats.bHighScoreBeaten);
				
				string			sAnimalName	= gs.langManager.GetString( model.sNameLocalizedKey );

				// %VALUE% is replaced by the animal's localized name in lower case.
				m_txtBestAnimal.text	= "<sprite name=Star>" + gs.langManager.GetString( m_animalBestMessage ).Replace( "%VALUE%", sAnimalName.ToLower() );
				m_txtBestPersonal.text	= "<sprite name=Star_HiScore>" + gs.langManager.GetString( m_highscoreMessage );
			}


			// bBestAnimal already includes bForceBestAnimal, so this is the same as bBestAnimal.
			m_animAnimalScore.SetBool( "BestAnimal", bForceBestAnimal || bBestAnimal );
			CardGridView.Create( m_rtCardGrid, 1 ).Init( model, false, 296 );
		}

		if ( bLuckyAnimal == false )
		{
			m_imageLucky.gameObject.SetActive( false );
		}
	}

	public IEnumerator UpdateScoreRoutine( float fDuration, float fDelay )
	{
		if ( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}

		float	fStartTime	= Time.time;
		while ( Time.time < fStartTime + fDuration )
		{
			float	fProgress	= ( Time.time - fStartTime ) / fDuration;
			// The curve output is clamped to 0–1, so the counter never exceeds the score; without
			// a curve it is linear. E.g. score 1000, curve 0.8 shows 800.
			float	fCurve		= ( m_scoreCurve != null ) ? Mathf.Clamp01( m_scoreCurve.Evaluate( fProgress ) ) : fProgress;
			m_scoreCounter.text	= Mathf.FloorToInt( fCurve * m_nScore ).ToString();
			yield return null;
		}

		// Writes the exact score, since the loop ends before progress reaches 1.
		m_scoreCounter.text	= m_nScore.ToString();
	}
}
