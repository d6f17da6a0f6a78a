/*
 * Runs the top bar that holds the currency counters, skill gauge and player name, and keeps it
 * alive across scenes. Visibility follows the current menu's m_bShowHeadMenu through Refresh and
 * Enable, and PlayState picks one of four Animator clips while skipping repeats. The displayed
 * name is rebuilt when social or network events report a login, logout, name or detail change,
 * falling back to a guest name when none resolves. Two buttons open the profile popup on the stats
 * or perks tab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Gere le HeadMenu
/// </summary>
public class HeadMenu : MonoBehaviour
{
    //-------------------------------------------------------------------------
    // PUBLIC & SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    public enum AnimState
    {
        Show = 0,
        Hide,
        Idle, 
        Hiden,
        /// <summary>
        /// Count is not a clip; m_eState holds it to mean nothing has been played, so the next
        /// PlayState always plays.
        /// </summary>
        Count
    }
    //-------------------------------------------------------------------------
    // PRIVATE & SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    [SerializeField] Animator                   m_animator;
    [SerializeField] Canvas					    m_canvas;
    [SerializeField] CanvasGroup                m_canvasGroup;

    [SerializeField] CurrencyCounter            m_hardCurrencyCounter;
    [SerializeField] CurrencyCounter            m_softCurrencySystem;
    [SerializeField] TicketCounter              m_ticketCounter;
    [SerializeField] ShuffleCounter             m_shuffleCurrencyCounter;
    [SerializeField] SkillGauge                 m_skillGauge;

    [SerializeField] TextMeshProUGUI            m_playerName;
    [SerializeField] Button                     m_statsButton;
    [SerializeField] Button                     m_skillRanksButton;

    /// <summary>
    /// Last name passed to UpdateName, compared to skip redundant label updates.
    /// </summary>
    string                                      m_sCurrentName;

    /// <summary>
    /// Starts at Count and returns to Count when the bar is disabled, so after re-enabling, a
    /// request for the previous state replays its clip.
    /// </summary>
    AnimState                                   m_eState        = AnimState.Count;

    //-------------------------------------------------------------------------
    // ACCESSOR
    //-------------------------------------------------------------------------
    public CurrencyCounter hardCurrencyCounter => m_hardCurrencyCounter;
    public CurrencyCounter softCurrencyCounter => m_softCurrencySystem;
    public TicketCounter ticketCounter => m_ticketCounter;
    public ShuffleCounter shuffleCurrencyCounter => m_shuffleCurrencyCounter;
    public SkillGauge skillGauge => m_skillGauge;

    //-------------------------------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------------------------------
    public void Reset()
    {
        // Only the skill gauge is reset; the counters and the name stay as they are.
        if( m_skillGauge != null )
            m_skillGauge.Reset();
    }
    //-------------------------------------------------------------------------
    public void Enable( bool bEnable )
    {
        // Disabling forgets the played state; enabling also refreshes the name.
        if( !bEnable )
            m_eState = AnimState.Count;

        gameObject.SetActive( bEnable );
        if( bEnable )
            RefreshName();
    }
    //-------------------------------------------------------------------------
    public void SetInteractable( bool bInteractable )
    {
        if( m_canvasGroup != null )
        {
            m_canvasGroup.interactable = bInteractable;
            m_canvasGroup.blocksRaycasts = bInteractable;
        }

        // The hard currency add button follows the same flag, so it cannot be pressed while the
        // bar is locked.
        if( m_hardCurrencyCounter != null )
            m_hardCurrencyCounter.EnableAddButton( bInteractable );
    }
    //-------------------------------------------------------------------------
    public bool IsEnabled()
    {
        return gameObject.activeSelf;
    }
    //-------------------------------------------------------------------------
    public void Refresh( GameMenu parentMenu = null )
    {
        // A given parent menu decides visibility; otherwise the current menu does, and with no
        // current menu the bar is hidden.
        if( parentMenu != null )
            Enable( parentMenu.m_bShowHeadMenu );
        else
        {
            GameMenu            currentMenu = GameSingleton.instance.context.currentMenu;
            Enable( currentMenu != null && currentMenu.m_bShowHeadMenu );
        }
    }
    //-------------------------------------------------------------------------
    public void PlayState( AnimState eState )
    {
        // Ignored while the bar is inactive, and a state equal to the last one played does
        // nothing, e.g. two PlayState(Show) calls play HeadMenu_Show once.
        if( !IsEnabled() )
            return;

        if( m_eState != eState )
        {
            m_eState = eState;
            switch( eState )
            {
                case AnimState.Show:    m_animator.Play( "HeadMenu_Show" );     break;
                case AnimState.Hide:    m_animator.Play( "HeadMenu_Hide" );     break;
                case AnimState.Idle:    m_animator.Play( "HeadMenu_Idle" );     break;
                case AnimState.Hiden:   m_animator.Play( "HeadMenu_Hiden" );    break;
            }
        }
    }

    //-------------------------------------------------------------------------
    // PRIVATE METHODS
    //-------------------------------------------------------------------------
    void RefreshName()
    {
        GameSingleton       pGame       = GameSingleton.instance;
        // The ?? falls back to the saved name only when the social name is null; an empty social
        // name is passed on as is.
        string              sUserName   = pGame.social.sUserName ?? pGame.save.m_sUserName;

        UpdateName( sUserName );
    }
    //-------------------------------------------------------------------------
    void UpdateName( string sUserName )
    {
        // An empty name always goes through, so a logout reapplies the guest fallback even when
        // the stored name was already empty.
        if( m_sCurrentName != sUserName || sUserName == string.Empty )
        {
            m_sCurrentName = sUserName;
            string sDisplayedName = SelreniaTools.GetFirstNameDisplay(sUserName);
            // When no display name results, a non-negative network user id gives a per-id guest
            // name and a negative id gives the fixed GUEST_NAME constant.
            if( string.IsNullOrEmpty(sDisplayedName) )
            {
                int nID = GameSingleton.instance.network.nUserId;
                sDisplayedName = nID >= 0 ? SelreniaTools.GetGuestName( nID ) : GameConstants.GUEST_NAME;
            }
            m_playerName.text = sDisplayedName;
        }
    }
    //-------------------------------------------------------------------------
    void OnSocialEvent( SocialManager.SocialEvent eEvent, object oParams )
    {
        switch( eEvent )
        {
            case SocialManager.SocialEvent.Logout:
                // Logout passes an empty name, which goes through the guest-name fallback.
                UpdateName( string.Empty );
                break;

            case SocialManager.SocialEvent.GetInfos:
                RefreshName();
                break;
        }
    }
    //-------------------------------------------------------------------------
    void OnNetworkEvent( NetworkManager.NetMessage message )
    {
        switch( message.eMethod )
        {
            case NetworkManager.RequestMethod.UserLogin:
            case NetworkManager.RequestMethod.UserSetFacebook:
            case NetworkManager.RequestMethod.UserGetDetails:
                {
                    // Login, Facebook and detail requests refresh the name only when they succeed;
                    // a name change refreshes it whatever the result.
                    if( !message.HasError() )
                        RefreshName();
                    break;
                }
            case NetworkManager.RequestMethod.UserSetName:
                {
                    RefreshName();
                    break;
                }
        }
    }
    //-------------------------------------------------------------------------
    void OnProfileMenuRequested( ProfileMenu.Tab tab )
    {
        GameMenu    currentMenu = GameSingleton.instance.context.currentMenu;
        GameSingleton.instance.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
        // Opens the profile popup only when a menu is current and no ProfileMenu popup is already
        // open, applying the tab in the creation callback; the sound plays even when nothing
        // opens.
        if( currentMenu != null && currentMenu.GetPopup<ProfileMenu>() == null )
            currentMenu.OpenPopup( GameEnums.MenuPrefab.ProfileMenu, delegate ( ProfileMenu profileMenu )
            {
                profileMenu.Init( tab );
            }, "Popup" );
    }
    //-------------------------------------------------------------------------
    void Awake()
    {
        DontDestroyOnLoad( gameObject );

        // Buttons
        m_statsButton.onClick.AddListener( lwCurry.Bind<ProfileMenu.Tab>( OnProfileMenuRequested, ProfileMenu.Tab.Stats ).Invoke );
        m_skillRanksButton.onClick.AddListener( lwCurry.Bind<ProfileMenu.Tab>( OnProfileMenuRequested, ProfileMenu.Tab.Perks ).Invoke );

        // Awake runs only on an active object, so IsEnabled passes here, the Hiden clip plays and
        // Hiden becomes the recorded state.
        PlayState( AnimState.Hiden );
        GameSingleton.instance.social.AddCallback( OnSocialEvent );
        // Later name changes arrive through the social and network callbacks registered here; the
        // RefreshName below covers a name already known.
        GameSingleton.instance.network.AddResultCallback( OnNetworkEvent );
        RefreshName();
    }
    //-------------------------------------------------------------------------
    void Start()
    {
        // Points the canvas at the game's main camera, then hides the bar until Enable(true) is
        // called.
        m_canvas.worldCamera = GameSingleton.instance.mainCamera;
        gameObject.SetActive( false );
    }
    //-------------------------------------------------------------------------
    void OnDestroy()
    {
        // Unregisters from social events when the singleton and its social manager still exist.
        if( GameSingleton.IsInstanceValid() )
        {
            GameSingleton       pGame   = GameSingleton.instance;

            if( pGame.social != null )
                pGame.social.RemoveCallback( OnSocialEvent );
        }
    }
}
