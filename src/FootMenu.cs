/*
 * Drives the bottom navigation bar shared across menus. A toggle group selects one of five
 * sections, and each OnX handler locks the current menu, lets registered listeners react, then
 * closes the curtains and switches game state. Badges for collection, quests and multi are
 * refreshed from game managers, and special-offer badges are pushed into the bar's Animator as
 * bools, with the temporary-hide flag reapplied after each change. Awake wires the callbacks and
 * badge prefabs and Start hides the bar, so it stays hidden until Enable(true) sets toggle
 * interactivity and replays the selected-button animation.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gere le MenuFoot
/// </summary>
public class FootMenu : MonoBehaviour
{
    //-------------------------------------------------------------------------
    // PUBLIC & SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    public delegate void OnButtonPushed( ToggleType eType );
    /// <summary>
    /// Values double as indices into m_toggleArray, so the array must list toggles in this order;
    /// Count is the loop bound, not a real section.
    /// </summary>
    public enum ToggleType
    {
        Shop = 0,
        Collection,
        Home,
        Quests,
        Multi,
        Count
    }

    //-------------------------------------------------------------------------
    // PRIVATE & SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    static readonly int                             IMMEDIATELY_SELECTED_TRIGGER = Animator.StringToHash( "OnImmediatelySelected" );

    /// <summary>
    /// Reports selection changes to OnToggleChanged, registered in Awake and removed in OnDestroy;
    /// its Active() toggle is the one Enable re-animates.
    /// </summary>
    [SerializeField] lwToggleGroupWithListener      m_toggleGroup;
    [SerializeField] Canvas                         m_canvas;
    /// <summary>
    /// Every OnX handler reads its interactable flag after the listeners run, so a listener that
    /// clears it through SetInteractable stops the curtain transition.
    /// </summary>
    [SerializeField] CanvasGroup                    m_canvasGroup;
    
    // Notifications (New card / upgrade card)
    [SerializeField] GameObject                     m_goCollectionNewNotif;
    /// <summary>
    /// Upgrade badge, shown alongside the new-card badge when both apply; its text holds the number
    /// of upgradable cards.
    /// </summary>
    [SerializeField] GameObject                     m_goCollectionUpgradeNotif;
    [SerializeField] TMPro.TextMeshProUGUI          m_txtCollectionUpgradeNotif;
    
    // Register the notification of pending quests rewards
    [SerializeField] GameObject                     m_goQuestsNotification;

    // Register the notification of pending daily rewards
    [SerializeField] GameObject                     m_goMultiNotification;

    // Positions of buttons
    [SerializeField] RectTransform                  m_rtCollectionButton;
    [SerializeField] RectTransform                  m_rtQuestsButton;
    [SerializeField] RectTransform                  m_rtHomeButton;
    [SerializeField] RectTransform                  m_rtMultiButton;
    
    /// <summary>
    /// Indexed by (int)ToggleType, e.g. togHome reads element 2 and togShop element 0, so five
    /// entries are needed to cover Shop through Multi.
    /// </summary>
    [SerializeField]Toggle[]                        m_toggleArray;

    Animator                                        m_animator;
    /// <summary>
    /// Remembered so EnableSpecialOffer and UpdateShopAdNotification can reassert the hide state on
    /// the Animator after they change offer bools.
    /// </summary>
    bool                                            m_bTemporaryHideSpecialOffer;
    bool                                            m_bShowSpecialOfferBundle;
    /// <summary>
    /// ShopAd offer state written by EnableSpecialOffer; bShowsSpecialOffer exposes only the Bundle
    /// flag above.
    /// </summary>
    bool                                            m_bShowSpecialOfferAd;

    // Callbacks for events
    OnButtonPushed                                  m_onButtonPushedCallback;


    //-------------------------------------------------------------------------
    // ACCESSOR
    //-------------------------------------------------------------------------
    public bool bShowsSpecialOffer => m_bShowSpecialOfferBundle;
    public Toggle togHome => m_toggleArray[ (int)ToggleType.Home ];
    public Toggle togShop => m_toggleArray[ (int)ToggleType.Shop ];

    public RectTransform rtCollectionButton => m_rtCollectionButton;
    public RectTransform rtQuestsButton => m_rtQuestsButton;
    public RectTransform rtMultiButton => m_rtMultiButton;
    public RectTransform rtHomeButton => m_rtHomeButton;

    //-------------------------------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------------------------------
    public void UpdateCollectionNotifications()
    {
        // Both badges stay hidden until the tutorial unlocks the collection; once unlocked, each
        // shows when its counter on the card manager is above zero.
        GameSingleton      sGame    = GameSingleton.instance;
        CardManager        cardManager = sGame.cardManager;
        bool               bUnlocked = sGame.tutoManager.bIsCollectionUnlocked;
        bool               bDisplayNew = bUnlocked && cardManager.nNewCardNotif > 0;
        bool               bDisplayUpgrade = bUnlocked && cardManager.nCardUpgradeNotif > 0;

        m_goCollectionNewNotif.SetActive( bDisplayNew );
        // The Animator gets the same new-card flag as the badge object, keeping its animation
        // state in step with the badge's visibility.
        m_animator.SetAnimParamBool( "CollectionNewCard", bDisplayNew );

        // On peut avoir a la fois des cartes nouvelles et des cartes upgradables, donc pas de if/else
        if( bDisplayUpgrade )
        {
            m_goCollectionUpgradeNotif.SetActive( true );
            // For example, three upgradable cards give the badge the text "3".
            m_txtCollectionUpgradeNotif.text = cardManager.nCardUpgradeNotif.ToString();
        }
        else
            m_goCollectionUpgradeNotif.SetActive( false );
    }

    //-------------------------------------------------------------------------
    public void UpdateQuestsNotification()
    {
        // Does nothing when the game singleton is not available.
        if( !GameSingleton.IsInstanceValid() )
            return;

        GameSingleton      sGame    = GameSingleton.instance;
        // The badge needs both the quests unlock and at least one pending quest reward.
        m_goQuestsNotification.SetActive( sGame.tutoManager.bQuestsUnlocked && sGame.objectives.HasPendingRewards( ObjectiveManager.ObjectiveCategory.Quest ) );
    }

    //-------------------------------------------------------------------------
    public void UpdateMultiNotification()
    {
        // The multi badge reference is optional; without it the update is skipped, and Awake makes
        // the same check before adding its prefab.
        if( m_goMultiNotification == null )
            return;

        GameSingleton      sGame    = GameSingleton.instance;
        // Shown only when multi is unlocked and daily rewards are waiting.
        m_goMultiNotification.SetActive( sGame.tutoManager.IsMultiUnlocked() && sGame.dailyRewardManager.HasDailyRewards() );
    }
    //-------------------------------------------------------------------------
    public void AddOnButtonPushedCallback( OnButtonPushed cbk )
    {
        // Delegate combination keeps earlier listeners; adding the same handler twice makes it run
        // twice, and each RemoveOnButtonPushedCallback call takes one instance off.
        m_onButtonPushedCallback += cbk;
    }
    //-------------------------------------------------------------------------
    public void RemoveOnButtonPushedCallback( OnButtonPushed cbk )
    {
        m_onButtonPushedCallback -= cbk;
    }
    //-------------------------------------------------------------------------
    public void EnableSpecialOffer( ShopManager.SpecialOfferType eType, bool bEnabled )
    {
        // The parameter name is built from the enum name, so Bundle sets "HasSpecialOfferBundle"
        // and Sale sets "HasSpecialOfferSale".
        m_animator.SetBool( "HasSpecialOffer" + eType, bEnabled );
        // Only Bundle and ShopAd are mirrored into fields; other offer types live on the Animator
        // alone.
        if( eType == ShopManager.SpecialOfferType.Bundle )
            m_bShowSpecialOfferBundle = bEnabled;
        if( eType == ShopManager.SpecialOfferType.ShopAd )
            m_bShowSpecialOfferAd = bEnabled;
        // Reapplies the stored hide flag so that turning an offer on does not override a hide
        // requested through TemporaryHideSpecialOffer.
        m_animator.SetBool( "TemporaryHideSpecialOffer", m_bTemporaryHideSpecialOffer );
    }
    //-------------------------------------------------------------------------
    public void TemporaryHideSpecialOffer( bool bHide )
    {
        // Both the Animator and the field change, so later offer updates keep the hide in effect
        // until this is called with false.
        m_animator.SetBool( "TemporaryHideSpecialOffer", bHide );
        m_bTemporaryHideSpecialOffer = bHide;
    }
    //-------------------------------------------------------------------------
    public void SetSpecialOfferCount( int nSpecialOfferCount )
    {
    }
    //-------------------------------------------------------------------------
    public void ManualClick( ToggleType eType )
    {
        // Turns the section's toggle on by index, giving the toggle the same state a tap produces;
        // the index follows ToggleType order in m_toggleArray.
        m_toggleArray[ (int)eType ].isOn = true;
    }
    //-------------------------------------------------------------------------
    public void OnHome()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        GameMenu            pCurrent= pGame.context.currentMenu;
        // A press does nothing when no menu is current or when the target menu (LaunchMenu for
        // Home) is already showing, so repeated taps do not restart the transition.
        if( pCurrent == null || pCurrent is LaunchMenu )
            return;

        // The current menu is locked before the listeners run, so it takes no further input while
        // the transition is decided.
        pCurrent.canvasGroup.interactable = false;
        
        // Listeners hear about the press before the interactable check below, so one of them can
        // cancel the switch by turning off this bar's canvas group.
        if( m_onButtonPushedCallback != null )
            m_onButtonPushedCallback( ToggleType.Home );

        if( !m_canvasGroup.interactable )
            return;

        pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
        // The state change happens in the callback passed to Close, after the swipe close
        // finishes; collection badges are refreshed first so the bar shows current counts.
        pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, delegate
        {
            UpdateCollectionNotifications();
            pGame.ChangeState( GameState.StateType.LAUNCH );
        }, false, 0, CurtainsTransition.AnimType.Swipe );
    }
    //-------------------------------------------------------------------------
    public void OnCollection()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        GameMenu            pCurrent= pGame.context.currentMenu;
        // Same flow as OnHome, with CardCollectionMenu as the menu that makes a press a no-op and
        // COLLECTION as the target state.
        if( pCurrent == null || pCurrent is CardCollectionMenu )
            return;

        pCurrent.canvasGroup.interactable = false;

        if( m_onButtonPushedCallback != null )
            m_onButtonPushedCallback( ToggleType.Collection );

        if( !m_canvasGroup.interactable )
            return;

        pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
        pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, delegate
        {
            UpdateCollectionNotifications();
            pGame.ChangeState( GameState.StateType.COLLECTION );
        }, false, 0, CurtainsTransition.AnimType.Swipe );
    }
    //-------------------------------------------------------------------------
    public void OnShop()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        GameMenu            pCurrent= pGame.context.currentMenu;
        // Same flow as OnHome, with ShopMenu as the menu that makes a press a no-op and SHOP as
        // the target state.
        if( pCurrent == null || pCurrent is ShopMenu )
            return;

        pCurrent.canvasGroup.interactable = false;

        if( m_onButtonPushedCallback != null )
            m_onButtonPushedCallback( ToggleType.Shop );

        if( !m_canvasGroup.interactable )
            return;

        pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
        pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, delegate
        {
            UpdateCollectionNotifications();
            pGame.ChangeState( GameState.StateType.SHOP );
        }, false, 0, CurtainsTransition.AnimType.Swipe );
    }
    //-------------------------------------------------------------------------
    public void OnQuests()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        GameMenu            pCurrent= pGame.context.currentMenu;
        // Same flow as OnHome, with ObjectivesMenu as the menu that makes a press a no-op and
        // QUESTS as the target state.
        if( pCurrent == null || pCurrent is ObjectivesMenu )
            return;

        pCurrent.canvasGroup.interactable = false;

        if( m_onButtonPushedCallback != null )
            m_onButtonPushedCallback( ToggleType.Quests );

        if( !m_canvasGroup.interactable )
            return;

        pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );
        pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, delegate
        {
            UpdateCollectionNotifications();
            pGame.ChangeState( GameState.StateType.QUESTS );
        }, false, 0, CurtainsTransition.AnimType.Swipe );
    }
    //-------------------------------------------------------------------------
    public void OnMulti()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        GameMenu            pCurrent= pGame.context.currentMenu;
        // Same guard with TreasureHuntMenu, but here the press sound plays before the listeners
        // run, so it plays even when a listener cancels; the close callback switches to
        // TREASUREHUNT without refreshing collection badges.
        if( pCurrent == null || pCurrent is TreasureHuntMenu )
            return;

        pCurrent.canvasGroup.interactable = false;

        pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn );

        if( m_onButtonPushedCallback != null )
            m_onButtonPushedCallback( ToggleType.Multi );

        if( !m_canvasGroup.interactable )
            return;

        pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, delegate
        {
            pGame.ChangeState( GameState.StateType.TREASUREHUNT );
        }, false, 0, CurtainsTransition.AnimType.Swipe );
    }
    //-------------------------------------------------------------------------
    public void SetInteractable( bool bEnable )
    {
        // Both flags change together, so a disabled bar neither reacts to taps nor blocks raycasts
        // meant for what lies beneath; with no canvas group nothing changes.
        if( m_canvasGroup != null )
        {
            m_canvasGroup.interactable = bEnable;
            m_canvasGroup.blocksRaycasts = bEnable;
        }
    }
    //-------------------------------------------------------------------------
    public void Enable( bool bEnable )
    {
        // Already active and asked to enable: the toggles are reconfigured but bForceRefresh turns
        // false, so the selected button is not re-animated. Already inactive and asked to disable:
        // immediate return. Any real change flips the GameObject.
        bool bForceRefresh = true;
        if( gameObject.activeSelf == bEnable )
        {
            if( !bEnable )
                return;
            bForceRefresh = false;
        }
        else
        {
            gameObject.SetActive( bEnable );
        }

        if( bEnable )
        {
            GameSingleton       sGame   = GameSingleton.instance;

            // Have to setup the toggle group with tuto
            bool            bCollec         = true;
            bool            bShop           = true;
            bool            bQuests         = true;
            bool            bMulti          = true;
            TutoManager     tuto            = GameSingleton.instance.tutoManager;
            // During the tutorial a toggle is enabled when its local flag or its unlock state is
            // true, and Home always is; as the four flags are set true above, every toggle passes
            // while they stay so.
            if( tuto.bTutoOn )
            {
                for( int ii = 0; ii < (int)ToggleType.Count; ++ii )
                {
                    bool       bEnableToggle    = false;
                    switch( (ToggleType)ii )
                    {
                        case ToggleType.Home:           bEnableToggle = true;   break;
                        // Collection also refreshes its badges here, since they depend on the same
                        // unlock state.
                        case ToggleType.Collection:     bEnableToggle = bCollec || tuto.bIsCollectionUnlocked;      UpdateCollectionNotifications();   break;
                        case ToggleType.Shop:           bEnableToggle = bShop   || tuto.bShuffleUnlocked;           break;
                        case ToggleType.Quests:         bEnableToggle = bQuests || tuto.bQuestsUnlocked;            break;
                        case ToggleType.Multi:          bEnableToggle = bMulti  || sGame.tutoManager.IsMultiUnlocked();     break;
                    }
                    m_toggleArray[ii].interactable = bEnableToggle;
                    // An enabled toggle drops any pending disabled trigger so it does not fall
                    // back to the disabled look; ActivateTriggerOnToggle clears the other triggers
                    // before firing disabled.
                    if( bEnableToggle )
                        m_toggleArray[ii].GetComponent<Animator>().ResetTrigger( m_toggleArray[ii].animationTriggers.disabledTrigger );
                    else
                        ActivateTriggerOnToggle( m_toggleArray[ii], m_toggleArray[ii].animationTriggers.disabledTrigger );
                }
            }
            else
            {
                // Outside the tutorial every toggle is enabled and its disabled trigger cleared.
                for( int ii = 0; ii < (int)ToggleType.Count; ++ii )
                {
                    m_toggleArray[ii].interactable = true;
                    m_toggleArray[ii].GetComponent<Animator>().ResetTrigger( m_toggleArray[ii].animationTriggers.disabledTrigger );
                }
            }

            // Force current button Selection
            if( bForceRefresh )
            {
                // Only when the bar was just shown: the active toggle drops any pending normal
                // trigger and jumps to the selected look through IMMEDIATELY_SELECTED_TRIGGER,
                // which OnToggleChanged later reads to skip the pressed animation.
                Toggle      current = m_toggleGroup.Active();
                if( current != null )
                {
                    Animator anim = current.GetComponent<Animator>();
                    anim.ResetTrigger( current.animationTriggers.normalTrigger );
                    anim.SetTrigger( IMMEDIATELY_SELECTED_TRIGGER );
                }
                // The quest badge is refreshed only on this fresh-show path.
                UpdateQuestsNotification();
            }
        }
    }
    //-------------------------------------------------------------------------
    void UpdateShopNotification()
    {
        // Looks for a running item-sales online event and turns the Sale offer on when one is
        // found; nothing here turns it off again.
        OnlineEventManager.EventData eventData = GameSingleton.instance.onlineEvents.SearchFirstRunning( OnlineEventManager.EventType.ItemSales );

        if( eventData != null )
            EnableSpecialOffer( ShopManager.SpecialOfferType.Sale, true );
    }


    //-------------------------------------------------------------------------
    // PRIVATE METHODS
    //-------------------------------------------------------------------------
    void Awake()
    {
        GameSingleton       pGame       = GameSingleton.instance;
        // Keeps the bar alive across scene loads, so one instance serves every menu.
        DontDestroyOnLoad( gameObject );

        // Init Toggle Callbacks
        m_toggleGroup.AddCallback( OnToggleChanged );
        // Each online event notification reruns the sale check through OnEventRecieved.
        pGame.onlineEvents.AddCallback( OnEventRecieved );

        // Add Notifications on menus
        GameObject      prefab              = lwAssetHolder.GetArrayAssetElement<GameObject>( "MenuMisc", 3 );

        // One instance of the shared badge prefab is parented under each badge root, so it shows
        // and hides with that root; the multi root gets one only when it is assigned.
        GameObject      instance            = Instantiate( prefab );
        lwTools.SetParent( instance.transform, m_goCollectionNewNotif.transform, Vector2.zero, Vector3.one );

        instance = Instantiate( prefab );
        lwTools.SetParent( instance.transform, m_goQuestsNotification.transform, Vector2.zero, Vector3.one );

        if( m_goMultiNotification != null )
        {
            instance = Instantiate( prefab );
            lwTools.SetParent( instance.transform, m_goMultiNotification.transform, Vector2.zero, Vector3.one );
        }
        
        // The animator is fetched before the notification updates, which reach m_animator.
        m_animator = GetComponent<Animator>();

        UpdateShopNotification();
        UpdateCollectionNotifications();
        UpdateQuestsNotification();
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
        // Detaches from the toggle group and online events and drops every button listener; the
        // singleton check avoids touching a game instance that is already gone.
        if( m_toggleGroup != null )
            m_toggleGroup.RemoveCallback( OnToggleChanged );

        m_onButtonPushedCallback = null;

        if( GameSingleton.IsInstanceValid() && GameSingleton.instance.onlineEvents != null )
            GameSingleton.instance.onlineEvents.RemoveCallback( OnEventRecieved );
    }
    //-------------------------------------------------------------------------
    void OnEventRecieved( OnlineEventManager.EventData eventData )
    {
        UpdateShopNotification();
    }
    //-------------------------------------------------------------------------
    void OnToggleChanged( Toggle previousToggleSelected, Toggle currentToggleSelected )
    {
        if( previousToggleSelected != null )
        {
            // The old toggle returns to its normal animation, and the curtains get the swipe
            // direction: bGoingLeft is true when the old toggle sits at a smaller world x than the
            // new one.
            ActivateTriggerOnToggle( previousToggleSelected, previousToggleSelected.animationTriggers.normalTrigger );

            // Info to know the order between collection, quests & shop
            // Do not refresh when changing menu from main or on start (previous toggle is null)
            bool    bGoingLeft = previousToggleSelected.transform.position.x < currentToggleSelected.transform.position.x;
            GameSingleton.instance.curtains.PrepareSwipe( bGoingLeft, true, 0.05f );
        }

        // Reads the trigger set by Enable's forced refresh; while it is still set, the pressed
        // animation is skipped so the button does not replay it.
        bool bIsAlreadyPressed = currentToggleSelected.GetComponent<Animator>().GetBool( IMMEDIATELY_SELECTED_TRIGGER );
        if( !bIsAlreadyPressed )
        {
            ActivateTriggerOnToggle( currentToggleSelected, currentToggleSelected.animationTriggers.pressedTrigger );
        }
    }
    //-------------------------------------------------------------------------
    void ActivateTriggerOnToggle( Toggle toggle, string trigger )
    {
        // All four toggle triggers are cleared first so a stale one cannot fire after the
        // requested trigger.
        Animator        animator    = toggle.GetComponent<Animator>();
        animator.ResetTrigger( toggle.animationTriggers.disabledTrigger );
        animator.ResetTrigger( toggle.animationTriggers.normalTrigger );
        animator.ResetTrigger( toggle.animationTriggers.highlightedTrigger );
        animator.ResetTrigger( toggle.animationTriggers.pressedTrigger );
        animator.SetTrigger( trigger );
    }
    //-------------------------------------------------------------------------
    void OnEnable()
    {
        // Each time the bar becomes active, the bundle and shop ad badges are recomputed.
        UpdateShopAdNotification();
    }
    //-------------------------------------------------------------------------
    public void UpdateShopAdNotification()
    {
        GameSingleton       pGame   = GameSingleton.instance;

        // The Bundle badge turns on when it is already showing, or when the starter bundle is
        // available and the shop has not been seen; this method never turns it off.
        if( m_bShowSpecialOfferBundle || (pGame.shop.CanDisplayStarterBundle() && !pGame.save.m_bSawShop) )
            EnableSpecialOffer( ShopManager.SpecialOfferType.Bundle, true );

        ShopAdData[]             adDatas = pGame.shop.GetAdDatas();
        // Resetting ShopAd first also clears m_bShowSpecialOfferAd, so the final call below shows
        // the badge exactly when some ad is flagged new.
        EnableSpecialOffer( ShopManager.SpecialOfferType.ShopAd, false );
        int                      nAdDataCount = adDatas.Length;
        bool                     bHasNewAd = false;
        // Example: ads flagged {consumed, new} and {not consumed, not new} make bHasNewAd true, so
        // the ShopAd badge shows.
        for( int ii = 0; ii < adDatas.Length; ++ii )
        {
            if( adDatas[ii].bConsumed )
                nAdDataCount--;

            if( adDatas[ii].bNew )
                bHasNewAd = true;
        }

        EnableSpecialOffer( ShopManager.SpecialOfferType.ShopAd, m_bShowSpecialOfferAd || bHasNewAd );
        // Reapplies the stored hide flag after the offer bools have changed.
        TemporaryHideSpecialOffer( m_bTemporaryHideSpecialOffer );
    }
}
