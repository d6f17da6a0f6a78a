using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//----------------------------------------------------------------------------
// ChestSlotView
// One chest slot of the launch menu. It shows the state of its ChestSlotManager slot (chest
// picture, timer, one object per state), opens the slot's ChestSlotInfoPopup when tapped, and runs
// the slot's actions for the popup: start the unlock timer, skip it by buying the chest shop
// offer, open the chest. Listeners hear of a landing chest, a state change and new texts.
//----------------------------------------------------------------------------
public class ChestSlotView : MonoBehaviour
{
	//------------------------------------------------
	// Types
	//------------------------------------------------
	// The order matters: the launch tutorial compares states with >= (LaunchMenu.GetWaitingStateFromParam).
	public enum State
	{
		Empty,			// no chest
		Idle,			// chest landing, nothing to do yet
		Free,			// chest with no wait time
		ReadyToUnlock,	// chest waiting for its timer to be started
		WaitingUnlock,	// chest waiting while another slot's timer runs
		Locked,			// timer running, no skip offer known
		SkipTimer,		// timer running, the chest shop offer can skip it
		Unlocked,		// timer just ended
		ReadyToOpen,	// chest can be opened
	}

	public enum EventType
	{
		Landing,
		State,
		Texts,
	}

	public delegate void OnChestSlotEvent( EventType eEvent );

	//------------------------------------------------
	// Members
	//------------------------------------------------
	[SerializeField] private Image				m_imgChest				= null;
	[SerializeField] private TextMeshProUGUI	m_txtTimer				= null;
	// One object per State, only the current one active.
	[SerializeField] private GameObject[]		m_goStates				= null;
	[SerializeField] private Button				m_button				= null;
	[SerializeField] private float				m_fLandingDuration		= 0.5f;

	private GameSingleton				m_pGame;
	private int							m_nSlot					= -1;
	private State						m_eCurrentState			= State.Empty;
	private RectTransform				m_rtLandingStart;
	private bool						m_bIsInLandingAnimation;
	private ShopManager.ShopContext		m_shopContext;
	private bool						m_bSkipRequested;
	private string						m_sTimerText			= string.Empty;
	private float						m_fNextUpdateTime;
	private OnChestSlotEvent			m_cbkEvent;

	//------------------------------------------------
	// Properties
	//------------------------------------------------
	public int nSlot						{ get { return m_nSlot; } }
	public State eCurrentState				{ get { return m_eCurrentState; } }
	public bool bIsInLandingAnimation		{ get { return m_bIsInLandingAnimation; } }

	private ChestSlotManager.ChestSlot chestSlot
	{
		get { return m_pGame != null ? m_pGame.chestSlotManager.GetItem( m_nSlot ) : null; }
	}

	private static uint nTimeNow
	{
		get { return (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime(); }
	}

	//------------------------------------------------
	// Init / callbacks
	//------------------------------------------------
	// A chest new in the slot lands from rtLandingStart first.
	public void Init( int nSlot, RectTransform rtLandingStart )
	{
		m_pGame = GameSingleton.instance;
		m_nSlot = nSlot;
		m_rtLandingStart = rtLandingStart;

		if( m_button != null )
			m_button.onClick.AddListener( OnClick );

		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs != null && cs.IsValid() && cs.bNew && m_imgChest != null && m_rtLandingStart != null )
			StartCoroutine( LandingRoutine() );

		RefreshChest();
		UpdateNow();
	}

	public void AddEventCallback( OnChestSlotEvent cbk )
	{
		m_cbkEvent += cbk;
	}

	public void RemoveEventCallback( OnChestSlotEvent cbk )
	{
		m_cbkEvent -= cbk;
	}

	public void SetEnabled( bool bEnable )
	{
		if( m_button != null )
			m_button.interactable = bEnable;
	}

	public void SetShopContext( ShopManager.ShopContext shopContext )
	{
		m_shopContext = shopContext;
		UpdateNow();
	}

	//------------------------------------------------
	// Getters
	//------------------------------------------------
	public GameInventory.Chest GetChestType()
	{
		ChestSlotManager.ChestSlot cs = chestSlot;
		return cs != null ? cs.eChest : GameInventory.Chest.Count;
	}

	public Sprite GetChestSprite()
	{
		GameInventory.Chest eChest = GetChestType();
		if( eChest == GameInventory.Chest.Count )
			return null;

		SpriteArray arr = lwAssetHolder.GetArrayAssetElement<SpriteArray>( "FullCrate", 0 );
		return arr != null ? arr[ (int)m_pGame.GetChestDisplay( eChest, m_nSlot ) ] : null;
	}

	// Time left of a running timer, else the chest's whole wait.
	public string GetTimerText( bool bShort )
	{
		if( m_pGame == null || GetChestType() == GameInventory.Chest.Count )
			return string.Empty;

		string[] sUnits = bShort ? GameParams.localizationKeys.timeUnitShortTexts : GameParams.localizationKeys.timeUnitLongTexts;
		return m_pGame.langManager.GetTime( GetSecondsLeft(), sUnits );
	}

	// Price of the offer that skips the timer, e.g. "12<sprite name=RealCurrency>".
	public string GetPriceText()
	{
		ShopManager.ShopInfo info = GetSkipShopInfo();
		if( info == null || info.itemsSpend.Length == 0 )
			return string.Empty;

		GameInventory.GameItem price = info.itemsSpend[0];
		if( price.eType == GameInventory.ItemType.Currency )
			return price.nValue + "<sprite name=" + ( price.nIndex == (int)GameInventory.Currency.Real ? GameEnums.FontAsset.RealCurrency : GameEnums.FontAsset.SoftCurrency ) + ">";
		return price.nValue.ToString();
	}

	//------------------------------------------------
	// Actions (ChestSlotInfoPopup)
	//------------------------------------------------
	// Starts the chest's timer.
	public void OnClickUnlock()
	{
		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs == null || !cs.IsValid() || cs.IsStarted() )
			return;

		uint nWait = m_pGame.chestRewardManager.GetTimeWait( cs.eChest, m_nSlot );
		cs.nTimer = nTimeNow + nWait;
		m_pGame.network.ChestSlotUpdate( m_nSlot, cs, nWait );
		m_pGame.Save( GameSave.Context.ChestSlotInfoPopup );
		UpdateNow();
	}

	// Buys the chest shop offer; the timer ends in OnSkipTimer once the purchase is done.
	public void OnClickSkip()
	{
		ShopManager.ShopInfo info = GetSkipShopInfo();
		if( info == null )
			return;

		m_bSkipRequested = true;
		m_pGame.shop.TryToBuyItem( info, m_nSlot.ToString() );
	}

	// A chest shop purchase went through (LaunchMenu tells every slot); only the slot that asked
	// for it ends its timer.
	public void OnSkipTimer()
	{
		if( !m_bSkipRequested )
			return;

		m_bSkipRequested = false;
		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs == null || !cs.IsValid() )
			return;

		cs.nTimer = nTimeNow;
		m_pGame.network.ChestSlotUpdate( m_nSlot, cs, 0 );
		m_pGame.Save( GameSave.Context.ChestSlotInfoPopup );
		UpdateNow();
	}

	// Takes nSeconds off the running timer (rewarded ad).
	public void OnUpdateTimer( uint nSeconds )
	{
		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs == null || !cs.IsStarted() )
			return;

		uint nNow = nTimeNow;
		uint nLeft = cs.nTimer > nNow ? cs.nTimer - nNow : 0;
		cs.nTimer = nNow + ( nLeft > nSeconds ? nLeft - nSeconds : 0 );
		m_pGame.network.ChestSlotUpdate( m_nSlot, cs, nLeft > nSeconds ? nLeft - nSeconds : 0 );
		m_pGame.Save( GameSave.Context.ChestSlotInfoPopup );
		UpdateNow();
	}

	public void OnClickOpen()
	{
		OpenChest();
	}

	// A free chest opens without its timer.
	public void OnClickOpenFree()
	{
		OpenChest();
	}

	//------------------------------------------------
	// State
	//------------------------------------------------
	public void UpdateNow()
	{
		if( m_pGame == null )
			return;

		State eState = ComputeState();
		string sTimer = GetTimerText( true );

		if( m_txtTimer != null )
			m_txtTimer.text = sTimer;

		if( eState != m_eCurrentState )
		{
			m_eCurrentState = eState;
			RefreshChest();
			Raise( EventType.State );
		}

		if( sTimer != m_sTimerText )
		{
			m_sTimerText = sTimer;
			Raise( EventType.Texts );
		}

		m_fNextUpdateTime = Time.time + 1f;
	}

	private State ComputeState()
	{
		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs == null || !cs.IsValid() )
			return State.Empty;

		if( m_bIsInLandingAnimation )
			return State.Idle;

		uint nNow = nTimeNow;
		if( cs.IsStarted() )
		{
			if( cs.IsReady( nNow ) )
				return ( m_eCurrentState == State.Locked || m_eCurrentState == State.SkipTimer ) ? State.Unlocked : State.ReadyToOpen;

			return GetSkipShopInfo() != null ? State.SkipTimer : State.Locked;
		}

		if( m_pGame.chestRewardManager.GetTimeWait( cs.eChest, m_nSlot ) == 0 )
			return State.Free;

		return m_pGame.chestSlotManager.HasAnyWaitingSlot() ? State.WaitingUnlock : State.ReadyToUnlock;
	}

	private uint GetSecondsLeft()
	{
		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs == null || !cs.IsValid() )
			return 0;

		if( cs.IsStarted() )
		{
			uint nNow = nTimeNow;
			return cs.nTimer > nNow ? cs.nTimer - nNow : 0;
		}

		return m_pGame.chestRewardManager.GetTimeWait( cs.eChest, m_nSlot );
	}

	// The buyable chest shop offer whose chest-timer gain covers the time left with the least
	// time; without one that covers it, the largest one.
	private ShopManager.ShopInfo GetSkipShopInfo()
	{
		if( m_shopContext == null )
			return null;

		uint nLeft = GetSecondsLeft();
		ShopManager.ShopInfo best = null;
		int nBestValue = 0;
		for( int i = 0; i < m_shopContext.shopInfos.Count; ++i )
		{
			ShopManager.ShopInfo info = m_shopContext.shopInfos[i];
			if( !info.IsBuyable() )
				continue;

			int nValue = 0;
			for( int j = 0; j < info.itemsGet.Length; ++j )
			{
				if( info.itemsGet[j].eType == GameInventory.ItemType.Timer && info.itemsGet[j].nIndex == (int)GameInventory.Timer.Chest )
					nValue += info.itemsGet[j].nValue;
			}

			bool bCovers = nValue >= nLeft;
			bool bBestCovers = best != null && nBestValue >= nLeft;
			if( best == null
				|| ( bCovers && ( !bBestCovers || nValue < nBestValue ) )
				|| ( !bCovers && !bBestCovers && nValue > nBestValue ) )
			{
				best = info;
				nBestValue = nValue;
			}
		}
		return best;
	}

	private void RefreshChest()
	{
		if( m_imgChest != null )
		{
			Sprite sp = GetChestSprite();
			m_imgChest.gameObject.SetActive( sp != null );
			m_imgChest.overrideSprite = sp;
		}

		if( m_goStates != null )
		{
			for( int i = 0; i < m_goStates.Length; ++i )
			{
				if( m_goStates[i] != null )
					m_goStates[i].SetActive( i == (int)m_eCurrentState );
			}
		}
	}

	private void Raise( EventType eEvent )
	{
		if( m_cbkEvent != null )
			m_cbkEvent( eEvent );
	}

	//------------------------------------------------
	// Tap
	//------------------------------------------------
	// A chest ready to open is opened at once; any other chest opens the slot's popup.
	private void OnClick()
	{
		switch( m_eCurrentState )
		{
			case State.Empty:
			case State.Idle:
				return;

			case State.Unlocked:
			case State.ReadyToOpen:
				OnClickOpen();
				return;
		}

		GameMenu menu = m_pGame.context.currentMenu;
		if( menu == null || menu.GetPopup<ChestSlotInfoPopup>() != null )
			return;

		menu.OpenPopup<ChestSlotInfoPopup>( "LaunchMenu", (int)GameEnums.LaunchMenuPrefab.ChestSlotInfoPopup, ( ChestSlotInfoPopup popup ) => popup.Init( this ) );
	}

	private void OpenChest()
	{
		GameInventory.Chest eChest = m_pGame.chestSlotManager.UseItem( m_nSlot );
		if( eChest != GameInventory.Chest.Count )
			m_pGame.OpenChestMenu( m_nSlot, eChest );
		UpdateNow();
	}

	//------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------
	private void Update()
	{
		if( m_pGame != null && Time.time >= m_fNextUpdateTime )
			UpdateNow();
	}

	private System.Collections.IEnumerator LandingRoutine()
	{
		m_bIsInLandingAnimation = true;
		RectTransform rtChest = m_imgChest.rectTransform;
		Vector3 vEnd = rtChest.position;
		Vector3 vStart = m_rtLandingStart.position;
		float fStart = Time.time;
		while( Time.time - fStart < m_fLandingDuration )
		{
			rtChest.position = Vector3.Lerp( vStart, vEnd, ( Time.time - fStart ) / m_fLandingDuration );
			yield return null;
		}
		rtChest.position = vEnd;

		ChestSlotManager.ChestSlot cs = chestSlot;
		if( cs != null )
			cs.bNew = false;
		m_bIsInLandingAnimation = false;

		UpdateNow();
		Raise( EventType.Landing );
	}

	private void OnDestroy()
	{
		m_cbkEvent = null;
		if( m_button != null )
			m_button.onClick.RemoveListener( OnClick );
	}
}
