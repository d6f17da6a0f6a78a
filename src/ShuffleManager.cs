/*
 * Chooses the card, chest and puzzle grid for the next level, and keeps the state around that
 * choice so it can be saved and restored. Shuffle is a coroutine that takes either a queued card
 * from SetShufflePending or one picked by the rule manager. It then draws a chest, searches for a
 * matching grid with fallbacks, builds the LevelModel and records the pick in a history capped at
 * thirty entries. SetLastResult is expected after a level ends; leaving the grid status set makes
 * the next Shuffle count the level as a failure. SerializeStatus/DeserializeStatus and
 * SerializeHistory/DeserializeHistory turn this state into compact strings, and GetNextFreeTimer
 * refills free shuffles over time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

//############################################################################################################
public class ShuffleManager
{
	/// <summary>
	/// Shuffle and DeserializeStatus treat any value other than None as a level that was loaded and
	/// not finished.
	/// </summary>
	public enum GridStatus { None, Pending, VoluntaryLose, Count }
	/// <summary>
	/// One history entry: which card was shuffled, whether the player asked for it, the grid
	/// difficulty and the game outcome; the card model is a runtime cache and is never serialized.
	/// </summary>
	public class ShuffleResult
	{
		/// <summary>
		/// '#' separates fields inside one entry, so it never collides with the '_' and ';'
		/// separators used by the enclosing history string.
		/// </summary>
		private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '#';
		private uint m_nCardId;
		private bool m_bManualShuffle;
		private int m_nGridDifficulty;
		private GameContext.GameResult m_eGameResult;
		private CardModel m_cardModel;

		public ShuffleResult(uint nCardId, bool bManualShuffle, int nGridDifficulty)
		{
			m_nCardId = nCardId;
			m_bManualShuffle = bManualShuffle;
			m_nGridDifficulty = nGridDifficulty;
			// GameResult.Count marks an entry whose outcome has not been reported yet through
			// SetLastResult.
			m_eGameResult = GameContext.GameResult.Count;
			m_cardModel = null;
		}
		/// <summary>
		/// Builds an entry from the text written by Serialize; a malformed string leaves the reset
		/// defaults.
		/// </summary>
		public ShuffleResult(string sData)
		{
			this.Deserialize(sData);
		}

		public uint nCardId				{ get { return m_nCardId; } }
		public bool bManualShuffle		{ get { return m_bManualShuffle; } }
		public int nGridDifficulty		{ get { return m_nGridDifficulty; } }
		public GameContext.GameResult eGameResult	{ get { return m_eGameResult; } set { m_eGameResult = value; } }
		public CardModel cardModel		{ get { return m_cardModel; } set { m_cardModel = value; } }

		public void Reset()
		{
			m_nCardId = 0;
			m_bManualShuffle = false;
			m_nGridDifficulty = 0;
			m_eGameResult = GameContext.GameResult.Count;
			m_cardModel = null;
		}
		/// <summary>
		/// Appends "id#manual#difficulty#result", for example card 35, manual, difficulty 90,
		/// result 1 gives "35#1#90#1"; the caller adds the ';' between entries.
		/// </summary>
		public void Serialize(StringBuilder sbData)
		{
			sbData.Append(m_nCardId.ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(m_bManualShuffle ? '1' : '0');
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(m_nGridDifficulty);
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(((int)m_eGameResult).ToString());
		}
		/// <summary>
		/// Resets first so that null, empty or short input yields an entry with card 0 and result
		/// Count rather than stale values.
		/// </summary>
		public void Deserialize(string sData)
		{
			Reset();
			if (!string.IsNullOrEmpty(sData))
			{
				string[] arrSplitted = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				// Fields beyond the fourth are ignored, and fewer than four leaves every field at
				// its reset value.
				if (arrSplitted.Length >= 4)
				{
					m_nCardId = lwParseTools.ParseUIntSafe(arrSplitted[0], 0);
					m_bManualShuffle = lwParseTools.ParseIntSafe(arrSplitted[1], 0) != 0;
					m_nGridDifficulty = lwParseTools.ParseIntSafe(arrSplitted[2], 0);
					// Parsed as unsigned and then cast, so a malformed field falls back to 0
					// through the parse default.
					m_eGameResult = (GameContext.GameResult)(int)(lwParseTools.ParseUIntSafe(arrSplitted[3], 0)); 
				}
			}
		}
	}
	/// <summary>
	/// '_' separates the top-level fields of the status and history strings, and ';' separates
	/// history entries.
	/// </summary>
	private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '_';
	private const char SERIALIZATION_RESULT_SEPARATOR = ';';
	/// <summary>
	/// Shuffle trims the history to this many entries, dropping the oldest first.
	/// </summary>
	private const int MAX_SHUFFLE_RESULTS = 30;	// nb of Shuffle results we keep track of
	//--
	private GridStatus m_eCurrentGridStatus = GridStatus.None; // Cette variable est critique: si elle n'est pas None, le dernier niveau avait été chargé et pas terminé: c'est toujours en cours !
	/// <summary>
	/// Unix-epoch second at which the next free shuffle is granted; 0 means the timer is stopped.
	/// </summary>
	private uint m_nNextFreeTimer = 0;
	public struct ShuffleInfos
	{
		public CardModel m_cardModel;
		public GameInventory.Chest m_eChestType;
		public bool m_bIsTutoLevel;
		public bool m_bUpdateScore;
	}
	/// <summary>
	/// Shuffle fills this from the pending copy or from the rules; the public card, chest, tutorial
	/// and score properties read from it.
	/// </summary>
	private ShuffleInfos m_shuffleInfos;		// running at the moment
	/// <summary>
	/// Filled by SetShufflePending and consumed, then reset, by the next Shuffle when it holds a
	/// card.
	/// </summary>
	private ShuffleInfos m_pendingShuffleInfos;	// queued for next one
	//--
	private int m_nGridCollectionIndex;
	private int m_nGridIndex;
	private Level.OptionDataDictionary m_levelOptions;
	private uint m_nCardId;
	//--
	private int m_nShuffleCounter = 0;
	/// <summary>
	/// Oldest result first; SetLastResult and GetAutomaticShuffleCummulated both rely on the newest
	/// entry being last.
	/// </summary>
	private List<ShuffleResult> m_shuffleResults = new List<ShuffleResult>();
	LevelModel m_levelModel;
	//--
	private GridCollection.GridSolverHeader m_gridSolverHeader;
	/// <summary>
	/// Set by SetShufflePending and by DeserializeStatus when a level was in progress, and cleared
	/// at the start of Shuffle.
	/// </summary>
	private bool m_bPending = false;
	private bool m_bFavoriteOnShuffle = false;
	//--
	private int m_nLastSkillPoints = 0;
	
	//--List of cards to unlock in priority.
	private List<ShuffleRuleManager.QuestCardNeeded> m_questCardNeededList = null;

	//========================================================================================================
	// GS_GO/GS_WIN STEP METHODS:
	//
	public ShuffleManager()
	{
		m_shuffleInfos = new ShuffleInfos();
		ResetShuffleInfos(ref m_shuffleInfos);
		//--
		m_pendingShuffleInfos = new ShuffleInfos();
		ResetShuffleInfos(ref m_pendingShuffleInfos);
	}

	public LevelModel chosenLevelModel		{ get { return m_levelModel;           } }
	public int nGridCollectionIndex			{ get { return m_nGridCollectionIndex; } }
	public int nGridIndex					{ get { return m_nGridIndex;           } }
	public uint nCardId						{ get { return m_nCardId; } }
	public CardModel cardModel				{ get { return m_shuffleInfos.m_cardModel; } }
	public GameInventory.Chest eChosenChestType { get { return m_shuffleInfos.m_eChestType; } }
	public bool bIsTutoLevel				{ get { return m_shuffleInfos.m_bIsTutoLevel; } }
	public bool bUpdateScore				{ get { return m_shuffleInfos.m_bUpdateScore; } }
	//--
	public CardModel pendingCardModel				{ get { return m_pendingShuffleInfos.m_cardModel; } }
	
	public GridCollection.GridSolverHeader currentGridSolverHeader	{ get { return m_gridSolverHeader; } }
	//--
	public bool bPending					{ get { return m_bPending; } set { m_bPending = value; } }
	public bool bFavoriteOnShuffle			{ get { return m_bFavoriteOnShuffle; } set { m_bFavoriteOnShuffle = value; } }
	public int nLastSkillPoints				{ get { return m_nLastSkillPoints; } }
	/// <summary>
	/// Stores the grid status and writes the outcome into the newest history entry; with an empty
	/// history only the status is kept.
	/// </summary>
	public void SetLastResult(GameContext.GameResult eGameResult, GridStatus eGridStatus)
	{
		m_eCurrentGridStatus = eGridStatus;
		if (m_shuffleResults.Count > 0) {
			ShuffleResult srLast = m_shuffleResults[m_shuffleResults.Count - 1];
			srLast.eGameResult = eGameResult;
		}
	}

	/// <summary>Beware: the first request fetchs the "next" timer value while all the following ones fetch the new one since it has been updated. That's why nFreeShuffleAdd is returned.</summary>
	/// <param name="nFreeShuffleAdd">out, will contain the amount to add to the Shuffle inventory.<param>
	/// <returns>Timestamp of the next timer (the future timer value if not already updated).</returns>
	public uint GetNextFreeTimer(out int nFreeShuffleAdd)
	{
		GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
		// Uses UnbiasedTime so the refill is based on its epoch time rather than on the local
		// clock.
		uint nCur = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
		int nCur_Budget = gameSingleton.inventory.GetItemValue(GameInventory.ItemType.Shuffle, 0);
		nFreeShuffleAdd = 0;
		// First call while below the cap only arms the timer one period ahead; nothing is granted
		// until that time has passed.
		if (m_nNextFreeTimer == 0 && nCur_Budget < GameParams.MAX_FREE_SHUFFLE) {
			// Prepare an initial timer !
			m_nNextFreeTimer = nCur + GameParams.SHUFFLE_TIMER_SECONDS;
		} else {
			// Grants one batch for each elapsed period until the timer passes the current time,
			// capped so the budget never exceeds the max. With a max of 5, batches of 2, a budget
			// of 2 and three elapsed periods, the grants are 2, then 1, then 0, so 3 are added in
			// total.
			while (nCur > m_nNextFreeTimer && nCur_Budget < GameParams.MAX_FREE_SHUFFLE) {
				// Timer has been exhausted !
				nFreeShuffleAdd += Mathf.Min(GameParams.FREE_SHUFFLE_COUNT, GameParams.MAX_FREE_SHUFFLE - nCur_Budget - nFreeShuffleAdd);
				m_nNextFreeTimer += GameParams.SHUFFLE_TIMER_SECONDS;
			}
			if (nFreeShuffleAdd > 0) {
				GameInventory.GameItem gameItem = new GameInventory.GameItem(GameInventory.ItemType.Shuffle, 0, nFreeShuffleAdd, GameInventory.ItemSource.Time);
				GameInventory.GameItem[] gameItemArray = new GameInventory.GameItem[]{gameItem};
				gameSingleton.GiveRewards(ref gameItemArray, "Shuffle", null, "ShuffleTimer", false, false);
				gameSingleton.network.ShuffleAddFree(nFreeShuffleAdd, GameInventory.ItemSource.Time);
				nCur_Budget += nFreeShuffleAdd;
			}
			// At or above the cap the timer is stopped, and the next call below the cap arms it
			// again from the current time.
			if (nCur_Budget >= GameParams.MAX_FREE_SHUFFLE) {
				// Deactivate the timer while max count
				m_nNextFreeTimer = 0;
			}
		}
		return m_nNextFreeTimer;
	}

	/// <summary>
	/// Clears the running level and timer state; DeserializeStatus passes false when the stored
	/// grid is invalid, which keeps the card id for ForceCardModel.
	/// </summary>
	public void ResetStatus(bool bResetCardId = true)
	{
		m_eCurrentGridStatus = GridStatus.None;
		m_bPending = false;
		m_bFavoriteOnShuffle = false;
		m_nNextFreeTimer = 0;
		//--
		m_nGridCollectionIndex = 0;
		m_nGridIndex = 0;
		// The history and the shuffle counter are left untouched; ResetHistory clears those.
		if (bResetCardId)
			m_nCardId = 0;
		m_shuffleInfos.m_cardModel = null;
		m_shuffleInfos.m_eChestType = GameInventory.Chest.Count;
		m_shuffleInfos.m_bIsTutoLevel = false;
		m_shuffleInfos.m_bUpdateScore = true;
		//--
		m_pendingShuffleInfos = new ShuffleInfos();
		ResetShuffleInfos(ref m_pendingShuffleInfos);

		m_levelModel = null;
	}

	/// <summary>
	/// Defaults: no card, chest Count (Shuffle then draws one), not a tutorial, score updated.
	/// </summary>
	private void ResetShuffleInfos(ref ShuffleInfos shuffleInfos)
	{
		shuffleInfos.m_cardModel = null;
		shuffleInfos.m_eChestType = GameInventory.Chest.Count;
		shuffleInfos.m_bIsTutoLevel = false;
		shuffleInfos.m_bUpdateScore = true;
	}

	/// <summary>Set a Shuffle Pending for the next Shuffle call.<summary>
	/// <remarks>Useful to replay tutorial levels in review mode.</remarks>
    public void SetShufflePending(CardModel cardModelPending, GameInventory.Chest eChestTypePending, bool bIsTutoLevelPending, bool bUpdateScorePending)
    {
        // Shuffle uses this copy only when the card model is not null; the other fields are
        // ignored without a card.
        m_pendingShuffleInfos.m_cardModel = cardModelPending;
        m_pendingShuffleInfos.m_eChestType = eChestTypePending;
        m_pendingShuffleInfos.m_bIsTutoLevel = bIsTutoLevelPending;
        m_pendingShuffleInfos.m_bUpdateScore = bUpdateScorePending;
        m_bPending = true;
    }

	/// <summary>
	/// Coroutine, so callers must run it to completion; the level model and indices are only final
	/// after the last yield.
	/// </summary>
	public System.Collections.IEnumerator Shuffle(bool bManual)
	{
		m_bPending = false;

		// A status other than None means the previous level was started and never finished, so it
		// is charged to the player's skill as a failure.
		bool bGameAbort = (m_eCurrentGridStatus != GridStatus.None);
		
		m_eCurrentGridStatus = GridStatus.None;
		GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
		
		// por ahora siempre se cuentan los quit cmo derrotas
		if (bGameAbort) {
			m_nLastSkillPoints = pGame.skillRankManager.UpdatePlayerSkill(SkillRankData.SkillClass.Fail);
		} else {
			m_nLastSkillPoints = 0;
		}
		
		ResetShuffleInfos(ref m_shuffleInfos);
		
		// A queued card overrides the rule-based choice; the pending copy is reset so it applies
		// to a single shuffle only.
		if (m_pendingShuffleInfos.m_cardModel != null) {
			m_shuffleInfos.m_cardModel = m_pendingShuffleInfos.m_cardModel;
			m_shuffleInfos.m_eChestType = m_pendingShuffleInfos.m_eChestType;
			m_shuffleInfos.m_bIsTutoLevel = m_pendingShuffleInfos.m_bIsTutoLevel;
			m_shuffleInfos.m_bUpdateScore = m_pendingShuffleInfos.m_bUpdateScore;
			ResetShuffleInfos(ref m_pendingShuffleInfos);
		}

		if (pGame.context != null) {
            if (pGame.context.bIsInCompatTest) {
				// In compatibility tests the chest is random and the card cycles through the
				// catalogue: level 25 with 20 cards gives 25 % 20 = 5, so card id 6, since ids
				// start at 1.
				m_shuffleInfos.m_eChestType = (GameInventory.Chest)UnityEngine.Random.Range(0, (int)GameInventory.Chest.Count);

				int nNumCompatLevel = pGame.context.nCompatLevel;
				// Assumes at least one card exists; a zero card count would throw on the modulo.
				int nNumLevel = (nNumCompatLevel % pGame.cardManager.GetCardsCount());
				m_shuffleInfos.m_cardModel = pGame.cardManager.GetCardModel((uint)(nNumLevel + 1));
            }
        }
		
		float[] fChestProbas = null;
		Vec2i v2GridDifficultyRange = Vec2i.zero;
		int nGridDifficultyWeightRate = 0;
		
		// Forced shuffles, whether pending, compatibility test or card already set, skip the
		// rules, the counter and the history record.
		bool bForcedShuffle = (m_shuffleInfos.m_cardModel != null);
		if (!bForcedShuffle) {
			// la parte "costosa" del metodo de seleccion del la carta se hace cuando sabemos que tenemos la carta actual
			// necesario para evitar loops cuando jugas con las flechas para pasar de una carta a otra ;_)
			m_nShuffleCounter++;
			
			// Build ShuffleRuleContext
			ShuffleRuleManager.RuleContext ruleContext = new ShuffleRuleManager.RuleContext();
			
			ruleContext.bManualShuffle = bManual;
			ruleContext.bGameAbort = bGameAbort;
			ruleContext.nLatestUnlockedTierIndex = pGame.cardManager.GetLatestUnlockedTierIndex();
			ruleContext.nShuffleCounter = m_nShuffleCounter;
			
            // Reloads card models for entries restored from text, since DeserializeHistory keeps
            // only the ids.
            for (int i = 0; i < m_shuffleResults.Count; ++i) {
                ShuffleManager.ShuffleResult sr = m_shuffleResults[i];
                if (sr.cardModel == null) {
                    sr.cardModel = pGame.cardManager.GetCardModel(sr.nCardId);
                }
            }
            
			ruleContext.shuffleResults = m_shuffleResults;
			
			CardModel[] availableCards = pGame.cardManager.GetUnlockedCards();
			ruleContext.availableCards = new List<ShuffleRuleManager.WeightedCard>();
			for (int i = 0; i < availableCards.Length; ++i) {
				// update availableCards ponderations and remove incompatible ones
				ruleContext.availableCards.Add(new ShuffleRuleManager.WeightedCard(availableCards[i]));
			}
			ruleContext.nUnlockedCardCount = pGame.cardManager.GetUnlockedCardsCount();
			
			ruleContext.questCardNeededList = m_questCardNeededList;
			
			pGame.objectives.UpdateShuffleRuleContext( ruleContext );
			
			m_questCardNeededList = ruleContext.questCardNeededList;
			
			pGame.shuffleRuleManager.Apply(
					ruleContext, 
					out m_shuffleInfos.m_cardModel,
					out fChestProbas,
					out v2GridDifficultyRange,
					out nGridDifficultyWeightRate
				);
			// Stamps the shuffle counter on a card the first time it is drawn, then queues an
			// offline card update and sends it to the network; the cardModel property reads the
			// same m_shuffleInfos.m_cardModel.
			if (m_shuffleInfos.m_cardModel.nShuffleCounter == 0)
			{
				m_shuffleInfos.m_cardModel.nShuffleCounter = m_nShuffleCounter;
				// To avoid unrecoherence because of the latency of the network, put this update in the offline actions queue.
				pGame.offlineActions.AddCardUpdate(cardModel);
				pGame.network.CardInfoUpdate(cardModel, null, null);
			}
		}

		// Rules can supply their own chest weights; otherwise the card's reward percentages are
		// used.
		if (fChestProbas == null) {
			// if the ShuffleRules don't modify it, use the proba of the level
			fChestProbas = m_shuffleInfos.m_cardModel.GetCurrentRewardPercents();
		}
		
		m_nCardId = m_shuffleInfos.m_cardModel.GetId();
		// Draws a chest in proportion to the weights; with no positive weight no chest is chosen
		// and the type stays Count.
		if (m_shuffleInfos.m_eChestType == GameInventory.Chest.Count) {
			float fRandMax = 0.0f;
            for (int i = 0; i < fChestProbas.Length; ++i) {
				fRandMax += fChestProbas[i];
			}
			float fDraw = UnityEngine.Random.Range(0.0f, fRandMax);
            // Weights of zero are skipped. For weights [0.5, 0, 0.3, 0.2] and a draw of 0.6, the
            // running value goes 0.6 → 0.1 after index 0, index 1 is skipped, and it reaches -0.2
            // at index 2, so chest 2 is chosen.
            for (int i = 0; i < fChestProbas.Length; ++i) {
				if (fChestProbas[i] > 0.0f)
				if ((fDraw -= fChestProbas[i]) <= 0.0f)
				{
					m_shuffleInfos.m_eChestType = (GameInventory.Chest)i;
					break;
				}
			}
		}

		//
		// Forbid tactics to avoid too easy level (do not forget to init the corresponding counters)
		lwEnumFlag<Solver.Tactic> xForbiddenTactics = Solver.Constants.noTactics;
		DifficultyBrickFlag difficultyBrickFlag = (DifficultyBrickFlag)0;
        // Each brick type on the card becomes a required difficulty flag, so the grid search only
        // returns grids that use those mechanics.
        for (int i = 0; i < m_shuffleInfos.m_cardModel.nGameBrickCount; ++i)
        {
            GameEnums.GridBrick eGameBrick = m_shuffleInfos.m_cardModel.gameBricks[i].eType;
            switch (eGameBrick)
            {
                case GameEnums.GridBrick.Freeze: difficultyBrickFlag.SetFlag((int)GameEnums.CellSpecialState.Freeze); break;
                case GameEnums.GridBrick.Hidden: difficultyBrickFlag.SetFlag(DifficultyBrickFlag.hiddenCluesflagIndex); break;
                case GameEnums.GridBrick.Bomb: difficultyBrickFlag.SetFlag((int)GameEnums.CellSpecialState.Bomb); break;
                case GameEnums.GridBrick.Pattern: difficultyBrickFlag.SetFlag((int)GameEnums.CellSpecialState.Pattern); break;
                case GameEnums.GridBrick.Shape: difficultyBrickFlag.SetFlag((int)GameEnums.CellSpecialState.Hole); break;
            }
        }

		Vec2i v2ColorRange = new Vec2i(3, 5);

		m_levelOptions = new Level.OptionDataDictionary();
		
		// Randomly swaps the card's size, so a 5×7 card can search for 5×7 or 7×5.
		bool bSwapSizes = UnityEngine.Random.Range(0, 2) == 0;
		Vec2i v2GridSize = m_shuffleInfos.m_cardModel.v2GridSize;
		int nGridWidth = bSwapSizes ? v2GridSize.y : v2GridSize.x;
		int nGridHeight = bSwapSizes ? v2GridSize.x : v2GridSize.y;

		m_nGridCollectionIndex = m_shuffleInfos.m_cardModel.nGridCollectionIdx;
		
		bool bTakeCareOfDifficulty = true;
		// The card's difficulty range bounds the default search; the weighted path below uses
		// 0..350 instead.
		int nDifficultyMin = (bTakeCareOfDifficulty) ? m_shuffleInfos.m_cardModel.v2Difficulty.x : 0;
		int nDifficultyMax = (bTakeCareOfDifficulty) ? m_shuffleInfos.m_cardModel.v2Difficulty.y : 350;

		GridModel gridModel = null;

		bool bSearchDone = false;

		// A weight rate of 0 from the rules selects the asynchronous search, which reports through
		// the callback; the loop yields one frame at a time until it fires.
		if (nGridDifficultyWeightRate == 0) {	//Default search alg
			bSearchDone = false;
			pGame.gridCollectionManager.SearchWithCriteria(
					m_nGridCollectionIndex,
					m_nGridIndex,
					nGridWidth, nGridHeight,
					v2ColorRange.x, v2ColorRange.y,
					nDifficultyMin, nDifficultyMax,
					difficultyBrickFlag,
					Solver.Constants.noTactics,
					xForbiddenTactics,
					delegate(int nGridCollectionIndex, int nGridIndex, GridModel gridModelFound) {
						m_nGridCollectionIndex	= nGridCollectionIndex;
						m_nGridIndex			= nGridIndex;
						gridModel = gridModelFound;
						bSearchDone = true;
					},
					false
			);
			
			while(!bSearchDone)
				yield return null;
		} else {	//Alternative: selection by ponderation of difficulty
			GridCollection gridCollection = null;
			yield return lwAssetHolder.GetArrayAssetElement<GridCollection>(
					"GridCollection",
					m_nGridCollectionIndex,
					delegate(GridCollection value) { gridCollection = value; }
			);
			if (gridCollection != null) {
				GridCollection.GridCriteria criteria = new GridCollection.GridCriteria();
				//
				criteria.m_requestedWidth			= Mathf.Max(nGridWidth, nGridHeight);	// Max/Min swap fixes randomized width/height selecting only width>height dims
				criteria.m_requestedHeight			= Mathf.Min(nGridWidth, nGridHeight);	// idem for Height
				criteria.m_requestedMinimalColorCount= v2ColorRange.x;
				criteria.m_requestedMaximalColorCount= v2ColorRange.y;
				criteria.m_requestedMinimalDifficulty= 0;
				criteria.m_requestedMaximalDifficulty= 350;
				//
				criteria.m_requestedDifficultyBricks = difficultyBrickFlag;
				//
				criteria.m_allowedDifficultyBricks	= difficultyBrickFlag;
				criteria.m_allowedTactics			= ~ xForbiddenTactics;
				//
				criteria.m_requestedTactics			= Solver.Constants.noTactics;
				criteria.m_dispersionData			= null;

	
				// Grid indices that meet the hard criteria; difficulty only changes the weights,
				// not the eligibility.
				int[] nIndexes = gridCollection.GetGridIndexesMatchingCriteria(criteria);
				int nCollectionGrids = nIndexes.Length;
				if (nCollectionGrids > 0) {
					// Grids inside the rules' difficulty range get the rule weight and the others
					// 100. For difficulties 40, 80 and 120, a range of 50..100 and a rate of 300,
					// the weights are 100, 300 and 100, for a total of 500.
					int[] nWeights = new int[nCollectionGrids];
					int nRandMax = 0;
					for (int i=0; i<nCollectionGrids; i++) {
						int nGridDifficulty = gridCollection.GetGridSolverHeader(nIndexes[i]).m_nDifficulty;
						if (nGridDifficulty >= v2GridDifficultyRange.x && nGridDifficulty <= v2GridDifficultyRange.y) {
							nWeights[i] = nGridDifficultyWeightRate;
						} else {
							nWeights[i] = 100;
						}
						nRandMax += nWeights[i];
					}
					// Integer Range excludes the maximum; subtracting weights until the value is 0
					// or less picks the grid. With 250 and weights 100, 300, 100: 150, then -150,
					// so the second grid is chosen.
					int nRandom = Random.Range(0, nRandMax);
					m_nGridIndex = 0;
					for (int i=0; i<nCollectionGrids; i++) {
						nRandom -= nWeights[i];
						if (nRandom <= 0) {
							m_nGridIndex = nIndexes[i];
							break;
						}
					}
					
					gridModel = GridModel.DeserializeFromStorage(gridCollection, m_nGridIndex);
				}
			}
			
		}

		// Reached when either path produced nothing; it retries with a wider color range, any
		// difficulty and no forbidden tactics, keeping the size and brick flags.
		if (gridModel == null) {
			// fallback
			Debug.LogWarning("<color=yellow>SearchWithCriteria failed. Please increase the results by allowing more grids to be concerned by the parameters.</color>");
			bSearchDone = false;
            pGame.gridCollectionManager.SearchWithCriteria(
            		m_nGridCollectionIndex,
            		m_nGridIndex,
            		nGridWidth, nGridHeight,
            		2, 7,	//ColorRange (4 weirdly defaults to unbalance grids)
            		0, 350,	//Difficulty
					(DifficultyBrickFlag)difficultyBrickFlag.flags, //Bricks & Bricks allowed => any bricks allowed => forbid is ignored
            		Solver.Constants.noTactics,
            		Solver.Constants.noTactics,
            		delegate(int nGridCollectionIndex, int nGridIndex, GridModel gridModelFound)
                    {
                        m_nGridCollectionIndex = nGridCollectionIndex;
                        m_nGridIndex = nGridIndex;
                        gridModel = gridModelFound;
						bSearchDone = true;
                    },
					false
			);
			while(!bSearchDone)
				yield return null;

            if (gridModel != null) {	// Grid found
				Debug.LogWarning("<color=yellow>Fallback found!!!</color>");
			} else {					// Absolute fallback if we dont found anything
            	Debug.LogWarning("<color=yellow>No fallback found!!! Generated 3x3</color>");
            	// Last resort when even the wide search fails: a random 3×3 grid, so a level model
            	// is always built.
            	gridModel = new GridModel();
				gridModel.InitRandom(3,3,2);
			}
		}

        // Level options are refilled from the chosen card before the model is built.
        SetupLevelOptions();

        // Each step of the card's grid angle is a quarter turn; no flip is applied here.
        gridModel.RotateAndFlip((int)m_shuffleInfos.m_cardModel.eGridAngle * 90, false, false);
        
		BuildLevelModel(gridModel, m_levelOptions);
		
		// Only rule-based shuffles enter the history, each with the difficulty of the grid
		// actually built.
		if (!bForcedShuffle) {
			ShuffleResult srResult = new ShuffleResult(m_nCardId, bManual, m_gridSolverHeader.m_nDifficulty);
			srResult.cardModel = m_shuffleInfos.m_cardModel;
			m_shuffleResults.Add(srResult);
			// Keeps the newest thirty entries; with 31 entries, the one oldest is removed.
			if (m_shuffleResults.Count > MAX_SHUFFLE_RESULTS) {
				m_shuffleResults.RemoveRange(0, m_shuffleResults.Count - MAX_SHUFFLE_RESULTS);
			}
		}
	}

	// SERIALISATION FUNCTIONS
	//
	public string SerializeStatus()
	{
		// Writes "status_timer_card_collection_grid_chest_favorite", for example
		// "1_5000_12_0_34_2_1"; DeserializeStatus reads the fields in this order.
		try
		{
			StringBuilder sbData = new StringBuilder();
			sbData.Append(((int)(m_eCurrentGridStatus)).ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(m_nNextFreeTimer.ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append((m_nCardId).ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append((m_nGridCollectionIndex).ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append((m_nGridIndex).ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(((int)(m_shuffleInfos.m_eChestType)).ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(m_bFavoriteOnShuffle ? '1' : '0');
			return sbData.ToString();
		}
		catch(System.Exception except)
		{
			UnityEngine.Debug.LogError("Serializing ShuffleManager Status " + except.Message);
			return string.Empty;
		}
	}

	/// <summary>
	/// Rebuilds an in-progress level from SerializeStatus output; fewer than seven fields leaves
	/// the state reset.
	/// </summary>
	public void DeserializeStatus(string sData)
	{
		try
		{
			ResetStatus();
			if (!string.IsNullOrEmpty(sData))
			{
				m_levelOptions = new Level.OptionDataDictionary();
				
				string[] arrSplitted = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				if (arrSplitted.Length >= 7)
				{
					m_eCurrentGridStatus = (GridStatus)lwParseTools.ParseIntSafe(arrSplitted[0], 0);
					m_nNextFreeTimer = lwParseTools.ParseUIntSafe(arrSplitted[1], 0);
					//--
					m_nCardId = lwParseTools.ParseUIntSafe(arrSplitted[2], 0);
					m_nGridCollectionIndex = lwParseTools.ParseIntSafe(arrSplitted[3], 0);
					m_nGridIndex = lwParseTools.ParseIntSafe(arrSplitted[4], 0);
					m_shuffleInfos.m_eChestType = (GameInventory.Chest)lwParseTools.ParseIntSafe(arrSplitted[5], 0);
					m_bFavoriteOnShuffle = lwParseTools.ParseIntSafe(arrSplitted[6], 0) != 0;
					//--
					m_bPending = (m_eCurrentGridStatus != GridStatus.None);
					// Chest values at or above Count are replaced with Bag.
					if ((int)m_shuffleInfos.m_eChestType >= (int)GameInventory.Chest.Count) {
						UnityEngine.Debug.LogWarning("ShuffleManager: Invalid chest type: " + m_shuffleInfos.m_eChestType);
						m_shuffleInfos.m_eChestType = GameInventory.Chest.Bag;
					}
					
					// Collection and grid indices are checked against the loaded assets;
					// out-of-range values reset the level state but keep the card id.
					int nGridCollectionArrayCount = lwAssetHolder.GetAssetArrayCount("GridCollection");
					GridCollection gridCollection = (m_nGridCollectionIndex < nGridCollectionArrayCount && m_nGridCollectionIndex >= 0) ? lwAssetHolder.GetArrayAssetElement<GridCollection>("GridCollection", m_nGridCollectionIndex) : null;
					if (gridCollection == null || m_nGridIndex < 0 || m_nGridIndex >= gridCollection.gridCount) {
						ResetStatus(false);
					} else {
						GridModel gridModel		= GridModel.DeserializeFromStorage(gridCollection, m_nGridIndex);
						BuildLevelModel(gridModel, m_levelOptions);
					}

					// Restores the card from its id; id 0 clears the card, and then
					// SetupLevelOptions keeps the empty options dictionary created above.
					ForceCardModel((int)m_nCardId);
					SetupLevelOptions();
					// The level model was built with the earlier options object, so it is pointed
					// at the dictionary the card has just filled.
					if (m_levelModel != null) {
						m_levelModel.optionsDataDictionary = m_levelOptions;
					}
				}
			}
		}
		catch(System.Exception except)
		{
			UnityEngine.Debug.LogError("Shuffle DeserializeStatus " + except.Message + "\n\nData-" + sData);
		}
	}
	
	/// <summary>
	/// Clears the history and counter only; the running level is not affected.
	/// </summary>
	public void ResetHistory()
	{
		m_nShuffleCounter = 0;
		m_shuffleResults.Clear();
	}
	
	/// <summary>
	/// Writes "counter_entry;entry;...", for example "12_34#1#85#2;35#0#90#1"; with no entries the
	/// output ends in '_'.
	/// </summary>
	public string SerializeHistory()
	{
		try
		{
			StringBuilder sbData = new StringBuilder();

			sbData.Append(m_nShuffleCounter.ToString());
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			for (int i = 0; i < m_shuffleResults.Count; ++i) {
				if (i > 0)
					sbData.Append(SERIALIZATION_RESULT_SEPARATOR);
				m_shuffleResults[i].Serialize(sbData);
			}
			
			//--
			return sbData.ToString();
		}
		catch(System.Exception except)
		{
			UnityEngine.Debug.LogError("Serializing ShuffleManager History " + except.Message);
			return string.Empty;
		}
	}

	/// <summary>
	/// Restores the counter and the entries; an entry's card model is reloaded by the next Shuffle.
	/// </summary>
	public void DeserializeHistory(string sData)
	{
		try
		{
			this.ResetHistory();
			if (!string.IsNullOrEmpty(sData))
			{
				// Only the first two '_' fields are read; the entries use '#' and ';', so they
				// stay in the second field.
				string[] arrSplitted = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				if (arrSplitted.Length >= 2)
				{
					
					m_nShuffleCounter = lwParseTools.ParseIntSafe(arrSplitted[0], 0);
					
					//--
					string arrData = arrSplitted[1];
					if (!string.IsNullOrEmpty(arrData))
					{
						int nIndex = -1;
						int nPrev = 0;
		
						int nEnd = arrData.Length;
						// Walks the ';' positions by hand; a final segment with no ';' runs to the
						// end. "a;b" yields "a" and "b", and an empty segment becomes a reset
						// entry.
						do
						{
							nIndex = arrData.IndexOf(SERIALIZATION_RESULT_SEPARATOR, nPrev);
							if(nIndex == -1)
								nIndex = nEnd;
			
							string resultSerialized = arrData.Substring(nPrev, nIndex - nPrev);
							m_shuffleResults.Add(new ShuffleResult(resultSerialized));
			
							nPrev = nIndex + 1;
						} while(nIndex < nEnd);
					}
				}
			}
		}
		catch(System.Exception except)
		{
			UnityEngine.Debug.LogError("Shuffle History " + except.Message + "\n\nData-" + sData);
		}
	}
	//
	// END SERIALISATION FUNCTIONS

	//========================================================================================================
	// DEBUG FUNCTIONS:
	//
	public LevelModel ForceGridModel(GridModel gridModel, Level.OptionDataDictionary levelOptions, int nCollectionIdx, int nGridIdx)
	{
		// Builds the model before storing the indices, so the solver header comes from whatever
		// indices were current before this call.
		m_levelOptions = levelOptions;
		BuildLevelModel(gridModel, m_levelOptions);
		m_nGridCollectionIndex = nCollectionIdx;
		m_nGridIndex = nGridIdx;
		return m_levelModel;
	}
	
	/// <summary>
	/// Overrides the chest for the current level without affecting the pending copy.
	/// </summary>
	public void ForceChosenChestType(GameInventory.Chest eChestType)
	{
		m_shuffleInfos.m_eChestType = eChestType;
	}

	public void ForceCardModel(string sCardId)
	{
		int nParsed = lwParseTools.ParseIntSafe(sCardId, 0);
		ForceCardModel(nParsed);		
	}

	/// <summary>
	/// Ids of 0 or less clear both the id and the card model.
	/// </summary>
	public void ForceCardModel(int nId)
	{
		if (nId > 0) {
			m_nCardId = (uint)nId;
			ForceCardModel(lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager.GetCardModel((uint)nId));
		} else {
			m_nCardId = 0;
			m_shuffleInfos.m_cardModel = null;
		}		
	}

	/// <summary>
	/// Expects a non-null card, since its id is read immediately.
	/// </summary>
	public void ForceCardModel(CardModel card)
	{
		m_shuffleInfos.m_cardModel = card;
		m_nCardId = card.GetId();
	}
	
	/// <summary>
	/// Counts how many of the newest history entries in a row were automatic shuffles. For [manual,
	/// auto, auto] the result is 2, and an empty history gives 0.
	/// </summary>
	public int GetAutomaticShuffleCummulated()
	{
		int shuffleCntr = 0;
		if (m_shuffleResults != null) {
			int nbShuffles = m_shuffleResults.Count;
			if (nbShuffles > 0) {
				while (shuffleCntr < nbShuffles && m_shuffleResults[nbShuffles-shuffleCntr-1].bManualShuffle == false) {
					shuffleCntr++;
				}
			}
		}
		return  shuffleCntr;
	}
	//
	// END DEBUG FUNCTIONS
	
	//--------------------------------------------------------------------------------------------
	private void BuildLevelModel(GridModel gridModel, Level.OptionDataDictionary levelOptions)
	{
		// regeneramos el modelo del nivel
		m_levelModel = new LevelModel();
		m_levelModel.Init(gridModel);
		m_levelModel.optionsDataDictionary = levelOptions;
		// Negative indices, which the random 3×3 fallback cannot produce but ForceGridModel can,
		// give a header with difficulty -1 instead of reading an asset.
		if (m_nGridCollectionIndex >= 0 && m_nGridIndex >= 0) {
			GridCollection gridCollection = lwAssetHolder.GetArrayAssetElement<GridCollection>("GridCollection", m_nGridCollectionIndex);
			m_gridSolverHeader = gridCollection.GetGridSolverHeader(m_nGridIndex);
		} else {
			m_gridSolverHeader = new GridCollection.GridSolverHeader();
			m_gridSolverHeader.m_nDifficulty = -1;
		}
	}

	/// <summary>
	/// Picks one of four quarter-turn angles and one of four flip modes: 0 is no flip, 1 flips X, 2
	/// flips Y and 3 flips both.
	/// </summary>
	private void ApplyGridRotationAndFlip(ref GridModel gridModel)
	{
		int[] rotations = new int[4] { 0, 90, 180, 270 };
		//
		int rotationIndex = UnityEngine.Random.Range(0, rotations.Length);
		//--
		int flipIndex = UnityEngine.Random.Range(0, 4);

		int nRotationAngle = rotations[rotationIndex];
		bool bFlipX = flipIndex == 1 || flipIndex == 3;
		bool bFlipY = flipIndex == 2 || flipIndex == 3;

		gridModel.RotateAndFlip(nRotationAngle, bFlipX, bFlipY);
	}

	/// <summary>
	/// Replaces m_levelOptions with the card's options; with no card the existing dictionary is
	/// kept.
	/// </summary>
	private void SetupLevelOptions()
	{
        if (m_shuffleInfos.m_cardModel != null) {
            m_shuffleInfos.m_cardModel.FillOptions(out m_levelOptions);
        }
	}
}
