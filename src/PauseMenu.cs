/*
 * Drives the in-game pause screen. Init receives a callback, and every button choice (resume,
 * restart, back to menu) is reported through it with a ButtonId. Init also fills in the level
 * name, score, objectives and skill-point gain, and adapts the layout for tutorial and quick-play
 * levels. The sound and music toggles write the volume into the save, apply it and save
 * immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PauseMenu : GameMenu
{
    public enum ButtonId
    {
        Resume = 0,
        Restart,
        Menu
    }
    [System.Serializable]
    private class ButtonCollection : lwEnumArray<ButtonId, Button> { }
    public delegate void OnButtonId (PauseMenu.ButtonId nId);
    /// <summary>
    /// Set by Init; every button handler invokes it, so Init must run before any click.
    /// </summary>
    private OnButtonId m_onButtonIdCbk;

    [SerializeField] private ButtonCollection m_buttons = null;
    [SerializeField] private TextMeshProUGUI m_gridNameText = null;
    [SerializeField] private TextMeshProUGUI m_userIdText = null;
    [SerializeField] private TextMeshProUGUI m_txtScore = null;
    [SerializeField] private TextMeshProUGUI[] m_txtObjectiveArray = null;
    [SerializeField] private TextMeshProUGUI m_txtSkillPoints = null;
	[SerializeField] private Image m_imgSfxOff = null;
	[SerializeField] private Image m_imgMusicOff = null;
	[SerializeField] private RectTransform m_giveUpTransform;
	[SerializeField] private RectTransform m_giveUpTransformForPractice;

	[SerializeField, Header("Localization")]
	private string m_confirmGiveUpMessage = string.Empty;

	public void Init(PauseMenu.OnButtonId cbk)
    {
        m_onButtonIdCbk = cbk;

		CardModel card = m_pGame.context.currentCardModel;

		if (card == null)
		{
			m_gridNameText.text = string.Empty;
		}
		else
		{
			m_gridNameText.text = m_pGame.langManager.GetString(card.sNameLocalizedKey);
		}

		// Writes the current settings back as exactly 0 or 1, applies them and saves, which also
		// syncs the off icons.
		SetToggleValue( false, (m_pGame.save.m_fVolSfx > 0.5f) );
		SetToggleValue( true, (m_pGame.save.m_fVolMusic > 0.5f) );
        
        if (m_pGame.context.eGameLevelType == GameContext.GameLevelType.Solo)
        {
            m_txtScore.text = m_pGame.stats.nScore.ToString();
            for (int i = 0; i < m_txtObjectiveArray.Length; i++)
            {
                // Each objective text slot index is cast to a LevelGoals.Kind to read that goal's
                // target score.
                m_txtObjectiveArray[i].text = m_pGame.context.nCurrentLevelScoreGoals[(LevelGoals.Kind)i].ToString();
            }

            if (m_txtSkillPoints != null)
            {
                int skill = m_pGame.skillRankManager.GetCurrentSkill();
                int nDifficulty = m_pGame.shuffleManager.currentGridSolverHeader.m_nDifficulty;
                int[] pointGains = m_pGame.skillRankManager.GetSkillPoints((uint)skill, (uint)nDifficulty);

                // Only the first entry of the gains array is displayed.
                m_txtSkillPoints.text = pointGains[0].ToString();
            }
        }

        if (m_pGame.context.bTutoLevel)
        {
            if (m_buttons[ButtonId.Menu] != null)
                m_buttons[ButtonId.Menu].gameObject.SetActive(false);
            // In tutorials the Menu and Restart buttons are hidden, and Resume takes Restart's
            // position.
            m_buttons[ButtonId.Resume].GetComponent<RectTransform>().anchoredPosition =
                m_buttons[ButtonId.Restart].GetComponent<RectTransform>().anchoredPosition;
            m_buttons[ButtonId.Restart].gameObject.SetActive(false);

            m_bShowHeadMenu = false;
        }

        m_userIdText.text = SelreniaTools.GetBuildInfos();

        // Exactly one of the two give-up variants is active: the practice one in quick play, the
        // normal one otherwise.
        m_giveUpTransform.gameObject.SetActive(!m_pGame.context.bIsInQuickPlay);
        m_giveUpTransformForPractice.gameObject.SetActive(m_pGame.context.bIsInQuickPlay);
    }

    public void OnMenuClick()
    {
		if (m_pGame.context.bIsInQuickPlay)
		{
			m_onButtonIdCbk( ButtonId.Menu );
		}
		else
		{
			// Outside quick play, leaving needs confirmation; the callback fires only from the
			// popup's Yes button.
			m_pGame.context.currentMenu.OpenPopup<GenericConfirmPopup>(GameEnums.MenuPrefab.GenericConfirmPopup, (GenericConfirmPopup menu) => {
				menu.Init();
				menu.SetTitle(m_pGame.langManager.GetString(m_confirmGiveUpMessage));
				menu.buttonYes.onClick.AddListener(() => { m_onButtonIdCbk( ButtonId.Menu ); });
			});
		}
    }

    public void OnRestartClick()
    {
        // The callback runs only after the curtains have finished closing.
        m_pGame.curtains.Close(CurtainsTransition.TargetScene.Game, delegate() {
            m_onButtonIdCbk( ButtonId.Restart );
		});
    }

    public void OnResumeClick()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralDecline );

        m_onButtonIdCbk( ButtonId.Resume );
    }

	public override bool OnBackButton ()
	{
		// The back button acts as Resume and returns false.
		base.OnBackButton ();

		OnResumeClick();
		return false;
	}


	private int m_nDragButton = 0;
	private float m_fDragOffset = 0f;
	
	public void OnSfxClick()
	{
		// Clicks are ignored while m_nDragButton is above zero.
		if( m_nDragButton > 0 )
		{
			return;
		}
		// Passes "currently off" as the new state, so each click inverts the setting.
		SetButtonValue( false, (m_pGame.save.m_fVolSfx < 0.5f) );
	}

	public void OnMusicClick()
	{
		if( m_nDragButton > 0 )
		{
			return;
		}
		SetButtonValue( true, (m_pGame.save.m_fVolMusic < 0.5f) );
	}

	private void SetToggleValue( bool bMusic, bool bOn )
	{
		GameSave save = m_pGame.save;
		if( bMusic )
		{
			save.m_fVolMusic = bOn ? 1f : 0f;
			m_imgMusicOff.gameObject.SetActive( !bOn );
			m_pGame.sound.SetVolumeAMB( save.m_fVolMusic );
		}
		else
		{
			save.m_fVolSfx = bOn ? 1f : 0f;
			m_imgSfxOff.gameObject.SetActive( !bOn );
			m_pGame.sound.SetVolumeSFX( save.m_fVolSfx );
		}
		m_pGame.Save(GameSave.Context.SetToggleValue);
	}

	private void SetButtonValue( bool bMusic, bool bOn )
	{
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );

		SetToggleValue(bMusic,bOn);
	}
}
