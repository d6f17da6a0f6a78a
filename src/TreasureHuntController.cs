/*
 * Drives the treasure-hunt map: the player picks a cell, the zone shaped by the current card's
 * difficulty is reserved on the server, a level is played, and the rewards the server returns are
 * revealed and opened. Control moves through network replies handled in OnNetworkEvent. The
 * start-cell reply leads to OnCellStart and LaunchGame. The end-cell reply builds m_treasureLst
 * and runs OnEndCell, the reveal animation, PopRewards, OnRewardAnimationEnd, OnEndReveal and
 * OnTreasureMenuClosed, ending in EndOfRewardSequence. m_bMapLocked blocks map input while a
 * request or sequence is in progress; the constructor sets it, and only calls such as SetMenu
 * clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TreasureHuntController
{	
    /// <summary>
    /// Seconds between the arming of the polling timer in CheckMapData and the request it sends.
    /// </summary>
    private const float					DELAY_BETWEEN_REQUESTS	= 30.0f;
    /// <summary>
    /// One revealed reward: its treasure type, the grid cell it was found in, and the items it
    /// grants.
    /// </summary>
    public class TreasureDef
    {
        public readonly TreasureType	m_eTreasureType;
        public readonly int				m_nCellIndex;
        public readonly GameInventory.GameItem[] m_gameItems;
        public readonly GameInventory.Chest 		m_eChest;

        /// <summary>
        /// A chest item is expanded into the chest's own reward list, with nIndex read as the Chest
        /// kind. Any other item is kept as a single-element array and tagged SingleCard.
        /// </summary>
        public TreasureDef(TreasureType eTreasureType, int nCellIndex, GameInventory.GameItem item)
        {
            m_eTreasureType = eTreasureType;
            m_nCellIndex = nCellIndex;
            m_gameItems = new GameInventory.GameItem[]{item};
            m_eChest= GameInventory.Chest.SingleCard;
            if(item.eType == GameInventory.ItemType.Chest)
            {
                m_eChest = (GameInventory.Chest) item.nIndex;	
                m_gameItems = GameSingleton.instance.chestRewardManager.GetRewards(m_eChest);
            }
        }
    }
    private TreasureHuntMenu				m_menu					= null;
    private GameSingleton					m_pGame					= null;
    /// <summary>
    /// Flattened grid index (y * width + x) of the clicked cell; -1 until a cell is chosen, which
    /// makes StartCurrentCell, EndCurrentCell and RefreshSelection do nothing.
    /// </summary>
    private int								m_nCurrentCell			= -1;
    private Vec2i							m_vCurrentCellPos		= Vec2i.zero;
    private TreasureHuntModel				m_model					 = null;
    /// <summary>
    /// A hunt with a new id is staged here and only replaces m_model in
    /// OnCloseEndTreasureHuntPopup, so the current map stays shown until the end-of-hunt sequence
    /// has run.
    /// </summary>
    private TreasureHuntModel				m_nextModel				 = null;
    private bool							m_bBigChestFoundByPlayer = false;
    /// <summary>
    /// Set when the server reports a hunt id other than the saved one, meaning the previous hunt
    /// has ended. It triggers the end-of-hunt popup.
    /// </summary>
    private bool							m_bMustShowBigChestFound = false;
    private TreasureHuntView				m_view					 = null;
    /// <summary>
    /// Offset lists indexed by the int value of CardAsset.DifficultyDisplay; a difficulty missing
    /// from the zones asset leaves its slot null.
    /// </summary>
    private List<Vec2i>[]					m_difficultyZones		 = null;
    /// <summary>
    /// Set by LaunchGame so that the next EndOfRewardSequence draws a new card instead of just
    /// redrawing the selection.
    /// </summary>
    private bool							m_bNeedShuffle			= false;
    private TreasureHuntShuffleController	m_shuffleController		= null;
    private ShopManager.ShopInfo			m_shopInfo				= null;
    /// <summary>
    /// Flattened grid indices of the whole selected zone, in the order they are sent to the server.
    /// OnCellStart relies on that order to match each returned status to its cell.
    /// </summary>
    private	List<int>						m_nCellIndexList		= new List<int>();
    private bool							m_bHasSelectionOutOfBounds = false;
    private bool							m_bMapLocked			= false;
    private bool							m_bCardShown			= false;
    private SoundItem						m_sound					= null;
    private bool							m_bHaveShowingCard		= false;
    private bool							m_bHaveSelectedNewCard  = false;
    
    private List<TreasureDef>				m_treasureLst			= null;
    /// <summary>
    /// Cursor into m_treasureLst. PopRewards sets it to -1 and the reveal loop pre-increments it;
    /// the chest-opening loop restarts it at 0.
    /// </summary>
    private int								m_nCurrentOpenChest		= 0;

    private bool							m_bGameCancelled		= false;

    /// <summary>
    /// Jackpot increments keyed by "tier-quality" strings, each array indexed by LevelGoals.Kind.
    /// </summary>
    private Dictionary<string, int[]>       m_personalRules         = new Dictionary<string, int[]>();    

    /// <summary>
    /// Time.time at which CheckMapData may poll the server; -1 means the timer is not armed.
    /// </summary>
    private float							m_fStartAskCurrentTreasureHunt = -1;

    /// <summary>
    /// Registers for network and shop events, then builds m_difficultyZones from the
    /// "TreasureHuntZones" asset. The map starts locked until SetMenu is called.
    /// </summary>
    public TreasureHuntController()
    {
		m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

        m_pGame.network.AddResultCallback(OnNetworkEvent);
        m_pGame.shop.AddGetItemsCallback(OnShopGetItems);

		m_difficultyZones = new List<Vec2i>[Enum.GetValues(typeof(CardAsset.DifficultyDisplay)).Length];
		TextAsset data = lwAssetHolder.GetArrayAssetElement<TextAsset>("TreasureHuntZones", 0);
		List<object> lst = lwJSON.Deserialize(data.text) as List<object>;
		for(int i = 0; i < lst.Count; i++)
		{
			Dictionary<string, object> dic = lst[i] as Dictionary<string, object>;
			// An unparsable difficulty falls back to Novice, so a later entry with the same
			// difficulty replaces the earlier list.
			CardAsset.DifficultyDisplay eDiff = lwParseTools.ParseEnumSafe<CardAsset.DifficultyDisplay>(lwDicTools.GetValueString(dic, "Difficulty"), CardAsset.DifficultyDisplay.Novice);
			List<object> zones = lwDicTools.GetValueList(dic, "Zone");
			m_difficultyZones[(int)eDiff] = new List<Vec2i>(zones.Count);
			for(int ii = 0; ii < zones.Count; ii++)
			{
				Dictionary<string, object> zone = zones[ii] as Dictionary<string, object>;
				m_difficultyZones[(int)eDiff].Add(new Vec2i(lwDicTools.GetValueInt32(zone, "x"), lwDicTools.GetValueInt32(zone, "y")));
			}
		}

		m_shuffleController= new TreasureHuntShuffleController();

        m_bMapLocked = true;
    }
    
    /// <summary>
    /// The size properties read m_model directly and need a model to have been received.
    /// </summary>
    public int nGridWidth {get {return m_model.nWidth;}}
    public int nGridHeight {get {return m_model.nHeight;}}
    public bool bHasCurrentGrid {get {return (m_model != null && m_model.nTreasureHuntId >= 0);}}

    public TreasureHuntShuffleController shuffleController {get {return m_shuffleController;}}
    public ShopManager.ShopInfo	shopInfo				  {get {return m_shopInfo;}}
    
    /// <summary>
    /// Created lazily from the current model; ChangeModel keeps it in step with later models.
    /// </summary>
    public TreasureHuntView view
	{
		get
		{
			if(m_view == null)
			{				
				m_view = new TreasureHuntView(m_model, m_menu, OnBlockClick);
			}
			return m_view;
		}
	}

    public bool bMapLocked              { get { return m_bMapLocked; } }
	public bool bHaveSelectedNewCard	{ get { return m_bHaveSelectedNewCard; } }
    public bool bCardShown              { get { return m_bCardShown; } }

    /// <summary>
    /// Only the shuffle card id is persisted; ReadTreasureHuntData restores it.
    /// </summary>
    public string GetTreasureHuntData()
	{
		return m_shuffleController.nCardId.ToString();
	}

	public void ReadTreasureHuntData(string sData)
	{
		if(!string.IsNullOrEmpty(sData))
		{
			int nCardId = lwParseTools.ParseIntSafe(sData, 0);
			// The card is set again only when the stored id differs, which avoids resetting an
			// unchanged card.
			if(nCardId != m_shuffleController.nCardId)
			{
				m_shuffleController.SetCard(nCardId, true);
			}
		}
	}

    public void ResetTimeAskCurrent()
    {
        m_fStartAskCurrentTreasureHunt = -1f;
    }

    /// <summary>
    /// Two-phase poll: the first call arms the timer 30 seconds ahead, and a call after that
    /// deadline requests the current hunt and disarms it. Nothing is sent while the map is locked
    /// or the menu sleeps, and RefreshCurrent also disarms the timer when any reply arrives.
    /// </summary>
    public void CheckMapData()
    {
        if(m_fStartAskCurrentTreasureHunt < 0f)
        {
            m_fStartAskCurrentTreasureHunt = Time.time + DELAY_BETWEEN_REQUESTS;
        }
        else if(Time.time > m_fStartAskCurrentTreasureHunt && !m_bMapLocked && !m_menu.bIsSleeping)
        {
            m_pGame.network.TreasureHuntGetCurrent();
            m_fStartAskCurrentTreasureHunt = -1f;
        }
    }

    /// <summary>
    /// Unregisters the constructor's callbacks and drops the references; network and shop events
    /// keep reaching this object until this runs.
    /// </summary>
    public void Destroy()
    {
        if(m_pGame != null && m_pGame.shop != null)
        {
            m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
        }
        if(m_view != null)
        {
            m_view.Destroy();
            m_view = null;
        }
        m_model = null;
        if(m_pGame.network != null)
        {
            m_pGame.network.RemoveResultCallback(OnNetworkEvent);
        }
        if(m_shuffleController != null)
        {
            m_shuffleController.Destroy();
            m_shuffleController = null;
        }
        m_pGame = null;
        m_difficultyZones = null;
        m_menu = null;
        m_shopInfo = null;
    }

    /// <summary>
    /// Attaching the menu is what unlocks the map for input.
    /// </summary>
    public void SetMenu(TreasureHuntMenu menu)
    {
        m_menu = menu;
        if(m_view != null)
        {
            m_view.SetMenu(m_menu);
        }
        if(m_shuffleController != null)
        {
            m_shuffleController.SetMenu(m_menu);
		}
		m_bMapLocked = false;
    }

	public bool IsInitDone()
	{
		return m_model != null && m_shuffleController != null;
	}

	/// <summary>
	/// s[0] holds a card id. With more entries the card is applied and the card dialog gets
	/// ShuffleWaitCallBack. With a single entry the callback is cleared.
	/// </summary>
	public void SetCheatInfo(string[] s)
	{
		int nCardId = int.Parse(s[0]);
		if(s.Length > 1)
		{
			m_shuffleController.SetCard(nCardId, false);
			m_bHaveShowingCard = true;
			m_shuffleController.view.canHideCardDlg = ShuffleWaitCallBack;
		}
		else
		{
			m_shuffleController.view.canHideCardDlg = null;
			m_bCardShown = false;
		}
	}

	public void StopCardWaiting()
	{
		m_bHaveShowingCard = false;
	}

	/// <summary>
	/// Records that the card dialog has been shown and reports whether waiting is still requested;
	/// StopCardWaiting clears that request.
	/// </summary>
	private bool ShuffleWaitCallBack()
	{
        m_bCardShown = true;
		return m_bHaveShowingCard;
	}

	/// <summary>
	/// Computes the flattened index and the reveal zone for a grid position. For example, (3, 2) on
	/// a 10-wide grid gives cell 23. Each zone cell goes into m_nCellIndexList in the same
	/// row-major way.
	/// </summary>
	private void SetCurrentCell(Vec2i vCardPos, bool bNewShape = false)
	{
		int nCellIndex = vCardPos.y * nGridWidth + vCardPos.x;
		List<Vec2i> zone = GetZone(vCardPos);
        m_vCurrentCellPos = vCardPos;
		m_nCurrentCell = nCellIndex;
		if(m_view != null)
		{
			m_view.DisplayRevealZone(zone, bNewShape);
		}

		m_nCellIndexList.Clear();
		for(int i = 0; i < zone.Count; i++)
		{
			// Out-of-bounds zone cells are still converted, so the list can hold indices outside
			// the grid; StartCurrentCell asks for confirmation in that case.
			m_nCellIndexList.Add(zone[i].y * nGridWidth + zone[i].x);
		}
	}

	/// <summary>
	/// Ignored while the map is locked or before multiplayer is unlocked in the tutorial.
	/// </summary>
	void OnBlockClick(Vec2i vCardPos)
	{
		if(!m_bMapLocked && m_pGame.tutoManager.IsMultiUnlocked())
		{
			m_bHaveSelectedNewCard = true;
			SetCurrentCell(vCardPos);
		}
	}

	/// <summary>
	/// The zone is the clicked cell followed by each offset for the card's displayed difficulty.
	/// For example, clicking (0, 5) with an offset of (-1, 0) adds (-1, 5) and sets
	/// m_bHasSelectionOutOfBounds. The flag is reset on every call, so it always describes the
	/// latest zone.
	/// </summary>
	private List<Vec2i> GetZone(Vec2i vCellPos)
	{
		List<Vec2i> result = new List<Vec2i>();
		result.Add(vCellPos);	// The first tile is always revealed

		m_bHasSelectionOutOfBounds = false;
		if(m_shuffleController.cardModel != null)	// Tuto play do not have card
		{
			List<Vec2i> idxCellLst = m_difficultyZones[(int)m_shuffleController.cardModel.eDifficultyDisplayed];
			for(int i = 0; i < idxCellLst.Count; i++)
			{
				Vec2i vIdxPos = vCellPos + idxCellLst[i];
				if(vIdxPos.x < 0 || vIdxPos.y < 0 || vIdxPos.x >= nGridWidth || vIdxPos.y >= nGridHeight)
				{
					m_bHasSelectionOutOfBounds = true;
				}
				result.Add(vIdxPos);
			}
		}
		return result;
	}

	/// <summary>
	/// Needs a chosen cell, a card and a non-empty zone. Input is disabled and the map locked until
	/// the TreasureHuntStartCell reply arrives.
	/// </summary>
	public void StartCurrentCell()
	{
		if(m_nCurrentCell >= 0 && m_shuffleController.cardModel != null && m_nCellIndexList.Count > 0)
		{
			if(m_bHasSelectionOutOfBounds)
			{
				m_menu.OpenPopup<GenericConfirmPopup>(GameEnums.MenuPrefab.GenericConfirmPopup, delegate(GenericConfirmPopup menu)
				{
					menu.Init();
					menu.SetTitle(m_pGame.langManager.GetString(GameParams.localizationKeys.sCrossBorder));
					menu.buttonYes.onClick.AddListener(() => {
						m_pGame.SetEventSystemEnabled(false);
						m_bMapLocked = true;
						m_pGame.network.TreasureHuntStartCell(m_model.nTreasureHuntId, m_nCellIndexList);
					});
				});
			}
			else
			{
				m_pGame.SetEventSystemEnabled(false);
				m_bMapLocked = true;
				m_pGame.network.TreasureHuntStartCell(m_model.nTreasureHuntId, m_nCellIndexList);
			}
		}
	}

    /// <summary>
    /// Reports the played cell to the server with the card and score. bCancelled is kept so
    /// OnEndCell skips the reveal when the reply arrives.
    /// </summary>
    public void EndCurrentCell(bool bRevealed, bool bCancelled, int nScore = 0, int nScoreGoal = -1)
    {
        if(m_nCurrentCell >= 0 && m_nCellIndexList.Count > 0)
        {
            m_bMapLocked = true;
            m_bGameCancelled = bCancelled;
            m_pGame.network.TreasureHuntEndCell(m_model.nTreasureHuntId, bRevealed, m_shuffleController.nCardId, m_shuffleController.nCardTier, m_shuffleController.eCardRarity, nScore, nScoreGoal);
            m_pGame.SetEventSystemEnabled(false);
        }
	}

	void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		switch(msg.eMethod)
		{
			case NetworkManager.RequestMethod.TreasureHuntGetCurrent:
			{
				if(!msg.HasError())
				{
                    // Personal jackpot rules only come with the current-hunt reply.
                    SetPersonalJackpotRules(msg.GetParamDictionary("aPersonalJackpot"));
					RefreshCurrent(msg);
				}
            }
            break;

			case NetworkManager.RequestMethod.TreasureHuntStartCell:
			{
				// Re-enabled on both success and failure, undoing the disable done in
				// StartCurrentCell.
				m_pGame.SetEventSystemEnabled(true);
				if(!msg.HasError())
				{
					RefreshCurrent(msg);
					OnCellStart(msg.GetParamListAsIntArray("eCellStatusList"));
				}
				else
				{
					OnNetError();
				}
			}
			break;
			
			case NetworkManager.RequestMethod.TreasureHuntEndCell:
			{
				// Cleared before parsing, so a failed reply leaves no stale treasures for the
				// reward sequence.
				m_treasureLst = null;
				m_nCurrentOpenChest = 0;
				if(!msg.HasError())
				{
					m_treasureLst = new List<TreasureDef>();
					// bIsFromEndCell stops RefreshCurrent from switching hunts in the middle of
					// the reward sequence; EndOfRewardSequence does that switch later.
					RefreshCurrent(msg, true);
                    m_bBigChestFoundByPlayer = false;
                    List<object> rewards = msg.GetParamList("aRewards");
					if(rewards != null && rewards.Count > 0)
					{
						for(int i = 0; i < rewards.Count; i++)
						{
							Dictionary<string, object> reward = rewards[i] as Dictionary<string, object>;
							if(reward != null)
							{
								TreasureType eTreasureType = (TreasureType) lwDicTools.GetValueInt32(reward, "eTreasureType");
								int nCellIndex = lwDicTools.GetValueInt32(reward, "nCellIndex");
								int nType = lwDicTools.GetValueInt32(reward, "eType");
								// For card rewards the server sends a quality in nIndex, and the
								// client replaces it with the id of a random card of that quality
								// from the unlocked tiers.
								if(nType == (int)GameInventory.ItemType.Card)
								{
									CardAsset.Quality eQuality = (CardAsset.Quality)lwDicTools.GetValueInt32(reward, "nIndex");
									CardModel[] cards = m_pGame.cardManager.GetCardsFromUnlockedTiersAndQuality(eQuality);
									int nIdx = UnityEngine.Random.Range(0, cards.Length);
									reward["nIndex"] = cards[nIdx].GetId();
								}
								GameInventory.GameItem item = new GameInventory.GameItem(reward);
								m_treasureLst.Add(new TreasureDef(eTreasureType, nCellIndex, item));
                                if (eTreasureType == TreasureType.BigChest)
                                {
                                    m_bBigChestFoundByPlayer = true;
                                }
                            }
						}
					}
					bool bWon = msg.GetParamBool("bWon");
					OnEndCell(bWon, msg.GetParamListAsIntArray("aCells"));
				}
				else
				{
					m_menu.EndRewards(false);
					OnNetError();
				}
			}
			break;
		}
	}

	/// <summary>
	/// Every reply that carries the hunt state passes through here. When another hunt is pending
	/// and the menu is awake, the end-of-hunt flow is shown; otherwise the view and menu are
	/// refreshed in place.
	/// </summary>
	private void RefreshCurrent(NetworkManager.NetMessage msg, bool bIsFromEndCell = false)
	{
		int nId = msg.GetParamInt32("nTreasureHuntId");
        m_fStartAskCurrentTreasureHunt = -1;
        string sGridData = msg.GetParamString("sGridData");
		int nWidth = msg.GetParamInt32("nWidth");
		int nHeight = msg.GetParamInt32("nHeight");
		string sMainReward = msg.GetParamString("sMainReward");
		string sFoundReward = msg.GetParamString("sFoundReward");
		Dictionary<string, object> dicMessages = msg.GetParamDictionary("aMessages");
		OnTreasureHuntReceived(nId, nWidth, nHeight, sGridData, sMainReward, sFoundReward, dicMessages);
        if(!bIsFromEndCell && m_menu != null && !m_menu.bIsSleeping && (m_nextModel != null || m_bMustShowBigChestFound))
		{
			ShowNextTreasureHunt();
		}
		else
		{
			if(m_model != null && m_model.nTreasureHuntId >= 0 && m_menu != null)
			{
				view.Refresh();
			}
			if(m_menu != null)
			{
				m_menu.Refresh();
			}
		}
	}

	/// <summary>
	/// A saved id of -1 means no hunt was seen before, so only a real change of id flags the
	/// previous hunt as finished. A new model replaces a missing one at once, a different id is
	/// staged in m_nextModel, and the same id only updates the grid.
	/// </summary>
	private void OnTreasureHuntReceived(int	nId, int nWidth, int nHeight, string sGridData, string sMainReward, string sFoundReward, Dictionary<string, object> dicMessages)
	{
		if(m_pGame.save.m_nTreasureHuntId >= 0 && nId != m_pGame.save.m_nTreasureHuntId)
		{
			m_bMustShowBigChestFound = true;
		}
		m_pGame.save.m_nTreasureHuntId = nId;
		m_pGame.Save(GameSave.Context.OnTreasureHuntReceived);
		if(m_model == null)
		{
			m_model = new TreasureHuntModel(nId, nWidth, nHeight, sGridData, sMainReward, sFoundReward, dicMessages);
			if(m_view != null)
			{
				m_view.ChangeModel(m_model);
			}
		}
		else if(m_model.nTreasureHuntId != nId)
		{
			m_nextModel = new TreasureHuntModel(nId, nWidth, nHeight, sGridData, sMainReward, sFoundReward, dicMessages);
		}
		else
		{
			m_model.SetGridData(sGridData, sMainReward, sFoundReward, dicMessages);
        }
    }

    /// <summary>
    /// The status array lines up with m_nCellIndexList. Non-free positions go to notPlayableCells
    /// as selection positions (for the view), while free ones go to playableCells as grid indices
    /// (for the retry). Example: statuses [Free, Locked, Free] for cells [23, 24, 33] unselect
    /// position 1 and retry with [23, 33].
    /// </summary>
    private void OnCellStart(int[] nCellStatusArray)
    {
        if (nCellStatusArray != null && nCellStatusArray.Length > 0)
        {
            int nFailed = 0;
            List<int> playableCells = new List<int>();
            List<int> notPlayableCells = new List<int>();
            for (int i = 0; i < nCellStatusArray.Length; i++)
            {
                TreasureCellStatus treasureCellStatus = (TreasureCellStatus)nCellStatusArray[i];
                if (treasureCellStatus != TreasureCellStatus.Free)
                {
                    notPlayableCells.Add(i);
                    nFailed++;
                }
                else
                {
                    playableCells.Add(m_nCellIndexList[i]);
                }
            }
            if (notPlayableCells.Count > 0 && m_view != null)
            {
                m_view.UnselectCellInSelection(notPlayableCells);
            }
            // Every cell in the zone is taken, so the reward sequence is closed at once to restore
            // the menus and unlock the map.
            if (nFailed >= nCellStatusArray.Length)
            {
                ShowErrorPopup(GameParams.localizationKeys.sAlreadyLockedTextId);
                EndOfRewardSequence();
                m_menu.playButton.interactable = true;
                return;
            }

            if (nFailed > 0)
            {
                m_menu.OpenPopup<GenericConfirmPopup>(GameEnums.MenuPrefab.GenericConfirmPopup, delegate (GenericConfirmPopup menu)
                {
                    menu.Init();
                    menu.SetTitle(m_pGame.langManager.GetString(GameParams.localizationKeys.sLockContinueTextId));
                    menu.buttonYes.onClick.AddListener(() =>
                        {
                            // The retry reserves only the free cells, through another
                            // TreasureHuntStartCell request.
                            m_nCellIndexList = playableCells;
                            StartCurrentCell();
                        });
                    menu.buttonNo.onClick.AddListener(() =>
                    {
                        // Declining reports the cell as cancelled, so the reply goes straight to
                        // EndOfRewardSequence without a reveal.
                        EndCurrentCell(false, true);
                        m_menu.playButton.interactable = true;
                    });
                });
            }
            else
            {
                LaunchGame();
            }
        }
    }

	private void OnNetError()
	{
		m_pGame.SetEventSystemEnabled(true);
		m_bMapLocked = false;
		ShowErrorPopup(GameParams.localizationKeys.sNetErrorTextId);
	}

	/// <summary>
	/// All treasure items are flattened into one array and granted locally. The array is passed by
	/// ref, and whatever GiveRewards leaves in it is sent with the claim. A cancelled game then
	/// only closes the sequence; a loss ends the rewards without animation.
	/// </summary>
	private void OnEndCell(bool bWon, int[] cells)
	{
		if(m_treasureLst != null && m_treasureLst.Count > 0)
		{
			List<GameInventory.GameItem> itemLst = new List<GameInventory.GameItem>(m_treasureLst.Count);
			for(int i = 0; i < m_treasureLst.Count; i++)
			{
				itemLst.AddRange(m_treasureLst[i].m_gameItems);
			}
			GameInventory.GameItem[] items = itemLst.ToArray();
			m_pGame.GiveRewards(ref items, "TreasureHunt", null, "TreasureReward", false, true);
			m_pGame.network.TreasureHuntClaimRewards(m_model.nTreasureHuntId, items);
		}
		if(m_bGameCancelled)
		{
			EndOfRewardSequence();
		}
		else
		{
            m_menu.PrepareRewards();
            if (bWon)
            {
                m_sound = m_pGame.sound.PlayMenuUI(SoundManager.Menu.ExpToHeaderLoop, true, true);
                if (m_view != null)
                {
                    // PopRewards runs once the reveal animation completes.
                    m_view.StartRevealAnimation(cells, m_treasureLst, PopRewards);
                }
            }
            else
            {
                m_menu.EndRewards(false);
            }
		}
	}

	private void OpenTreasure(TreasureDef treasure, bool bLast)
	{
		m_menu.OpenPopup<OpenRewardMenu>(GameEnums.MenuPrefab.OpenReward, delegate(OpenRewardMenu menu) {
			menu.Init(treasure.m_eChest, treasure.m_gameItems, false, OnTreasureMenuClosed, !bLast);
		});
	}

	/// <summary>
	/// Walks m_treasureLst from m_nCurrentOpenChest, opening one chest popup at a time. The popup's
	/// close callback comes back here for the next chest, and non-chest entries are skipped by
	/// recursion. bLast is true for the final index. When the list is exhausted the rewards end.
	/// </summary>
	private void OnTreasureMenuClosed(GameInventory.GameItem[] gameItems)
	{
		if(m_treasureLst != null && m_nCurrentOpenChest < m_treasureLst.Count)
		{
			if(m_treasureLst[m_nCurrentOpenChest].m_eTreasureType == TreasureType.CommonChest || m_treasureLst[m_nCurrentOpenChest].m_eTreasureType == TreasureType.RareChest)
			{
				OpenTreasure(m_treasureLst[m_nCurrentOpenChest], (m_nCurrentOpenChest + 1 >= m_treasureLst.Count));
				m_nCurrentOpenChest++;
			}
			else
			{
				m_nCurrentOpenChest++;
				OnTreasureMenuClosed(null);
			}
		}
		else
		{
			m_menu.EndRewards(true);
		}
	}

	/// <summary>
	/// Restores the head and foot menus and unlocks input. It then does exactly one of three
	/// things, in priority order: switch to a finished hunt's successor, shuffle a new card after a
	/// played game, or redraw the current selection.
	/// </summary>
	public void EndOfRewardSequence()
	{
        m_pGame.footMenu.Enable(true);
        m_pGame.headMenu.Enable(true);
        m_pGame.headMenu.PlayState(HeadMenu.AnimState.Show);
        m_menu.m_bShowFootMenu = true;
        m_menu.m_bShowHeadMenu = true;
		m_bGameCancelled = false;
        if (m_bMustShowBigChestFound || m_nextModel != null)
        {
            ShowNextTreasureHunt();
        }
        else if (m_bNeedShuffle)
		{
            m_bNeedShuffle = false;
			if(m_view != null)
			{
				m_view.DisplayRevealZone(null);
			}
			// Clearing the reveal zone first keeps the old selection from showing while the new
			// card is drawn.
			m_shuffleController.LaunchShuffle(GameInventory.Shuffle.Count);
		}
		else
		{
			RefreshSelection();
		}
		m_pGame.SetEventSystemEnabled(true);
		m_bMapLocked = false;
	}

	private void PopRewards()
	{
		if(m_sound != null)
		{
			m_sound.Stop();
		}
        m_bMapLocked = true;
        // The cursor starts at -1 because OnRewardAnimationEnd increments it before use, so the
        // first treasure played is index 0.
        m_menu.InitRewardsAnimation(m_treasureLst.Count);
        m_nCurrentOpenChest = -1;
        OnRewardAnimationEnd();
    }

    /// <summary>
    /// Called once per finished reveal animation. After the last treasure, the flow waits for any
    /// key or click before opening chests.
    /// </summary>
    public void OnRewardAnimationEnd()
    {
        m_nCurrentOpenChest++;
        if (m_treasureLst != null && m_treasureLst.Count > m_nCurrentOpenChest)
        {
            m_menu.PlayRevealRewardAnimation(m_treasureLst[m_nCurrentOpenChest]);
        }
        else
        {
            m_menu.StopRewardAnimation();
            m_pGame.SetEventSystemEnabled(true);
            m_menu.StartCoroutine(WaitForInput());
        }
    }

    private IEnumerator WaitForInput()
    {
        // Input.anyKeyDown is true only in the frame a key or mouse button goes down, so this
        // polls once per frame.
        while(!Input.anyKeyDown)
        {
            yield return null;
        }
        OnEndReveal();
    }

    private void OnEndReveal()
    {
        m_pGame.SetEventSystemEnabled(true);
        m_nCurrentOpenChest = 0;
        if (m_treasureLst != null)
        {
            // Iterates backwards so RemoveAt does not shift entries still to be checked; only
            // common and rare chests are kept for the opening popups.
            for (int i = m_treasureLst.Count - 1; i >= 0; i--)
            {
                if (m_treasureLst[i].m_eTreasureType != TreasureType.CommonChest && m_treasureLst[i].m_eTreasureType != TreasureType.RareChest)
                {
                    m_treasureLst.RemoveAt(i);
                }
            }
        }
        OnTreasureMenuClosed(null);
    }

    private void ShowNextTreasureHunt()
    {
        if (m_bMustShowBigChestFound)
        {
            // The popup variant depends on whether this player's own end-cell rewards included the
            // big chest.
            ShowGenericPopup(!m_bBigChestFoundByPlayer ? GameEnums.MenuPrefab.TH_BigChestFound : GameEnums.MenuPrefab.TH_BigChestFoundByPlayer, OnCloseEndTreasureHuntPopup);
        }
        else
        {
            OnCloseEndTreasureHuntPopup();
        }
    }

    /// <summary>
    /// Clears both end-of-hunt flags and, when a staged model exists, makes it current and redraws
    /// the view and menu for the new hunt.
    /// </summary>
    private void OnCloseEndTreasureHuntPopup()
    {
        m_pGame.network.TreasureHuntLeaderboardAskRewards();
        m_bMustShowBigChestFound = false;
        m_bBigChestFoundByPlayer = false;
        if (m_nextModel != null)
        {
            m_model = m_nextModel;
            m_nextModel = null;
            if (m_view != null)
            {
                m_view.ChangeModel(m_model);
                m_view.Refresh();
            }
            m_menu.Refresh(true);
        }
    }
    
    public void RefreshSelection(bool bNewShape = false)
	{
		if(m_nCurrentCell >= 0)
		{
			SetCurrentCell(m_vCurrentCellPos, bNewShape);
		}
	}

	/// <summary>
	/// Does nothing until the shop price is known. It pays the first spend item, locks the map,
	/// arranges a shuffle for later, and then loads the level over a frame.
	/// </summary>
	void LaunchGame()
	{
		if(m_shopInfo != null)
		{
            // Prepare animation
			m_bMapLocked = true;
			m_bNeedShuffle = true;
            if (m_view != null)
            {
                m_view.CenterToCell(m_vCurrentCellPos);
            }
            
			GameInventory.GameItem toRemove = m_shopInfo.itemsSpend[0];
			m_pGame.inventory.RemoveItem(toRemove);
			m_pGame.tracking.EventItemOut("TreasureHunt", null, toRemove, "TreasureHunt");

			m_pGame.context.m_bOnlineMode = true;
			m_menu.m_bFromInGame = true;
			m_menu.playButton.interactable = false;

      m_menu.StartCoroutine(PlayCardAsync(m_shuffleController.cardModel));
		}
	}

  /// <summary>
  /// Picks a random grid from the card's collection, rotates it by eGridAngle quarter turns (a
  /// value of 2 gives 180 degrees), and builds the level from it. After one frame it closes the
  /// curtains into the core loop.
  /// </summary>
  IEnumerator PlayCardAsync(CardModel cardModel)
  {   
    int gridIndex;
    GridModel gridModel = GameSingleton.instance.gridCollectionManager.GetRandomGrid(cardModel.nGridCollectionIdx, out gridIndex);
    gridModel.RotateAndFlip((int)cardModel.eGridAngle * 90);

    Level.OptionDataDictionary levelOptions;
    cardModel.FillOptions(out levelOptions);
    LevelModel levelModel = new LevelModel();
    levelModel.Init(gridModel);
    levelModel.optionsDataDictionary = levelOptions;

    m_pGame.context.SetCurrentLevelModel(levelModel, cardModel, cardModel.nGridCollectionIdx, gridIndex, false, true);

    yield return null;

    m_pGame.headMenu.PlayState(HeadMenu.AnimState.Hide);
    m_pGame.stats.StartLevel(false, m_pGame.GetScorePrefillPoints());
    m_pGame.Save(GameSave.Context.THPlayCardAsync);
    m_pGame.curtains.Close(CurtainsTransition.TargetScene.Game, delegate()
    {
      m_pGame.ChangeState(GameState.StateType.CORELOOP);
    }, true, 0.0f, CurtainsTransition.AnimType.Wipe);
  }
  
	void ShowErrorPopup(string sTextId)
	{
		m_menu.OpenPopup<GenericInfoPopup>(GameEnums.MenuPrefab.GenericInfoPopup, delegate(GenericInfoPopup menu) {
			string title = lwSingleton<lwLanguageManager>.instance.GetString(sTextId);
			menu.SetTitle(title);
		});
	}

    public void ShowGenericPopup(GameEnums.MenuPrefab ePopupType, Action onCloseCbk = null)
    {
        m_menu.OpenPopup<GenericInfoPopup>(ePopupType, delegate (GenericInfoPopup menu)
        {
            if (onCloseCbk != null)
            {
                menu.SetCloseCallback(onCloseCbk);
            }
        });
    }

    public TreasureReward GetTreasureMainReward(TreasureType eTreasureType)
    {
        if (m_model == null)
        {
            return null;
        }
        return m_model.GetTreasureMainReward(eTreasureType);
    }

    /// <summary>
    /// Maps a click on the big map to a grid cell. The local point is centred on the rect, so x is
    /// shifted by half the width, and y is flipped so row 0 is at the top. Example: an 800-wide
    /// rect and a click at x = 200 give fX = 0.75, so column 15 of a 20-wide grid.
    /// </summary>
    public void OnPointerClick(Vector2 pos1)
	{
		if(m_bMapLocked || !m_menu.CanZoomOnMap())
		{
			return;
		}

		Vector2 clickPos;
		RectTransform rt = m_menu.bigMapRT;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, pos1, Camera.main, out clickPos))
        {
            return;
        }
        float fX = (clickPos.x + rt.rect.width / 2) / rt.rect.width;
        float fY = (rt.rect.height / 2 - clickPos.y) / rt.rect.height;
        Vector2 vViewportClickPos = new Vector2(fX, fY);
        int nIndexX = (int)(fX * nGridWidth);
        int nIndexY = (int)(fY * nGridHeight);
        if (m_view != null)
        {
            m_view.SetZoomedPosition(vViewportClickPos);
        }
        SetCurrentCell(new Vec2i(nIndexX, nIndexY));
    }

    public void GoBackToOverview()
    {
        if(m_view != null)
        {
            m_view.GoBackToOverview();
        }
    }

	/// <summary>
	/// Takes only the first shop info of the first context, and only when that context is the
	/// multiplayer game; other contexts leave the price unchanged.
	/// </summary>
	void OnShopGetItems(string[] sContextIds, ShopManager.ShopContext[] shopContexts)
	{
		if(sContextIds != null && sContextIds.Length > 0 && sContextIds[0] == ShopManager.ContextType.MultiplayerGame.ToString())
		{
			if(shopContexts != null && shopContexts.Length > 0 && shopContexts[0].shopInfos != null && shopContexts[0].shopInfos.Count > 0)
			{
				m_shopInfo = shopContexts[0].shopInfos[0];
				if(m_menu != null)
				{
					m_menu.RefreshGamePrice();
				}
			}
		}
	}

	/// <summary>
	/// Each entry whose value is a list becomes an int array under the same key, overwriting any
	/// earlier array. Keys missing from the new data keep their old values.
	/// </summary>
	private void SetPersonalJackpotRules(Dictionary<string, object> rules)
    {
        if(rules == null)
        {
            return;
        }
        foreach(KeyValuePair<string, object> rule in rules)
        {
            List<object> values = rule.Value as List<object>;
            if(values != null)
            {
                int[] scores = new int[values.Count];
                for(int i = 0; i < values.Count; i++)
                {
                    scores[i] = lwConvertTools.ToInt32(values[i], 0);
                }
                m_personalRules[rule.Key] = scores;
            }
        }
    }

    /// <summary>
    /// Row key joins the card's tier index and quality with a dash: tier 2 and quality 1 read row
    /// "2-1", indexed by the reached goal kind.
    /// </summary>
    public int GetPersonalJackPotIncrement(LevelGoals.Kind goalLevelReached)
    {
        string sRow = m_shuffleController.cardModel.nTierIndex + "-" + (int)m_shuffleController.cardModel.eQuality;
        return m_personalRules[sRow][(int)goalLevelReached];
    }

    public List<TreasureHuntMessage> GetUnsentMessages()
    {
        return m_model.GetUnsentMessages();
    }
}
