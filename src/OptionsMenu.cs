/*
 * Runs the options screen: sound, music and notification toggles, links to legal, support and FAQ
 * pages, and popups for credits, renaming and profile colour. Each toggle handler plays a click,
 * flips the saved setting, applies it to the sound or notification manager, saves, and then
 * updates the on/off icon. Update also watches key timings for a hidden credits overlay. Recent
 * key times go into a ring buffer, and the gaps between them are compared with a fixed rhythm.
 * Start must run before the first Update, because it allocates that buffer.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;
using TMPro;

public class OptionsMenu : GameMenu
{
	/// <summary>
	/// Overlay that OnFacebookLoginChanged shows while the player is logged in with Facebook.
	/// </summary>
	[SerializeField,Header("Options Menu")] private RectTransform m_rtFacebookDisabled = null;
	[SerializeField] private GameObject m_goLanguageSection = null;
    [SerializeField] private TextMeshProUGUI m_txtUserId = null;
	[SerializeField] private Image m_imgSfxOff = null;
	[SerializeField] private Image m_imgMusicOff = null;
	[SerializeField] private Image m_imgNotifOn = null;
	[SerializeField] private Sprite[] m_sprCredits = null;
	[SerializeField] private Image m_imgCredits = null;

	/// <summary>
	/// Expected gaps in seconds between seven consecutive key presses; each gap is accepted within
	/// 50% to 150% of its value.
	/// </summary>
	private readonly static float[] m_fValidDelayArray =
		new float[] {0.5f, 0.15f, 0.15f, 0.3f, 0.6f, 0.3f};
	/// <summary>
	/// Ring buffer of key-press times, one slot longer than the gap table, so that it holds the
	/// seven presses bounding the six gaps.
	/// </summary>
	private float[] m_fLastInputsTime;
	/// <summary>
	/// Slot for the next press; after each write it points at the oldest stored press.
	/// </summary>
	private int m_nLastInputIdx = 0;
	private bool m_bAreCreditsShowed = false;
	private int m_nCreditSpriteIdx = 0;

	public override void Init ()
	{
		// The click handlers store volumes only as 0 or 1, so anything above 0.5 counts as on.
		SetSfxValue(m_pGame.save.m_fVolSfx > 0.5f);
		SetMusicValue(m_pGame.save.m_fVolMusic > 0.5f);
		SetNotificationsValue(m_pGame.save.m_bNotifications);
		m_txtUserId.text = SelreniaTools.GetBuildInfos ();

		// Hide "Language" section if no other language available
		if( m_goLanguageSection != null )
		{
			// The section is destroyed rather than hidden when the context forbids switching or
			// only one language exists.
			if( (!m_pGame.context.bCanChangeLanguage)
			 || (m_pGame.langManager.nLanguageCount <= 1) )
				Destroy( m_goLanguageSection );
		}

		// Register Facebook callback
		m_btnFacebook.SetRefreshCallback(OnFacebookLoginChanged);
	}

	public void OnClickBack()
	{
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
		m_pGame.curtains.Close(CurtainsTransition.TargetScene.Menu, delegate() {
            m_pGame.ChangeState( GameState.StateType.MAIN_MENU );
		});
	}

    public void OnMusicClick()
	{
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );

		// A stored volume below 0.5 means music is off now, so the click turns it on (1) and
		// otherwise off (0).
		bool bNextOn = (m_pGame.save.m_fVolMusic < 0.5f);
		m_pGame.save.m_fVolMusic = bNextOn ? 1f : 0f;
		m_pGame.sound.SetVolumeAMB( m_pGame.save.m_fVolMusic );
		m_pGame.Save(GameSave.Context.OnMusicClick);

		SetMusicValue( bNextOn );
	}

	public void OnSfxClick()
	{
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );

		bool bNextOn = (m_pGame.save.m_fVolSfx < 0.5f);
		m_pGame.save.m_fVolSfx = bNextOn ? 1f : 0f;
		m_pGame.sound.SetVolumeSFX( m_pGame.save.m_fVolSfx );
		m_pGame.Save(GameSave.Context.OnSfxClick);

		SetSfxValue( bNextOn );
	}
	
	public void OnNotifClick()
	{
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );

		bool bNextOn = !m_pGame.save.m_bNotifications;
		m_pGame.save.m_bNotifications = bNextOn;
		// Turning notifications on registers with the notification manager; turning them off
		// cancels all pending ones.
		if (bNextOn)
		{
			m_pGame.notifManager.Register();
		}
		else
		{
			m_pGame.notifManager.CancelAll();
		}
		m_pGame.tracking.EventButtonClicked( TrackingManager.ClickElement.Settings, bNextOn? TrackingManager.ClickButton.NotificationsOn : TrackingManager.ClickButton.NotificationsOff );
		m_pGame.Save(GameSave.Context.OnNotifClick);

		SetNotificationsValue( bNextOn );
	}

    public void OnCreditsClick()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        OpenPopup<GameMenu>(GameEnums.MenuPrefab.Credits);
    }

    public void OnLegalInformation()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
		StartCoroutine(OpenZenlevelLegalURLRoutine("imprint-mobile"));
    }

    public void OnPrivacyPolicy()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
		StartCoroutine(OpenZenlevelLegalURLRoutine("privacy-policy-mobile"));
    }

    public void OnSupportButtonClicked()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
		StartCoroutine(OpenSupportURL());
    }

	public void OnFaqButtonClicked()
	{
		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
		StartCoroutine(OpenFaqURL());
	}

    public void OnRenameProfileButtonClicked()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        m_pGame.context.currentMenu.OpenPopup<GameMenu>(GameEnums.MenuPrefab.RenameProfilePopup);
    }

	public void OnColorProfileSelectionButtonClicked()
	{
		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

		m_pGame.context.currentMenu.OpenPopup<GameMenu>(GameEnums.MenuPrefab.ColorProfileSelectionPopup);
	}
	
    protected override void Start()
    {
        // The footer menu is hidden while the game is in the core loop state.
        m_bShowFootMenu = !m_pGame.state.IsInState( GameState.StateType.CORELOOP );
		
        base.Start();

        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu);

		// Seven slots for six gaps, per m_fValidDelayArray.
		m_fLastInputsTime = new float[m_fValidDelayArray.Length+1];
		m_nLastInputIdx = 0;
		m_imgCredits.gameObject.SetActive(false);
    }
	
	protected override void OnDestroy ()
	{
		base.OnDestroy();

		m_txtUserId = null;
		m_goLanguageSection = null;
		m_fLastInputsTime = null;
	}

	private void OnFacebookLoginChanged()
	{
		// Active exactly when logged in, so the overlay covers the Facebook controls in that case.
		m_rtFacebookDisabled.gameObject.SetActive(m_pGame.IsLoggedInWithFacebook());
	}

    [System.Serializable]
    public enum ButtonType
    {
        None,
        SFX,
        Music,
        Notification
    }

    /// <summary>
    /// The "off" image is shown when the setting is off, hence the negation; SetNotificationsValue
    /// uses an "on" image instead.
    /// </summary>
    private void SetSfxValue(bool bOn)
    {
        m_imgSfxOff.gameObject.SetActive( !bOn );
    }

    private void SetMusicValue(bool bOn)
    {
        m_imgMusicOff.gameObject.SetActive( !bOn );
    }

	private void SetNotificationsValue(bool bOn)
	{
		m_imgNotifOn.gameObject.SetActive( bOn );
	}

	private IEnumerator OpenZenlevelLegalURLRoutine(string sPage)
	{
		yield return null; // to avoid closing the app immediately
		SelreniaTools.OpenZenlevelLegalURL (sPage);
	}

    private IEnumerator OpenSupportURL()
	{
		yield return null; // to avoid closing the app immediately

		// Device strings are URL-escaped; the numbers are appended as they are.
		string sUrl = "http://www.game-support.example/support/?"
			+ "projectId="	+ "YOUR_PROJECT_ID"
			+ "&languageCode=" + m_pGame.langManager.currentLanguage.m_sLanguageCulture
			+ "&userId=" + m_pGame.network.nUserId
			+ "&pu=" + (m_pGame.network.bPayingUser? 1 : 0)
			+ "&appVersion=" + lwVersion.GetVersionNumber()
			+ "&devicePlatform=" + WWW.EscapeURL(Application.platform.ToString())
			+ "&deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel)
			+ "&operatingSystem=" + WWW.EscapeURL(SystemInfo.operatingSystem)
			+ "&processorType=" + WWW.EscapeURL(SystemInfo.processorType)
			+ "&sysMemSize=" + SystemInfo.systemMemorySize
			+ "&gpuName=" + WWW.EscapeURL(SystemInfo.graphicsDeviceName)
			+ "&gpuMemSize=" + SystemInfo.graphicsMemorySize
			;

		Application.OpenURL(sUrl);
	}

	private IEnumerator OpenFaqURL()
	{
		yield return null; // to avoid closing the app immediately
		Application.OpenURL("http://www.game-support.example/faq/");
	}

	protected override void Update()
	{
		base.Update();
		if( Input.anyKeyDown )
		{
			// Hide credits on any input
			if( m_bAreCreditsShowed )
			{
				// While credits are showing, the next key only hides them, is not recorded in the
				// timing buffer, and advances to the next credit sprite, wrapping at the array
				// length.
				m_imgCredits.sprite = null;
				m_imgCredits.gameObject.SetActive(false);
				m_nCreditSpriteIdx = (m_nCreditSpriteIdx+1)%m_sprCredits.Length;
				m_bAreCreditsShowed = false;
			}
			// Show credits on valid input sequence
			else
			{
				// Records this press and then moves the index on, so it now points at the oldest
				// of the seven stored times.
				m_fLastInputsTime[m_nLastInputIdx] = Time.time;
				m_nLastInputIdx = (m_nLastInputIdx+1)%m_fLastInputsTime.Length;
				float fDelay;
				float fMinDelay;
				float fMaxDelay;
				bool bInputOk = true;
				// Walks the gaps from oldest to newest. For example, gap 0 must fall between 0.25
				// and 0.75 seconds and gap 1 between 0.075 and 0.225; any gap outside its range
				// rejects the sequence.
				for( int i = 0 ; i < m_fLastInputsTime.Length-1 ; i++ )
				{
					int j = (m_nLastInputIdx+i  )%m_fLastInputsTime.Length;
					int k = (m_nLastInputIdx+i+1)%m_fLastInputsTime.Length;
					fDelay = m_fLastInputsTime[k]-m_fLastInputsTime[j];
					fMinDelay = m_fValidDelayArray[i]*0.5f;
					fMaxDelay = m_fValidDelayArray[i]*1.5f;
					if( (fDelay < fMinDelay)
					 || (fDelay > fMaxDelay) )
					{
						bInputOk = false;
					}
				}
				if( bInputOk )
				{
					m_bAreCreditsShowed = true;
					m_imgCredits.sprite = m_sprCredits[m_nCreditSpriteIdx];
					m_imgCredits.gameObject.SetActive(true);
					m_imgCredits.SetNativeSize();
					// Centres the overlay at world origin and draws it at twice the sprite's
					// native size.
					m_imgCredits.transform.position = Vector3.zero;
					m_imgCredits.transform.localScale = Vector3.one*2f;
				}
			}
		}
	}
}
