/*
 * Models a grid-based treasure hunt. TreasureHuntModel decodes a run-length hex grid string,
 * per-cell found-reward records and main-reward summaries into TreasureCell and TreasureReward
 * objects. It also turns a time-keyed message dictionary into TreasureHuntMessage subclasses that
 * build localized text, and queues new ones in an unsent list that GetUnsentMessages drains.
 * TreasureHuntShuffleController picks a random unlocked card, first choosing a difficulty and then
 * a card within it. It writes the card id to the save and has the view animate the shuffle once a
 * menu is attached and awake. SetMenu must run before LaunchShuffle is called with a real shuffle
 * type, because that path uses m_menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class THMessageCompletion : TreasureHuntMessage
{
  int m_nCompletion;

  public THMessageCompletion(UInt32 eDeltaMessageTime, Dictionary<string, System.Object> dicParam) : base(eDeltaMessageTime)
  {
    m_eMessageType = TreasureMessageType.TreasureHuntCompletion;
    m_nCompletion = lwDicTools.GetValueInt32(dicParam, "nCompletion", 0);
  }

  public override string GetMessage(lwLanguageManager langMng)
  {
    string sMessage = langMng.GetString(GameParams.localizationKeys.sInfoPercentFoundTextId);
    // The shown number is 100 minus the stored completion, so nCompletion 30 fills %VALUE% with
    // 70.
    sMessage = sMessage.Replace("%VALUE%", (100-m_nCompletion).ToString());
    return GetMessageTime()+sMessage;
  }
}

public class THMessageDiscovered : TreasureHuntMessage
{
  TreasureType m_eTreasureType;
  int m_nUserId;
  string m_sName;

  public THMessageDiscovered(UInt32 eDeltaMessageTime, Dictionary<string, System.Object> dicParam) : base(eDeltaMessageTime)
  {
    m_eMessageType = TreasureMessageType.MainTreasureDiscovered;
    m_nUserId = lwDicTools.GetValueInt32(dicParam, "nUserId", 0);
    m_sName = lwDicTools.GetValueString(dicParam, "sName", null);
    m_eTreasureType = (TreasureType)lwDicTools.GetValueInt32(dicParam, "eTreasureType", 0);
  }

  public override string GetMessage(lwLanguageManager langMng)
  {
    string sName = string.Empty;
    // With no name in the parameters, a guest name derived from the user id is shown instead.
    if (!string.IsNullOrEmpty(m_sName))
      sName = SelreniaTools.GetFirstNameDisplay(m_sName);
    else
      sName =  SelreniaTools.GetGuestName(m_nUserId);

    string sMessage = langMng.GetString(GameParams.localizationKeys.sInfoPlayerFoundTextId);
    sMessage = sMessage.Replace("%PLAYER%", sName);

    string sTreasure = langMng.GetString(GameParams.localizationKeys.GetTreasureTypeNameTextId(m_eTreasureType));
    sMessage = sMessage.Replace("%TREASURE%", sTreasure);

    return GetMessageTime()+sMessage;
  }
}

public class TreasureReward
{
  public TreasureType m_eTreasureType;
  public GameInventory.GameItem m_reward;

  public int m_nTotalCount;
  public int m_nTotalFound;
  public int m_nTotalFoundByPlayer;

  public TreasureReward(TreasureType eTreasureType, GameInventory.GameItem reward, int nTotalCount, int nTotalFound, int nTotalFoundByPlayer)
  {
    m_eTreasureType = eTreasureType;
    m_reward = reward;
    m_nTotalCount = nTotalCount;
    m_nTotalFound = nTotalFound;
    m_nTotalFoundByPlayer = nTotalFoundByPlayer;
  }

  public bool IsAllFound()
  {
    return m_nTotalCount == m_nTotalFound;
  }

  public bool IsAllFoundByPlayer()
  {
    return m_nTotalCount == m_nTotalFoundByPlayer;
  }

  public float GetFoundRatio()
  {
    // Float division, so a zero m_nTotalCount gives NaN or infinity rather than an exception. For
    // example, 3 found of 12 gives 0.25.
    return m_nTotalFound / (float)m_nTotalCount;
  }

  public string GetRewardDescTextId()
  {
    // Only treasure types whose underlying value is 3 or less have a description key; every other
    // type returns an empty id.
    if ((int)m_eTreasureType <= 3)
      return GameParams.localizationKeys.GetTreasureDescTextId(m_eTreasureType);
    else
      return string.Empty;
  }

  public string GetRewardStringValue()
  {
    switch(m_reward.eType)
    {
      case GameInventory.ItemType.Currency:
        // Currency index 0 uses sprite tag 1 and index 1 uses tag 0. Any other index breaks out of
        // the switch and returns an empty string.
        if (m_reward.nIndex == 0)
          return m_reward.nValue + "<sprite=1>";
        else if (m_reward.nIndex == 1)
          return m_reward.nValue + "<sprite=0>";
      break;
      case GameInventory.ItemType.Card:
        // The second argument asks for the plural form whenever the reward value is above 1.
        return SelreniaTools.GetCardRarityName((GameInventory.Card)m_reward.nIndex, m_reward.nValue > 1);
      case GameInventory.ItemType.Chest:
        string sKey = GameParams.localizationKeys.GetChestRarityLocalizedKey((GameInventory.Chest)m_reward.nIndex);
        return lwSingleton<lwLanguageManager>.instance.GetString(sKey);
      case GameInventory.ItemType.Ticket:
        return m_reward.nValue + "<sprite=2>";
    }
    return string.Empty;
  }
}

public class TreasureCell
{
  public TreasureCellStatus m_eCellStatus;
  public TreasureType m_eTreasureType;
  public GameInventory.GameItem m_item;

  public TreasureCell(TreasureCellStatus eCellStatus)
  {
    m_eCellStatus = eCellStatus;
    m_eTreasureType = TreasureType.None;
    m_item = null;
  }

  public TreasureCell(TreasureCellStatus eCellStatus, GameInventory.GameItem gameItem, TreasureType eTreasureType)
  {
    m_eCellStatus = eCellStatus;
    m_eTreasureType = eTreasureType;
    m_item = gameItem;
  }
}

public class TreasureHuntModel
{
  int m_nTreasureHuntId = -1;
  int m_nWidth;
  int m_nHeight;
  TreasureCell[] m_eGridDataArray;
  Dictionary<TreasureType, TreasureReward> m_mainRewards = new Dictionary<TreasureType, TreasureReward>();
  List<TreasureHuntMessage> m_treasureHuntMessages = new List<TreasureHuntMessage>();
  List<TreasureHuntMessage> m_unsentMessages = new List<TreasureHuntMessage>();
  
  public TreasureHuntModel(int nId, int nWidth, int nHeight, string sGridData, string sMainReward, string sFoundReward, Dictionary<string, System.Object> dicMessages)
  {
    m_nTreasureHuntId = nId;
    m_nWidth = nWidth;
    m_nHeight = nHeight;
    // The grid is stored row-major as one flat array, and GetCellState maps (x, y) to y * width +
    // x. SetGridData fills every slot, so no cell stays null.
    m_eGridDataArray = new TreasureCell[m_nWidth*m_nHeight];
    SetGridData(sGridData, sMainReward, sFoundReward, dicMessages);
  }

  public int nTreasureHuntId
  {
    get{ return m_nTreasureHuntId; }
  }

  public int nWidth
  {
    get{ return m_nWidth; }
  }

  public int nHeight
  {
    get{ return m_nHeight; }
  }
     
  public void SetGridData(string sGridData, string sMainReward, string sFoundReward, Dictionary<string, System.Object> dicMessages)
  {
    // These three lists run in parallel: entry k of each describes the same found-reward record.
    List<int> foundRewardIndex = new List<int>();
    List<GameInventory.GameItem> foundRewards = new List<GameInventory.GameItem>();
    List<TreasureType> treasureTypes = new List<TreasureType>();
    
    if (!string.IsNullOrEmpty(sFoundReward))
    {
      string[] aFoundRewards = sFoundReward.Split('|');
      for (int i = 0; i < aFoundRewards.Length; i++)
      {
        // Each '|' record is split on '-' into cell index, treasure type and item text. Records
        // whose index does not parse, or is negative, are dropped.
        string[] aStringGridProperties = aFoundRewards[i].Split('-');

        int nIndex = lwParseTools.ParseIntSafe(aStringGridProperties[0], -1);
        if (nIndex >= 0)
        {
          foundRewardIndex.Add(nIndex);
          treasureTypes.Add((TreasureType)lwParseTools.ParseIntSafe(aStringGridProperties[1], -1));
          foundRewards.Add(new GameInventory.GameItem(aStringGridProperties[2]));
        }
      }
    }

    if (!string.IsNullOrEmpty(sGridData))
    {
      //Recupere tous les types
      int nDecodeDataLength = sGridData.Length;

      System.Text.StringBuilder idDataBuilder = new System.Text.StringBuilder(m_nWidth*m_nHeight);

      int nIndex = 0;
      while (nIndex < nDecodeDataLength)
      {
        // Each two hex digits form one byte. The top two bits are a cell status and the low six
        // bits a run length. For example, "C5" is 197, so status 197 >> 6 = 3 repeats 197 & 63 = 5
        // times, giving "33333".
        string sValue = sGridData.Substring(nIndex, 2);
        int nValue = int.Parse(sValue, System.Globalization.NumberStyles.HexNumber);
        nIndex = nIndex + 2;

        int nNumber = nValue >> 6;
        int nCount = nValue & 63;

        // Because the status is only two bits (0 to 3), its first digit character is the whole
        // value.
        idDataBuilder.Append(nNumber.ToString()[0], nCount);
      }

      sGridData = idDataBuilder.ToString();
    }
    
    int nCellindex = 0;
    // Decoded cells past the grid size are ignored. If sGridData was null or empty,
    // no cell is read here, and the Free fill below covers the whole
    // grid.
    int nCellCount = string.IsNullOrEmpty(sGridData) ? 0 : Mathf.Min(sGridData.Length,  m_eGridDataArray.Length);
    for (int i = 0; i < nCellCount; ++i)
    {
      // Subtracting '0' turns the expanded digit back into its status number.
      TreasureCellStatus eCellStatus = (TreasureCellStatus)(sGridData[i]-'0');
      
      TreasureType eTreasureType = TreasureType.None;
      GameInventory.GameItem reward = null;

      // IndexOf scans linearly, so if a cell index appears twice in the found records, the first
      // record wins.
      int nIndexFound = foundRewardIndex.IndexOf(nCellindex);
      if (nIndexFound >= 0)
      {
        eTreasureType = treasureTypes[nIndexFound];
        reward = foundRewards[nIndexFound];
      }

      SetCellInfos(nCellindex++, eCellStatus, eTreasureType, reward);
    }

    // Cells the grid string did not reach become Free, and their type and item are cleared.
    while (nCellindex < m_eGridDataArray.Length)
    {
      SetCellInfos(nCellindex++, TreasureCellStatus.Free);
    }

    SetMainRewards(sMainReward);
    SetMessages(dicMessages);
  }

  /// <summary>
  /// Existing cell objects are updated in place rather than replaced. A TreasureCell already
  /// returned by GetCellState therefore reflects later SetGridData calls.
  /// </summary>
  void SetCellInfos(int nCellIndex, TreasureCellStatus eCellStatus, TreasureType eTreasureType = TreasureType.None, GameInventory.GameItem gameItem = null)
  {
    if (m_eGridDataArray[nCellIndex] == null)
      m_eGridDataArray[nCellIndex] = new TreasureCell(eCellStatus, gameItem, eTreasureType);
    else
    {
      m_eGridDataArray[nCellIndex].m_eCellStatus = eCellStatus;
      m_eGridDataArray[nCellIndex].m_eTreasureType = eTreasureType;
      m_eGridDataArray[nCellIndex].m_item = gameItem;
    }
  }

  void SetMainRewards(string sMainReward)
  {
    if (!string.IsNullOrEmpty(sMainReward))
    {
      string[] aMainRewards = sMainReward.Split('|');
      for (int i = 0; i < aMainRewards.Length; i++)
      {
        string[] aStringGridProperties = aMainRewards[i].Split('-');

        // Records read "type-item-total-foundByPlayer-found"; note the by-player count comes
        // before the overall count. A type that fails to parse defaults to 19. Entries equal to
        // None are skipped.
        TreasureType eType = (TreasureType)lwParseTools.ParseIntSafe(aStringGridProperties[0], 19);
        if (eType != TreasureType.None)
        {
          GameInventory.GameItem reward = new GameInventory.GameItem(aStringGridProperties[1]);

          int nTotalCount = lwParseTools.ParseIntSafe(aStringGridProperties[2], 0);
          int nTotalFoundByPlayer = lwParseTools.ParseIntSafe(aStringGridProperties[3], 0);
          int nTotalFound = lwParseTools.ParseIntSafe(aStringGridProperties[4], 0);

          // Known types are updated in place, so references from GetTreasureMainReward stay
          // current. Types missing from a later string keep their old values.
          if (m_mainRewards.ContainsKey(eType))
          {
            TreasureReward treasureReward = m_mainRewards[eType];
            treasureReward.m_reward = reward;
            treasureReward.m_nTotalCount = nTotalCount;
            treasureReward.m_nTotalFoundByPlayer = nTotalFoundByPlayer;
            treasureReward.m_nTotalFound = nTotalFound;
          }
          else
            m_mainRewards[eType] = new TreasureReward(eType, reward, nTotalCount, nTotalFound, nTotalFoundByPlayer);
        }
      }
    }
  }

  void SetMessages(Dictionary<string, System.Object> dicMessages)
  {
    if (dicMessages != null)
    {
      foreach (string sTime in dicMessages.Keys)
      {
        // Keys are delta times parsed as unsigned integers; a key that fails to parse becomes 0.
        UInt32 eDeltaMessageTime = lwParseTools.ParseUIntSafe(sTime, 0);

        Dictionary<string, System.Object> dicMessage = (Dictionary<string, System.Object>)dicMessages[sTime];

        // An absent eType reads as -1, which matches no case below, so that message is skipped.
        TreasureMessageType eMessageType = (TreasureMessageType)lwDicTools.GetValueInt32(dicMessage, "eType", -1);

        TreasureHuntMessage treasureHuntMessage = null;
        switch(eMessageType)
        {
          case TreasureMessageType.TreasureHuntCreated:
            treasureHuntMessage = new THMessageNewGrid(eDeltaMessageTime); 
            break;
          case TreasureMessageType.TreasureHuntCompletion:
            treasureHuntMessage = new THMessageCompletion(eDeltaMessageTime, lwDicTools.GetValueDictionary(dicMessage, "aParams")); 
            break;
          case TreasureMessageType.MainTreasureDiscovered:
            treasureHuntMessage = new THMessageDiscovered(eDeltaMessageTime, lwDicTools.GetValueDictionary(dicMessage, "aParams")); 
            break;
        }

        // Duplicate checks go through List.Contains, so they rely on how TreasureHuntMessage
        // defines equality.
        if (treasureHuntMessage != null && !m_treasureHuntMessages.Contains(treasureHuntMessage))
        {
          m_treasureHuntMessages.Add(treasureHuntMessage);
          if (!m_unsentMessages.Contains(treasureHuntMessage))
            m_unsentMessages.Add(treasureHuntMessage);
        }
      }
    }
  }

  public void SetCellStatus(int nCellIndex, TreasureCellStatus eCellStatus)
  {
    // There is no bounds or null check; the index must lie within width * height.
    m_eGridDataArray[nCellIndex].m_eCellStatus = eCellStatus;
  }

  public TreasureCell GetCellState(int nPosX, int nPosY)
  {
    // Row-major lookup with no check on nPosX, so an x at or past the width reads a cell on the
    // next row.
    return GetCellState(nPosY * m_nWidth + nPosX);
  }

  public TreasureCell GetCellState(int nCellIndex)
  {
    return m_eGridDataArray[nCellIndex];
  }

  public TreasureReward GetTreasureMainReward(TreasureType eTreasureType)
  {
    TreasureReward mainReward = null;
    // Returns null when the type has no main reward.
    m_mainRewards.TryGetValue(eTreasureType, out mainReward);
    return mainReward;
  }

  public List<TreasureHuntMessage> GetUnsentMessages()
  {
    // A copy is returned and the queue cleared, so each message is handed out by only one call.
    List<TreasureHuntMessage> unsentMessages = new List<TreasureHuntMessage>(m_unsentMessages);
    m_unsentMessages.Clear();
    return unsentMessages;
  }
}

public class TreasureHuntShuffleController
{
  GameSingleton m_pGame;
  TreasureHuntMenu m_menu;
  CardModel m_cardModel = null;
  TreasureHuntShuffleView m_view;

  public TreasureHuntShuffleController()
  {
    m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

    // The save keeps the current card id, and a negative id means no card has been chosen yet.
    int cardId = m_pGame.save.m_nTreasureHuntCardId;
    if (cardId >= 0)
    {
      m_cardModel = m_pGame.cardManager.GetCardModel((uint)cardId);
    }

    m_view = new TreasureHuntShuffleView();
  }

  public CardModel cardModel
  {
    get{ return m_cardModel; }
  }

  public int nCardId
  {
    // Returns -1 when no card is chosen; LaunchShuffle stores this value in the save.
    get{ return (m_cardModel == null) ? -1 : (int)m_cardModel.GetId(); }
  }

  public CardAsset.Quality eCardRarity
  {
    get{ return (m_cardModel == null) ? default(CardAsset.Quality) : m_cardModel.eQuality; }
  }

  public int nCardTier
  {
    get{ return (m_cardModel == null) ? -1 : m_cardModel.nTierIndex; }
  }

  public TreasureHuntShuffleView view
  {
    get{ return m_view; }
  }

  public void SetMenu(TreasureHuntMenu menu)
  {
    m_menu = menu;
    // The view needs the menu before any animation, because PlayShuffleAnimation checks m_menu.
    m_view.SetMenu(m_menu);
    
    //If the cardModel still doesn't exist, initialize the shuffle.
    if (m_cardModel == null)
    {
      // Passing Shuffle.Count picks a card without consuming a shuffle item or sending tracking
      // events.
      m_cardModel = LaunchShuffle(GameInventory.Shuffle.Count);
    }

    m_menu.RefreshDifficulty(m_cardModel, false);
  }

  public void SetCard(int nCard, bool bPlayAnimation = true)
  {
    // An id with no card model leaves the current card, the save and the animation untouched.
    CardModel cardModel = m_pGame.cardManager.GetCardModel((uint)nCard);
    if (cardModel != null)
    {
      m_cardModel = cardModel;
       
      m_pGame.save.m_nTreasureHuntCardId = nCard;
      m_pGame.Save(GameSave.Context.SetCard);

      if (bPlayAnimation)
      {
        PlayShuffleAnimation();
      }
    }
  }

  public void Destroy()
  {
    if (m_view != null)
    {
      m_view.Destroy();
      m_view = null;
    }

    m_cardModel = null;
    m_pGame = null;
  }

  public void OnEndZoomAnimation()
  {
    // Animates only when the view has not yet built its card view.
    if (!m_view.IsCardViewInitialized())
      PlayShuffleAnimation();
  }

  CardModel GetRandomCardModel()
  {
    // Difficulty values are probed as 0 up to the enum's member count minus 1, so only values in
    // that range are found.
    int nDiffDisplayedCount = System.Enum.GetValues(typeof(CardAsset.DifficultyDisplay)).Length;
    
    CardModel[] cardModels = m_pGame.cardManager.GetUnlockedCards(0);
    
    List<CardAsset.DifficultyDisplay> difficultiesDisplayed = new List<CardAsset.DifficultyDisplay>();
    for (int i = 0; i < nDiffDisplayedCount; ++i)
    {
      for (int j = 0; j < cardModels.Length; ++j)
      {
        if ((int)cardModels[j].eDifficultyDisplayed == i)
        {
          difficultiesDisplayed.Add((CardAsset.DifficultyDisplay)i);
          break;
        }
      }
    }
    
    // Each present difficulty is equally likely, whatever its card count. For example, with 10
    // cards at difficulty 0 and 1 at difficulty 2, the lone card is chosen half the time.
    if (difficultiesDisplayed.Count > 0)
    {
      int nIndexDiff = UnityEngine.Random.Range(0, difficultiesDisplayed.Count);
      CardAsset.DifficultyDisplay selectedDiff = difficultiesDisplayed[nIndexDiff];

      List<CardModel> availableCards = new List<CardModel>();
      for (int i = 0; i < cardModels.Length; ++i)
      {
        if (cardModels[i].eDifficultyDisplayed == selectedDiff)
          availableCards.Add(cardModels[i]);
      }
      
      int nIndexCard = UnityEngine.Random.Range(0, availableCards.Count);
      return availableCards[nIndexCard];
    }

    // Reached when no unlocked card matches a probed difficulty. The card then becomes null and
    // the saved id becomes -1.
    return null;
  }

  public CardModel LaunchShuffle(GameInventory.Shuffle eShuffleType)
  {
    m_cardModel = GetRandomCardModel();
    
    m_pGame.save.m_nTreasureHuntCardId = nCardId;
    m_pGame.Save(GameSave.Context.LaunchShuffle);

    // Any real shuffle type removes one shuffle item from the inventory, records it for offline
    // sync, refreshes the button and logs tracking events.
    if (eShuffleType != GameInventory.Shuffle.Count)
    {
      GameInventory.GameItem item = new GameInventory.GameItem(GameInventory.ItemType.Shuffle, (int)eShuffleType, 1, GameInventory.ItemSource.Unknown);
      m_pGame.inventory.RemoveItem(item, true);
      m_pGame.offlineActions.AddItemRemove(item);
      m_menu.shuffleButton.Refresh(0, true);

      m_pGame.tracking.EventItemOut("ShuffleTH", null, item, "ShuffleTH", null);
      m_pGame.tracking.EventShuffle(eShuffleType, GameInventory.Chest.Count, null, m_cardModel, m_pGame.save.m_nTreasureHuntId.ToString());
    }

    //Launch the shuffle animation
    PlayShuffleAnimation();

    return m_cardModel;
  }

  void PlayShuffleAnimation()
  {
    // Skips silently when there is no menu, the menu is sleeping, or the view was destroyed. The
    // coroutine runs on the menu's MonoBehaviour.
    if (m_menu != null
      && !m_menu.bIsSleeping
      && m_view != null)
    {
      m_menu.StartCoroutine(m_view.PlayShuffleAnimation(m_cardModel));
    }
  }
}
