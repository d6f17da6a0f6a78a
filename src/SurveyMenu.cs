/*
 * Survey menu where the player picks one age range and one gender; each choice highlights its
 * button and re-evaluates the gift button. Count in each enum means no choice yet; Awake sets both
 * to Count, and the gift button is interactable only once both are chosen. OnGiftPushed saves,
 * sends both values through the network and then calls m_onSurveyResultCbk.
 */
using UnityEngine;
using UnityEngine.UI;


public class SurveyMenu : GameMenu
{

	public enum AgeRange
	{
		AGE_RANGE_1 = 0,
		AGE_RANGE_2,
		AGE_RANGE_3,
		AGE_RANGE_4,
		AGE_RANGE_5,
		AGE_RANGE_6,

		Count
	}

	public enum Gender
	{
		MALE,
		FEMALE,

		Count
	}

	[System.Serializable]
	public class ButtonElements
	{
		public Image m_bkg;
		public Text m_text;
	}

	/// <summary>
	/// Needs at least AgeRange.Count (6) buttons, indexed by age value; m_elems holds the gender
	/// buttons at index 0 (MALE) and 1 (FEMALE).
	/// </summary>
	public Button[] 		m_ageButtons;
	public ButtonElements[] m_elems;
	public Button 			m_giftButton;
	public Color 			m_bkgColorOn;
	public Color 			m_bkgColorOff;
	public Color 			m_frontColorOn;
	public Color 			m_frontColorOff;

	public delegate void OnSurveyResult( AgeRange ageRange, Gender gender );
	public OnSurveyResult 	m_onSurveyResultCbk;

	private AgeRange 		m_ageRange;
	private Gender 			m_gender;



	public void OnAgeButtonClick( int nId )
	{
		// Casts the id straight to AgeRange, so the ids must match the enum values.
		SelectAge((AgeRange)nId);
	}

	public void OnGenderButtonClick( int nId )
	{
		SelectGender((Gender)nId);
	}

	public void SelectAge( AgeRange range )
	{
		int nIdx = (int) range;
		int AGE_RANGE_COUNT = (int) AgeRange.Count;
		for( int i = 0 ; i < AGE_RANGE_COUNT ; ++i )
		{
			HighlightAgeButton(m_ageButtons[i], i == nIdx );
		}
		m_ageRange = range;
		UpdateGiftButton();
	}

	public void SelectGender( Gender gender )
	{
		int nIdx = (int) gender;
		int GENDER_COUNT = (int) Gender.Count;
		for( int i = 0 ; i < GENDER_COUNT ; ++i )
		{
			ButtonElements elems = m_elems[ 0 + i ];
			HighlightGenderButton( elems, i == nIdx );
		}
		m_gender = gender;
		UpdateGiftButton();
	}

	public void UpdateGiftButton()
	{
		bool bEnabled = ( m_ageRange != AgeRange.Count && m_gender != Gender.Count );
		EnableGiftButton( bEnabled );
	}

	public void OnGiftPushed()
	{
		// Repeats the enable check, so a push with a missing answer does nothing.
		if( m_ageRange != AgeRange.Count && m_gender != Gender.Count )
		{
			int nGender = ( (int) m_gender ) + 1;	// 0 (MALE) needs to be "1" in the backend, and 1 (FEMALE) needs to be 2.
			int nAge = (int) m_ageRange;			// No need to transform it
			
			// Save the data without any confirmation
			m_pGame.Save( GameSave.Context.OnGiftPushed );
			m_pGame.network.UserSetSurvey( nGender, nAge );
			
			if( m_onSurveyResultCbk != null )
				m_onSurveyResultCbk( m_ageRange, m_gender );
		}
	}

	
	protected override void Awake()
	{
		base.Awake();
		m_ageRange = AgeRange.Count;
		m_gender = Gender.Count;

		EnableGiftButton( false );
	}

	private void HighlightAgeButton( Button btn, bool bOn )
	{
		// Swapping the trigger names keeps a selected button in its Selected state when the Button
		// later fires its normal or highlighted transition.
		btn.animationTriggers.normalTrigger      = bOn ? "Selected" : "Normal";
		btn.animationTriggers.highlightedTrigger = bOn ? "Selected" : "Highlighted";

		if( bOn )
		{
			// Clearing the opposite triggers stops a pending one from overriding the state set
			// below.
			btn.animator.ResetTrigger("Normal");
			btn.animator.ResetTrigger("Highlighted");
		}
		else
		{
			btn.animator.ResetTrigger("Selected");
		}

		btn.animator.SetTrigger( bOn ? "Selected" : "Normal" );
	}

	private void HighlightGenderButton( ButtonElements btn, bool bOn )
	{
		if( btn.m_bkg != null )
			btn.m_bkg.color = ( bOn ? m_bkgColorOn : m_bkgColorOff );

		if( btn.m_text != null )
			btn.m_text.color = ( bOn ? m_frontColorOn : m_frontColorOff  );
	}

	private void EnableGiftButton( bool bEnabled )
	{
		m_giftButton.interactable = bEnabled;
	}

}
