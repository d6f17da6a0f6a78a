//----------------------------------------------
// Base class for menus
//----------------------------------------------
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

//----------------------------------------------
public class GameMenu : lwBaseBehaviour
{
  /// <summary>
  /// Inspector fields shared by every menu; subclasses fill them on their prefabs, and OnDestroy
  /// resets them all to their defaults.
  /// </summary>
  [Header("GameMenu")]
  //----------------------------------------------

  // Common components
  public Button         m_btnClose;
  public Image          m_imgBkg;
  public PrefabRefs     m_prefabRefs;

  // Common variables
  public bool           m_bIsPopup;
  public bool           m_bStartWithFade = true;
  public bool           m_bAdaptCanvas;
  public bool           m_bShowHeadMenu;
  public bool           m_bShowFootMenu;
  /// <summary>
  /// Moved off-screen rather than deactivated by SetMenuVisible; a closing popup reactivates its
  /// parent's root in CloseMenu, and CaptureScreenRoutine deactivates it.
  /// </summary>
  public RectTransform  m_rtPopupRoot; // Something on the menu that can be deactivated when popup is displayed (ex : a title, a reward )
  public ButtonFacebook m_btnFacebook;
  public RuntimeAnimatorController m_animatorController;

  //----------------------------------------------
  protected Canvas              m_canvas;
  protected CanvasGroup         m_canvasGroup;

  // Menu related variables
  protected bool m_bShowCloseButton = true;
  /// <summary>
  /// For a popup, the menu that opened it. Head and foot menu requests, popup removal and canvas
  /// lookup all go through this link.
  /// </summary>
  protected GameMenu m_parentMenu = null;
  /// <summary>
  /// Stack of open popups, newest last. Only the last entry is interactive; created lazily on the
  /// first SetPopupMenu and set to null in OnDestroy.
  /// </summary>
  protected List<GameMenu> m_popupMenuList = null;
  protected GameSingleton m_pGame;
  bool m_bIsDestroying;
  bool m_bNeedWakeUp = true;
  /// <summary>
  /// Nesting count of SetInteractive(false) calls not yet undone. The canvas group only flips on
  /// the 0 to 1 and 1 to 0 transitions.
  /// </summary>
  int m_nNotInteractiveCounter;
  /// <summary>
  /// Number of popups that asked this menu to show the head menu while the menu itself does not;
  /// the head menu is hidden again only when it drops back to 0.
  /// </summary>
  int m_nPopupHeadMenuCount;
  int m_nPopupFootMenuCount;
  /// <summary>
  /// While true, OpenPopupRoutine creates nothing. A popup clears it on its parent when that popup
  /// is destroyed.
  /// </summary>
  bool m_bBlockingOtherPopup;
  /// <summary>
  /// Set from outside and consumed once by WakeUpMenu, which calls DataRefresh and then clears it.
  /// </summary>
  bool m_bNeedDataRefresh;

  // Tutorial
  Coroutine m_fingerTutoRoutine = null;
  Tooltip m_fingerTooltip = null;

  protected System.Action m_closeCbk;

  public enum CaptureState
  {
    Start = 0,
    Captured,
    
    /// <summary>
    /// Count follows the last real value, so it equals the number of states (2).
    /// </summary>
    Count
  }

  //-----------------------------------------------------------------
  public Canvas canvas
  {
    get { return m_canvas; }
  }

  //-----------------------------------------------------------------
  public CanvasGroup canvasGroup
  {
    get { return m_canvasGroup; }
  }

  //-----------------------------------------------------------------
  public int nPopupCount
  {
    // Safe before any popup was opened, since the list is created lazily.
    get { return m_popupMenuList != null ? m_popupMenuList.Count : 0; }
  }

  public bool bNeedWakeUp
  {
    get { return m_bNeedWakeUp; }
    set { m_bNeedWakeUp = value; }
  }

  public bool bNeedDataRefresh
  {
    set { m_bNeedDataRefresh = value; }
  }

  //-----------------------------------------------------------------
  public void SetParentMenu( GameMenu menu )
  {
    m_parentMenu = menu;
  }

  //-----------------------------------------------------------------
  public void SetPopupMenu( GameMenu menu )
  {
    // Makes the newly pushed popup the only interactive layer: with popups already open, the
    // previous top one is disabled; otherwise this menu itself is. Each call adds exactly one to
    // one counter, which RemovePopup or CloseLastPopup undoes.
    if( m_popupMenuList == null )
    {
      m_popupMenuList = new List<GameMenu>();
    }

    if( m_popupMenuList.Count > 0 )
    {
      m_popupMenuList[ m_popupMenuList.Count - 1 ].SetInteractive( false );
    }
    else
    {
      SetInteractive( false );
    }
    
    m_popupMenuList.Add( menu );
  }

  public void SetBlockingPopup( bool bBlockingOtherPopup )
  {
    m_bBlockingOtherPopup = bBlockingOtherPopup;
  }

  //-----------------------------------------------------------------
  public GameMenu GetPopup(int index)
  {
    // No bounds or null check; index must be in [0, nPopupCount).
    return m_popupMenuList[ index ];
  }

  /// <summary>
  /// Returns the oldest open popup of type T, or null when none matches or no popup was ever
  /// opened.
  /// </summary>
  public T GetPopup<T>() where T : GameMenu
  {
    if( m_popupMenuList != null )
    {
      for( int i = 0, imax = m_popupMenuList.Count; i < imax; ++i )
      {
        if( m_popupMenuList[ i ] is T )
        {
          return (T)m_popupMenuList[ i ];
        }
      }
    }

    return null;    
  }

  //-----------------------------------------------------------------
  public void RemovePopup( GameMenu menu )
  {
    // Only removing the top popup re-enables the layer below it: e.g. with [A, B, C], removing C
    // enables B, removing B leaves C on top and changes nothing, and removing the sole popup
    // enables this menu.
    if( m_popupMenuList != null && m_popupMenuList.Contains( menu ) )
    {
      int nIndex = m_popupMenuList.IndexOf( menu );
      int nCount = m_popupMenuList.Count;

      m_popupMenuList.RemoveAt( nIndex );

      if( nIndex == nCount - 1 )
      {
        if( nIndex > 0 )
        {
          m_popupMenuList[ nIndex - 1 ].SetInteractive( true );
        }
        else
        {
          SetInteractive( true );
        }
      }
    }
  }

  //-----------------------------------------------------------------
  public void CloseLastPopup()
  {
    // Closes and removes the newest popup, then re-enables the layer now on top (the previous
    // popup, or this menu when none is left). The list must be non-empty, as the last index is
    // read without a check.
    if( m_popupMenuList != null )
    {
      int nCount = m_popupMenuList.Count;
      int nIndex = nCount - 1;

      m_popupMenuList[ nIndex ].ClosePopup( true );
      m_popupMenuList.RemoveAt( nIndex );

      if( nIndex == nCount - 1 )
      {
        if( nIndex > 0 )
        {
          m_popupMenuList[ nIndex - 1 ].SetInteractive( true );
        }
        else
        {
          SetInteractive( true );
        }
      }
    }
  }

  //-----------------------------------------------------------------
  public void SetMenuVisible( bool bVisible )
  {
    // Shifts the root 10000 units off-screen instead of deactivating it, so it keeps running;
    // m_rtPopupRoot must be assigned before this is called.
    m_rtPopupRoot.anchoredPosition = bVisible ? Vector3.zero : Vector3.one * 10000.0f;
  }

  //-----------------------------------------------------------------
  public virtual void WakeUpMenu()
  {
    // Brings a slept menu back: shows it, re-registers callbacks, runs a pending data refresh and
    // makes it the current menu. Nothing happens when the game singleton was not found in Awake.
    if( m_pGame != null )
    {
      SetMenuVisible(true);

      if( m_pGame.social != null )
      {
        m_pGame.social.AddCallback( OnSocialEvent );
      }

      if( m_bNeedDataRefresh )
      {
        DataRefresh();
        m_bNeedDataRefresh = false;
      }

      m_pGame.SetCurrentMenu( this );
      
      // A popup only asks its parent for the head or foot menu when the parent hides it but the
      // popup wants it, so the parent's counters stay balanced with the release in CloseMenu or
      // OnDestroy.
      if( m_bIsPopup )
      {
        if( m_parentMenu != null )
        {
          if( !m_parentMenu.m_bShowHeadMenu && m_bShowHeadMenu )
          {
            m_parentMenu.SetPopupNeedHeadMenu( true );
          }

          if( !m_parentMenu.m_bShowFootMenu && m_bShowFootMenu )
          {
            m_parentMenu.SetPopupNeedFootMenu( true );
          }
        }
      }
      else
      {
        m_pGame.headMenu.Enable( m_bShowHeadMenu );
        m_pGame.footMenu.Enable( m_bShowFootMenu );
      }

      canvasGroup.interactable = true;
      canvasGroup.blocksRaycasts = true;

      // The same three-part condition guards the removal in SleepMenu and OnDestroy, so add and
      // remove pair up only if these checks agree at both moments.
      if( !m_bIsPopup && 
          !m_pGame.state.IsInState( GameState.StateType.CORELOOP ) && 
          !m_pGame.state.IsInState( GameState.StateType.MAIN_MENU ) )
      {
        m_pGame.curtains.AddOnCurtainsEventCbk( OnCurtainsAnimation );
      }
    }
  }

  //-----------------------------------------------------------------
  public virtual void SleepMenu()
  {
    // Counterpart of WakeUpMenu: unregisters callbacks, destroys every open popup, hides the menu
    // and detaches it from the game.
    if( m_pGame != null )
    {
      if( !m_bIsPopup && 
          !m_pGame.state.IsInState( GameState.StateType.CORELOOP ) &&
          !m_pGame.state.IsInState( GameState.StateType.MAIN_MENU ) )
      {
        m_pGame.curtains.RemoveOnCurtainsEventCbk( OnCurtainsAnimation );
      }
      
      if( m_pGame.social != null )
      {
        m_pGame.social.RemoveCallback( OnSocialEvent );
      }

      if( m_popupMenuList != null )
      {
        for( int i = 0; i < m_popupMenuList.Count; ++i )
        {
          m_popupMenuList[ i ].DestroyMe();
        }
        // The first pushed popup raised this menu's own counter; it is undone here directly,
        // without touching the canvas group, since WakeUpMenu sets the group interactable again
        // anyway.
        if( m_popupMenuList.Count > 0 && m_nNotInteractiveCounter > 0 )
        {
          --m_nNotInteractiveCounter;
        }
        m_popupMenuList.Clear();
      }

      m_pGame.RemoveMenu( this );
      SetMenuVisible( false );
    }
  }

  //-----------------------------------------------------------------
  public virtual bool CanStartMenuTuto()
  {
    // A menu tutorial may start only when this menu is current, no popup is shown and the popup
    // manager has nothing queued.
    return m_pGame.context.currentMenu == this && m_pGame.GetPopupCount() == 0 && !m_pGame.popupManager.WillDisplayNextPopup();
  }

  //-----------------------------------------------------------------
  public virtual RectTransform[] GetRectTransformArrayFromParam( string sParam, ref bool bAbortTuto )
  {
    // Tutorial hooks below are defaults for subclasses: no targets, nothing to enable, not
    // waiting, step handled.
    return null;
  }

  //-----------------------------------------------------------------
  public virtual void SetEnableFromParam( string sParam, bool bEnable )
  {

  }

  //-----------------------------------------------------------------
  public virtual bool GetWaitingStateFromParam( string sParam )
  {
    return true;
  }

  //-----------------------------------------------------------------
  public virtual bool ExecuteTutoMenuStep( MetaTutoMenu.MenuStepType eType, string sParam )
  {
    return true;
  }

  //-----------------------------------------------------------------
  public virtual bool OnBackButton()
  {
    // Close any opened popup before processing menu's back button
    if( m_popupMenuList != null && m_popupMenuList.Count > 0 )
    {
      int nCount = m_popupMenuList.Count;
      int nIndex = nCount - 1;

      if( m_popupMenuList[ nIndex ].OnBackButton() )
      {
        CloseLastPopup();
      }

      return false;
    }

    return true;
  }

  //-----------------------------------------------------------------
  public void GoToMenu( GameEnums.MenuPrefab prefab )
  {
    // Menu prefabs are looked up by enum value as an index into the "Menus" asset array.
    GameObject menu = lwAssetHolder.GetArrayAssetElement<GameObject>( "Menus", (int)prefab );
    GoToMenu( menu );
  }

  //-----------------------------------------------------------------
  public void GoToMenu( GameObject go )
  {
    // The new menu is created before this one starts fading out, so there is never a frame without
    // a menu.
    InstantiateMenu( go );
    DestroyMeWithFadeOut();
  }
  
  //-----------------------------------------------------------------
  public virtual void SetInteractive( bool bInteractive )
  {
    // Counts nested disable requests. Example: false, false gives 2 and disables the group once;
    // true gives 1 with no change; true gives 0 and re-enables. Extra true calls clamp at 0 and
    // re-apply enabled.
    if( bInteractive )
    {
      --m_nNotInteractiveCounter;
      if( m_nNotInteractiveCounter < 0 )
      {
        m_nNotInteractiveCounter = 0;
      }
    }
    else
    {
      ++m_nNotInteractiveCounter;
    }

    bool bFirstChange = ( bInteractive && m_nNotInteractiveCounter == 0 ) || ( !bInteractive && m_nNotInteractiveCounter == 1 );
    if( bFirstChange && m_canvasGroup != null )
    {
      m_canvasGroup.interactable = bInteractive;
      m_canvasGroup.blocksRaycasts = bInteractive;
    }

    // Once all popups closed, display new hardly unlocked card menu if needed
    if( bInteractive && m_pGame != null && m_pGame.save != null && m_pGame.save.m_bNewTierUnlocked && CanDisplayPopup() && m_pGame.tutoManager.bShuffleUnlocked )
    {
      m_pGame.footMenu.ManualClick( FootMenu.ToggleType.Collection );
    }
  }

  //-----------------------------------------------------------------
  public void OpenPopup<T>( string sArrayName, int nPrefabIndex, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    // Every overload ends in a coroutine, so the popup appears one frame later and the callback
    // cannot be expected to run before this call returns.
    StartCoroutine( OpenPopupRoutine( sArrayName, nPrefabIndex, action, sSorting ) );
  }

  //-----------------------------------------------------------------
  public void OpenPopup<T>( GameObject popupPrefab, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    StartCoroutine( OpenPopupRoutine( popupPrefab, action, sSorting ) );
  }

  //-----------------------------------------------------------------
  public void OpenPopup<T>( GameEnums.MenuPrefab ePrefab, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    OpenPopup<T>( "Menus", (int)ePrefab, action, sSorting );
  }

  //-----------------------------------------------------------------
  public void OpenPopup<T>( GameEnums.Leaderboard ePrefab, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    OpenPopup<T>( "Leaderboard", (int)ePrefab, action, sSorting );
  }

  /// <summary>
  /// Waits one frame, then instantiates the prefab from the named asset array, stacks it as a popup
  /// over this menu and hands it to the callback. The step is skipped entirely while another popup
  /// blocks opening.
  /// </summary>
  public IEnumerator OpenPopupRoutine<T>( string sArrayName, int nPrefabIndex, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    yield return null;

    if( !m_bBlockingOtherPopup )
    {
      // Instantiate menu
      GameObject go = lwAssetHolder.GetArrayAssetElement<GameObject>( sArrayName, nPrefabIndex );
      // Instantiate runs the popup's Awake before this line, so Awake still sees the prefab's
      // m_bIsPopup value; Start, which runs later, sees true.
      T menu = InstantiateMenu<T>( go );
      menu.m_bIsPopup = true;

      // Parent menu on us, place it above and ensure a standard origin
      RectTransform rt = menu.GetComponent<RectTransform>();
      // The popup lives under this menu's canvas, or the nearest ancestor's if this menu has none.
      rt.SetParent( GetCanvas().transform );
      rt.localScale = Vector3.one;
      rt.localPosition = Vector3.zero;
      rt.anchorMin = Vector2.zero;
      rt.anchorMax = Vector2.one;
      rt.pivot = new Vector2( 0.5f, 0.5f );

      // Stretch it to fill its parent
      rt.sizeDelta = Vector2.zero;

      // the secret notebook can push footmenu buttons OUT of the 
      // canvas so make sure we always go to the end of the list
      rt.SetAsLastSibling();

      // Link popup
      menu.SetParentMenu( this );
      // Pushing onto the stack before sorting matters: the count now includes the new popup, so
      // the first popup gets order 100, the second 200, always above the one below.
      SetPopupMenu( menu );

      // Put renderers in the good sorting layer
      SelreniaTools.SetSorting( menu.gameObject, sSorting, m_popupMenuList.Count * 100, true );

      // The callback runs after linking and the intro animation starts, but before the popup's
      // Start, so initialization done in it is visible to Start.
      menu.PlayPopupAnimation( true );

      if( action != null )
      {
        action( menu );
      }
    }
  }

  //-----------------------------------------------------------------
  IEnumerator OpenPopupRoutine<T>( GameObject popupPrefab, System.Action<T> action = null, string sSorting = "Popup" ) where T : GameMenu
  {
    // Same steps as the array-based routine, for a prefab reference passed directly.
    yield return null;
    if( !m_bBlockingOtherPopup )
    {
      T menu = InstantiateMenu<T>( popupPrefab );
      menu.m_bIsPopup = true;
      RectTransform rt = menu.GetComponent<RectTransform>();
      rt.SetParent( GetCanvas().transform );
      rt.localScale = Vector3.one;
      rt.localPosition = Vector3.zero;
      rt.anchorMin = Vector2.zero;
      rt.anchorMax = Vector2.one;
      rt.pivot = new Vector2( 0.5f, 0.5f );
      rt.sizeDelta = Vector2.zero;
      rt.SetAsLastSibling();
      menu.SetParentMenu( this );
      SetPopupMenu( menu );
      SelreniaTools.SetSorting( menu.gameObject, sSorting, m_popupMenuList.Count * 100, true );
      menu.PlayPopupAnimation( true );

      if( action != null )
      {
        action( menu );
      }
    }
  }

  //---------------------------------------------------------------------
  IEnumerator CaptureScreenRoutine( GameMenu menu )
  {
    // Resets the popup's background image to fill its rect with a plain sprite, shows and animates
    // the popup, and hides this menu's popup root. The body runs up to the yield break on the
    // first step.
    menu.m_imgBkg.rectTransform.anchoredPosition = Vector2.zero;
    menu.m_imgBkg.rectTransform.sizeDelta = Vector2.zero;
    menu.m_imgBkg.type = Image.Type.Simple;

    menu.gameObject.SetActive( true );
    menu.PlayPopupAnimation( true );

    if( m_rtPopupRoot != null )
    {
      m_rtPopupRoot.gameObject.SetActive( false );
    }

    yield break;
  }

  //-----------------------------------------------------------------
  public void PlayPopupAnimation( bool bIntro )
  {
    // Only popups with an animator controller animate; an Animator is added on demand, and the
    // intro or outro state is chosen with its matching open or close sound.
    if( m_bIsPopup && m_animatorController != null )
    {
      Animator anim = gameObject.GetComponent<Animator>();
      if( anim == null )
      {
        anim = gameObject.AddComponent<Animator>();
      }
      anim.runtimeAnimatorController = m_animatorController;
      anim.Play( bIntro ? "PopupBase_In" : "PopupBase_Out" );

      m_pGame.sound.PlayMenuUI( bIntro ? SoundManager.Menu.OpenWindow : SoundManager.Menu.CloseWindow );
    }
  }

  //-----------------------------------------------------------------
  public virtual void InstantiateMenu( GameObject go )
  {
    // Prefabs without a GameMenu component are ignored. The new menu is linked to this one as
    // parent but is not added to the popup stack.
    if( go != null && go.GetComponent<GameMenu>() != null )
    {
      go = Instantiate( go, Vector3.zero, Quaternion.identity ) as GameObject;
      GameMenu menu = go.GetComponent<GameMenu>();
      menu.SetParentMenu( this );
    }
  }

  //-----------------------------------------------------------------
  public T InstantiateMenu<T>( GameObject go ) where T : GameMenu
  {
    // Returns null when the prefab is null or lacks a T component; otherwise the new instance,
    // linked to this menu as parent.
    if( go == null || go.GetComponent<T>() == null )
    {
      return null;
    }

    go = Instantiate( go, Vector3.zero, Quaternion.identity ) as GameObject;
    T menu = go.GetComponent<T>();
    menu.SetParentMenu( this );
    return menu;
  }

  //-----------------------------------------------------------------
  public virtual void DestroyMe()
  {
    Destroy( gameObject );
  }

  //-----------------------------------------------------------------
  public void DestroyMenu( GameMenu menu )
  {
    // Goes through the virtual DestroyMe so subclasses can replace destruction.
    if( menu != null )
    {
      menu.DestroyMe();
    }
  }

  //-----------------------------------------------------------------
  public void DestroyMenuWithFadeOut( GameMenu menu, float fFadeDuration, System.Action action = null, float fDelayAfterFade = 0.0f )
  {
    if( menu != null )
    {
      // The fade's completion callback first runs the caller's action, then destroys the menu.
      menu.FadeOut( fFadeDuration, delegate()
      {
        if( action != null )
        {
          action();
        }

        DestroyMenu( menu );
      },
      fDelayAfterFade );
    }
  }

  //-----------------------------------------------------------------
  public void DestroyMeWithFadeOut( float fFadeDuration, System.Action action = null, float fDelayAfterFade = 0.0f )
  {
    // The flag makes repeated close requests start only one fade-out and destruction.
    if( !m_bIsDestroying )
    {
      DestroyMenuWithFadeOut( this, fFadeDuration, action, fDelayAfterFade );
      m_bIsDestroying = true;
    }
  }

  //-----------------------------------------------------------------
  public void DestroyMeWithFadeOut()
  {
    DestroyMeWithFadeOut( GameConstants.FADE_DURATION );
  }

  //-----------------------------------------------------------------
  public void DestroyParentMenuWithFadeOut()
  {
    DestroyMenuWithFadeOut( m_parentMenu, GameConstants.FADE_DURATION );
  }

  //-----------------------------------------------------------------
  public virtual void DeactiveMe()
  {
    gameObject.SetActive( false );
  }

  //-----------------------------------------------------------------
  public void DeactiveMenu( GameMenu menu )
  {
    if( menu != null )
    {
      menu.DeactiveMe();
    }    
  }

  //-----------------------------------------------------------------
  public void DeactiveMenuWithFadeOut( GameMenu menu, float fFadeDuration, System.Action action = null, float fDelayAfterFade = 0.0f )
  {
    // Like DestroyMenuWithFadeOut, but the menu is only deactivated so it can be shown again;
    // there is no repeated-call guard here.
    if( menu != null )
    {
      menu.FadeOut( fFadeDuration, delegate()
      {
        if( action != null )
        {
          action();
        }

        menu.DeactiveMe();
      },
      fDelayAfterFade );
    }    
  }

  //-----------------------------------------------------------------
  public void DeactiveMeWithFadeOut( float fFadeDuration, System.Action action = null, float fDelayAfterFade = 0.0f )
  {
    DeactiveMenuWithFadeOut( this, fFadeDuration, action, fDelayAfterFade );
  }

  //-----------------------------------------------------------------
  public void DeactiveMeWithFadeOut()
  {
    DeactiveMeWithFadeOut( GameConstants.FADE_DURATION );
  }

  //-----------------------------------------------------------------
  public void DeactiveParentMenuWithFadeOut()
  {
    DeactiveMenuWithFadeOut( m_parentMenu, GameConstants.FADE_DURATION );
  }

  //-----------------------------------------------------------------
  public void FadeIn( float fDuration, System.Action cbk = null, float fDelayAfterFade = 0.0f )
  {
    // Both fades drive the cached canvas group, which Awake fills from the children.
    SelreniaTools.FadeIn( m_canvasGroup, fDuration, cbk, fDelayAfterFade );
  }

  //-----------------------------------------------------------------
  public void FadeOut( float fDuration, System.Action cbk = null, float fDelayAfterFade = 0.0f )
  {
    SelreniaTools.FadeOut( m_canvasGroup, fDuration, cbk, fDelayAfterFade );
  }

  //-----------------------------------------------------------------
  public virtual void ClosePopup( bool bDestroyMenu = true )
  {
    // Plays the decline sound, then closes; bDestroyMenu false only deactivates the popup.
    if( m_pGame != null )
    {
      m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralDecline );
    }

    CloseMenu( bDestroyMenu );
  }

  //-----------------------------------------------------------------
  public virtual void ClosePopup( bool bDestroyMenu, bool bPlayDeclineSound )
  {
    // Unlike the single-argument overload, this one does not check the game singleton before
    // playing the sound.
    if( bPlayDeclineSound )
    {
      m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralDecline );
    }

    CloseMenu( bDestroyMenu );
  }

  //-----------------------------------------------------------------
  public void ClosePopup( bool bDestroyMenu, System.Action action, float fDelayAfterFade = 0.0f )
  {
    CloseMenu( bDestroyMenu, action, fDelayAfterFade );
  }

  //-----------------------------------------------------------------
  public void OpenRewardItemMenu( GameInventory.GameItem item, ItemRewardMenu.PopupType eType )
  {
    // Opens the item reward popup and passes the item and popup type once it exists.
    OpenPopup<ItemRewardMenu>( GameEnums.MenuPrefab.ItemReward, ( ItemRewardMenu menu ) =>
    {
      menu.InitItem( item, eType );
    });
  }

  //-----------------------------------------------------------------
  public void OpenCardPopup( CardModel cardModel, System.Action<CardModel> cbkPlay, System.Action<CardModel> cbkClose, bool bCanSwipe )
  {
    // Opens the card details popup; the play and close callbacks and the swipe flag are handed to
    // it once it exists.
    OpenPopup<CardDetailsMenu>( GameEnums.MenuPrefab.Card, ( CardDetailsMenu menu ) =>
    {
      menu.Init( cardModel, cbkPlay, cbkClose, bCanSwipe );
    });
  }

  //-----------------------------------------------------------------
  public virtual void Init( object param )
  {

  }

  //-----------------------------------------------------------------
  protected virtual void Awake()
  {
    // Everything later relies on these cached references; the first Canvas and CanvasGroup found
    // below this object are used.
    m_pGame = GameSingleton.instance;
    m_canvas = GetComponentInChildren<Canvas>();
    m_canvasGroup = GetComponentInChildren<CanvasGroup>();

    if( m_bStartWithFade )
    {
      // Starts here in Awake, before Start and before an opener's callback, so a popup fades in
      // from creation.
      FadeIn( GameConstants.FADE_DURATION );
    }
  }

  //-----------------------------------------------------------------
  protected virtual void Start()
  {
    if( m_canvas != null )
    {
      // Non-popup menus adapt their canvas scaler to the screen; popups skip it because
      // OpenPopupRoutine reparents them under the parent menu's canvas.
      m_canvas.worldCamera = Camera.main;

      if( !m_bIsPopup )
      {
        if( m_bAdaptCanvas )
        {
          SelreniaTools.AdjustCanvasCameraFromScreenRatio( m_canvas.GetComponent<CanvasScaler>(), m_pGame.mainCamera );
        }
        else
        {
          SelreniaTools.AdjustCanvasCameraFromScreenHeight( m_canvas.GetComponent<CanvasScaler>(), m_pGame.mainCamera );
        }
      }
    }

    if( m_pGame.social != null )
    {
      m_pGame.social.AddCallback( OnSocialEvent );
    }

    if( !m_bIsPopup && !m_pGame.context.bFastTransition )
    {
      m_pGame.SetCurrentMenu( this );
    }

    if( m_prefabRefs != null && m_prefabRefs.m_prefabs != null && m_prefabRefs.m_prefabs.Length > 0 )
    {
      // For popups the first referenced prefab is flagged not to be instantiated; full menus
      // instantiate all of them.
      m_prefabRefs.m_prefabs[ 0 ].bDontInstantiate = m_bIsPopup;
      m_prefabRefs.InstantiatePrefabs();
    }

    if( m_btnClose != null )
    {
      // The close button and background image are shown only on popups.
      m_btnClose.gameObject.SetActive( m_bIsPopup && m_bShowCloseButton );
    }

    if( m_imgBkg != null )
    {
      m_imgBkg.gameObject.SetActive( m_bIsPopup );
    }

    // Same head and foot request as in WakeUpMenu; the matching release happens once, in CloseMenu
    // or else in OnDestroy.
    if( m_bIsPopup )
    {
      if( m_parentMenu != null )
      {
        if( !m_parentMenu.m_bShowHeadMenu && m_bShowHeadMenu )
        {
          m_parentMenu.SetPopupNeedHeadMenu( true );
        }  

        if( !m_parentMenu.m_bShowFootMenu && m_bShowFootMenu )
        {
          m_parentMenu.SetPopupNeedFootMenu( true );
        }
      }
    }
    else
    {
      m_pGame.headMenu.Enable( m_bShowHeadMenu );
      m_pGame.footMenu.Enable( m_bShowFootMenu );
    }

    if( m_btnFacebook != null )
    {
      m_btnFacebook.Init( this );
    }
  }

  //-----------------------------------------------------------------
  public virtual bool CanDisplayPopup()
  {
    // Default allows queued popups; subclasses override to hold them back.
    return true;
  }

  //-----------------------------------------------------------------
  void OnCurtainsAnimation( CurtainsTransition.AnimEvent curtainEvent )
  {
    // Try to display next popup if any when menu becomes visible, after a fade in transition, and 
    // once all own popup are closed
    if( curtainEvent == CurtainsTransition.AnimEvent.END_OPEN )
    {
      // Runs only once the curtains have finished opening: re-checks tutorial conditions, then
      // shows the next queued popup if this menu allows it.
      m_pGame.tutoManager.CheckMetaTutoConditions( MetaTutoCondition.ConditionType.Count );

      if( CanDisplayPopup() )
      {
        m_pGame.popupManager.DisplayNextPopup();
      }
    }
  }

  //-----------------------------------------------------------------
  public void SetPopupNeedHeadMenu( bool bShow, bool bDisable = false )
  {
    // Reference-counted: each show request enables and animates in the head menu; a hide request
    // only acts once the count returns to 0, either disabling it outright (bDisable) or playing
    // the hide animation. The count is clamped at 0 against extra hide calls.
    if( m_pGame == null || m_pGame.headMenu == null )
    {
      return;
    }

    if( bShow )
    {
      m_nPopupHeadMenuCount++;
      m_pGame.headMenu.Enable( true );
      m_pGame.headMenu.PlayState( HeadMenu.AnimState.Show );
    }
    else
    {
      m_nPopupHeadMenuCount--;
      if( m_nPopupHeadMenuCount <= 0 )
      {
        if( bDisable )
        {
          m_pGame.headMenu.Enable( false );
        }
        else
        {
          m_pGame.headMenu.PlayState( HeadMenu.AnimState.Hide );
        }

        m_nPopupHeadMenuCount = 0;
      }
    }
  }

  //-----------------------------------------------------------------
  public void SetPopupNeedFootMenu( bool bShow )
  {
    // Same counting as the head menu, but hiding always disables the foot menu since it has no
    // animation state.
    if( m_pGame != null && m_pGame.footMenu != null )
    {
      if( bShow )
      {
        m_nPopupFootMenuCount++;
        m_pGame.footMenu.Enable( true );
      }
      else
      {
        m_nPopupFootMenuCount--;
        if( m_nPopupFootMenuCount <= 0 )
        {
          m_pGame.footMenu.Enable( false );
          m_nPopupFootMenuCount = 0;
        }
      }
    }
  }

  //-----------------------------------------------------------------
  public void SetCloseCallback( System.Action closeCbk )
  {
    // Only one callback is kept; a later call replaces the earlier one. It fires in CloseMenu.
    m_closeCbk = closeCbk;
  }

  //-----------------------------------------------------------------
  protected override void OnDestroy()
  {
    // Releases everything this menu registered or requested. Teardown must stay symmetric with
    // Start and WakeUpMenu, or callbacks keep pointing at a destroyed menu.
    base.OnDestroy();

    if( m_pGame != null )
    {
      if( !m_bIsPopup )
      {
        if( !m_pGame.state.IsInState( GameState.StateType.CORELOOP ) && 
            !m_pGame.state.IsInState( GameState.StateType.MAIN_MENU ) )
        {
          m_pGame.curtains.RemoveOnCurtainsEventCbk( OnCurtainsAnimation );
        }
      }

      if( m_pGame.social != null )
      {
        m_pGame.social.RemoveCallback( OnSocialEvent );
      }
      
      if( m_bIsPopup )
      {
        if( m_parentMenu != null )
        {
          // A popup destroyed without CloseMenu still holds its head and foot requests; after
          // CloseMenu its m_bShowHeadMenu and m_bShowFootMenu are false, so nothing is released
          // twice. Destruction disables the head menu instead of animating it.
          if( !m_parentMenu.m_bShowHeadMenu && m_bShowHeadMenu )
          {
            m_parentMenu.SetPopupNeedHeadMenu( false, true );
          }  

          if( !m_parentMenu.m_bShowFootMenu && m_bShowFootMenu )
          {
            m_parentMenu.SetPopupNeedFootMenu( false );
          }

          if( m_parentMenu.m_bBlockingOtherPopup )
          {
            m_parentMenu.SetBlockingPopup( false );
          }
        }
      }
      else
      {
        m_pGame.RemoveMenu( this );
      }
    }

    if( m_parentMenu != null )
    {
      // Pops this menu from its parent's stack, which re-enables the parent or the popup below
      // when this was the top one.
      m_parentMenu.RemovePopup( this );
      m_parentMenu = null;
    }

    if( m_popupMenuList != null)
    {
      m_popupMenuList.Clear();
      m_popupMenuList = null;
    }

    // Outside the core loop, a destroyed popup gives the popup manager a chance to show the next
    // queued popup on the current menu.
    if( m_pGame != null && m_bIsPopup && !m_pGame.state.IsInState( GameState.StateType.CORELOOP ) ) 
    {
      if( m_pGame.context.currentMenu != null && m_pGame.context.currentMenu.CanDisplayPopup() )
      {
        m_pGame.popupManager.DisplayNextPopup();
      }
    }

    // Clears every reference so nothing is reached through the destroyed menu.
    m_btnClose = null;
    m_imgBkg = null;
    m_prefabRefs = null;

    m_bIsPopup = false;
    m_bStartWithFade = true;
    m_bAdaptCanvas = false;
    m_bShowHeadMenu = false;
    m_bShowFootMenu = false;
    m_rtPopupRoot = null;
    m_btnFacebook = null;
    m_animatorController = null;

    m_canvas = null;
    m_canvasGroup = null;

    m_parentMenu = null;
    m_popupMenuList = null;
    m_closeCbk = null;

    m_pGame = null;
  }

  //-----------------------------------------------------------------
  protected virtual void OnSocialEvent ( SocialManager.SocialEvent eEvent, object oParams )
  {
    
  }

  //-----------------------------------------------------------------
  protected virtual void Update()
  {
  
  }

  //-----------------------------------------------------------------
  protected virtual void CloseMenu( bool bDestroyMenu = true, System.Action action = null, float fDelayAfterFade = 0.0f )
  {
    // Starts the outro, releases this popup's head and foot requests on its parent and clearing
    // the flags so OnDestroy will not release them again, then fades out.
    PlayPopupAnimation( false );

    if( m_bIsPopup && m_parentMenu != null )
    {
      if( !m_parentMenu.m_bShowHeadMenu && m_bShowHeadMenu )
      {
        m_parentMenu.SetPopupNeedHeadMenu( false );
        m_bShowHeadMenu = false;
      }

      if( !m_parentMenu.m_bShowFootMenu && m_bShowFootMenu )
      {
        m_parentMenu.SetPopupNeedFootMenu( false );
        m_bShowFootMenu = false;
      }

      if( m_parentMenu.m_rtPopupRoot != null )
      {
        m_parentMenu.m_rtPopupRoot.gameObject.SetActive( true );
      }
    }

    if( bDestroyMenu )
    {
      DestroyMeWithFadeOut( GameConstants.FADE_DURATION, action, fDelayAfterFade );
    }
    else
    {
      DeactiveMeWithFadeOut( GameConstants.FADE_DURATION, action, fDelayAfterFade );
    }

    // The close callback runs right away, before the fade-out ends and before destruction or
    // deactivation.
    if( m_closeCbk != null )
    {
      m_closeCbk();
    }

    // Try to display next popup when closing if any
    if( !m_bIsPopup && !m_pGame.state.IsInState( GameState.StateType.CORELOOP ) )
    {
      m_pGame.popupManager.DisplayNextPopup();
    }
  }

  //-----------------------------------------------------------------
  protected Canvas GetCanvas()
  {
    // Walks up the parent chain until a menu with its own canvas is found, or returns null at the
    // root.
    if( m_canvas != null )
    {
      return m_canvas;
    }
    else
    {
      if( m_parentMenu != null )
      {
        return m_parentMenu.GetCanvas();
      }
    }

    return null;
  }

  //-----------------------------------------------------------------
  protected Vector2 GetCanvasSize()
  {
    Canvas canvas = GetCanvas();
    if( canvas == null )
    {
      return Vector2.zero;
    }

    // Size in canvas units: e.g. a 1920x1080 pixel rect at scale factor 2 gives 960x540.
    return canvas.pixelRect.size / canvas.scaleFactor;
  }

  //-----------------------------------------------------------------
  protected void ShowTutoHomeFinger( float fDelay )
  {
    // Only one finger routine at a time; calls while one is pending are ignored.
    if( m_fingerTutoRoutine == null )
    {
      m_fingerTutoRoutine = StartCoroutine( ShowTutoHomeFingerRoutine( fDelay ) );
    }
  }

  //-----------------------------------------------------------------
  protected void StopTutoHomeFinger()
  {
    // Stops a pending routine and destroys a shown finger immediately, so it is gone in the same
    // frame.
    if( m_fingerTutoRoutine != null )
    {
      StopCoroutine( m_fingerTutoRoutine );
      m_fingerTutoRoutine = null;
    }

    if( m_fingerTooltip != null )
    {
      DestroyImmediate( m_fingerTooltip.gameObject );
      m_fingerTooltip = null;
    }
  }
  
  //-----------------------------------------------------------------
  protected IEnumerator ShowTutoHomeFingerRoutine( float fDelay )
  {
    // A zero or negative delay shows the finger without waiting a frame.
    if( fDelay > 0.0f )
    {
      yield return new WaitForSeconds( fDelay );
    }

    TutoGoBackHomeOnlyFinger();
    // Clearing the handle after showing lets a later ShowTutoHomeFinger start again; the tooltip
    // itself stays until StopTutoHomeFinger.
    m_fingerTutoRoutine = null;
  }
  
  //-----------------------------------------------------------------
  protected void TutoGoBackHomeOnlyFinger()
  {
    // The finger points at the foot menu's home button; the tooltip is kept so StopTutoHomeFinger
    // can remove it.
    m_fingerTooltip = m_pGame.GetTooltip( Tooltip.Type.FilterOnly );
    
    m_fingerTooltip.ShowOnlyFinger( new RectTransform[] { m_pGame.footMenu.rtHomeButton }, 0.5f, 0.6f, Tooltip.FingerType.Right );
  }

  //-----------------------------------------------------------------
  protected virtual void DataRefresh()
  {
    
  }
}
