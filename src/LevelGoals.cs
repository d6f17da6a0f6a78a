/*
 * Computes a level's Bronze, Silver and Gold score thresholds, its timer length and its list of
 * bonus cells from a LevelModel and the game's global state. Init stores the model, builds the
 * bonus list first and then evaluates the score and timer formulas, because those formulas read
 * the bonus totals that the bonus list produces. Formulas are evaluated by lwMathEval, and symbol
 * handlers on this class resolve names such as GRID_CELLS or CARD_SCORE_FACTOR from the grid, the
 * played card and GameSingleton. Restart evaluates the formulas again but keeps the bonus list and
 * its totals.
 */
using UnityEngine;
using System;

public class LevelGoals
{
	public enum Kind
	{
		Bronze,
		Silver,
		Gold,
	}

	/// <summary>
	/// With Bronze, Silver and Gold this is 3; GetKindFromScore relies on the enum order running
	/// from lowest to highest goal.
	/// </summary>
	static public readonly int scoreGoalCount = Enum.GetValues(typeof(Kind)).Length;	

	public struct BonusStruct
	{
		/// <summary>
		/// Whether this bonus cell gives points, a multiplier or an extra.
		/// </summary>
		public GameEnums.BonusType m_eBonusPoints;
		/// <summary>
		/// Rarity level 0 to 2 for points and multipliers; always 0 for extras.
		/// </summary>
		public int m_nRarityBonus;
	}

	public LevelGoals(LevelModel levelModel, bool bIsInCompatTest = false)
	{
		// The goal array must exist before Init, which writes into it.
		m_nScoreGoals = new lwEnumArray<Kind, int>();
		Init(levelModel, bIsInCompatTest);
	}

	private LevelModel m_levelModel;

	private BonusStruct[] m_bonusStructArray;
	public BonusStruct[] bonusStructArray { get { return m_bonusStructArray; } }

	private float m_fTimerMaxDuration = 0f;
	public float fTimerMaxDuration { get { return m_fTimerMaxDuration; } }

	private lwEnumArray<Kind, int> m_nScoreGoals;


	public lwEnumArray<Kind, int> nScoreGoals { get { return m_nScoreGoals; } }

	private int m_nTotalBonusPoints = 0;
	public int nTotalBonusPoints { get { return m_nTotalBonusPoints; } }

	private int m_nTotalBonusMultiplier = 0;
	public int nTotalBonusMultiplier { get { return m_nTotalBonusMultiplier; } }

	private bool m_bIsInCompatTest = false;

	public void Init(LevelModel levelModel, bool bIsInCompatTest = false)
	{
		m_levelModel = levelModel;
		m_bIsInCompatTest = bIsInCompatTest;
		// Must run before the score formula, which reads the bonus point and multiplier totals
		// that this step sets.
		SetupBonusCellPointsAndMultipliers();
		UpdateLevelScoreGoalAndTimer();
	}

	public void Restart()
	{
		UpdateLevelScoreGoalAndTimer();
	}

	/// <summary>
	/// Overrides the computed goals until the next Init or Restart recomputes them.
	/// </summary>
	public void ForceLevelScoreGoals(int nScoreGoalBronze, int nScoreGoalSilver, int nScoreGoalGold)
	{
		m_nScoreGoals[Kind.Bronze] = nScoreGoalBronze;
		m_nScoreGoals[Kind.Silver] = nScoreGoalSilver;
		m_nScoreGoals[Kind.Gold] = nScoreGoalGold;
	}

	public void ForceTimerMaxDuration(float fTimerMaxDuration)
	{
		m_fTimerMaxDuration = fTimerMaxDuration;
	}

	/// <summary>
	/// Get the start bonus cell count
	/// </summary>
	public int GetStartBonusCellCount()
	{
		if (m_levelModel == null)
		{
			return 0;
		}
		// A grid-size fraction rounded to whole cells; with a fraction of 0.05 and 100 cells this
		// gives 5.
		return Mathf.RoundToInt(GameParams.GRID_BONUS.fStartCountBasedOnGridSize * m_levelModel.gridModel.cellArray.nArraySize);
	}

	/// <summary>
	/// Update the ScoreGoal and time limit with the score formula.
	/// </summary>
	private void UpdateLevelScoreGoalAndTimer()
	{
		// scoring system
		for (int i = 0; i < scoreGoalCount; i++)
		{
			m_nScoreGoals[i] = 0;
		}


		// init timer


		m_fTimerMaxDuration = 0f;

		// Without a model the goals stay 0 and the timer stays 0, not the 100-second default
		// applied further down.
		if (m_levelModel == null)
		{
			return;
		}

		lwMathEval formulaEvaluator = new lwMathEval();

		// Build the resolver to use with the formula, this is potentially called one time per variable in the formula.
		formulaEvaluator.AddSymbolHandler(LevelScoreSymbolHandler);

		foreach (Kind scoreGoalKind in Enum.GetValues(typeof(Kind)))
		{
			// Binds the goal kind as the last argument, so CARD_SCORE_FACTOR resolves to that
			// kind's factor; the handler is removed after each evaluation, so only one
			// kind-specific handler is present at a time.
			lwMathEval.ProcessSymbolHandler scoreSpecificSymbolHandler = lwCurry.BindLast<lwMathEval.SymbolEventArgs, Kind>(ScoreSpecificSymbolHandler, scoreGoalKind).Invoke;
			formulaEvaluator.AddSymbolHandler(scoreSpecificSymbolHandler);
			double fScoreGoal = formulaEvaluator.Execute(GameParams.SCORE_GOAL.sFormula);
			if (m_bIsInCompatTest)
			{
				// Compatibility tests lower each goal to three quarters, so 1000 becomes 750.
				fScoreGoal *= 0.75;
			}
			// The cast truncates toward zero, so 749.9 becomes 749.
			m_nScoreGoals[scoreGoalKind] = (int)fScoreGoal;
			formulaEvaluator.RemoveSymbolHandler(scoreSpecificSymbolHandler);
		}

		// Evaluated after the kind loop, so no kind-specific handler is registered and
		// CARD_SCORE_FACTOR does not resolve here.
		double fTime = formulaEvaluator.Execute(GameParams.TIMED_LEVEL.sFormula);
		if (m_levelModel.optionsDataDictionary != null && m_levelModel.optionsDataDictionary.HasOptions(Level.Options.Timed))
		{
			// For a timed level, the level's own duration replaces the formula result when that
			// result is not positive or when a grid is being tested.
			if (fTime <= 0 || lwSingletonMonoBehaviour<GameSingleton>.instance.bTestingGrid)
			{
				Level.TimedOptionData timedOptionData = m_levelModel.optionsDataDictionary.GetData<Level.TimedOptionData>();
				fTime = timedOptionData.fDurationInSeconds;
			}
		}
		
		if (fTime <= 0) // if, after all this calculus, we failed to find an acceptable timer value...
		{
			fTime = 100;	// default timer duration
		}

		m_fTimerMaxDuration = (float)fTime;
	}
	
	public  Kind    GetKindFromScore(int nScore)
	{
		// Scans from Gold down and returns the first goal reached; with goals 100, 200 and 300 a
		// score of 250 gives Silver, and a score of 50 still gives Bronze.
		for (int nScoreGoalIndex = scoreGoalCount - 1; nScoreGoalIndex >= 0; nScoreGoalIndex--)
		{
			Kind scoreGoalKind = (Kind) nScoreGoalIndex;

			if (nScore >= m_nScoreGoals[scoreGoalKind])
			{
				return scoreGoalKind;
			}
		}

		return Kind.Bronze;
	}


	private void LevelScoreSymbolHandler(lwMathEval.SymbolEventArgs e)
	{
		GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;
		CardModel currentPlayedCard = gs.context.currentCardModel;
		// Computed on every symbol lookup, whichever symbol is asked for.
		int nCurrentCardPoints = SelreniaTools.GetPlayedCardPoints();

		switch (e.sName)
		{
			// grid info
			case "GRID_CELLS":
				e.fResult = m_levelModel.gridModel.GetCellCount();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "GRID_DIFF":
				// A valid collection and grid index in the context mean the difficulty is read
				// from that collection's solver header.
				if (gs.context.nCurrentCollection >= 0 && gs.context.nCurrentGridIndex >= 0) // level gird model has not been serialized in db. We have to retrieve it from the original collection
				{
					GridCollection gridCollection = lwAssetHolder.GetArrayAssetElement<GridCollection>("GridCollection", gs.context.nCurrentCollection);
					GridCollection.GridSolverHeader gridSolverHeader = gridCollection.GetGridSolverHeader(gs.context.nCurrentGridIndex);
					e.fResult = gridSolverHeader.m_nDifficulty;
				}
				else
				{
					e.fResult = gs.shuffleManager.currentGridSolverHeader.m_nDifficulty;	// levelModel is buggued for the moment so we use the shuffleMangaer as the difficulty when this info is not present in the levelModel
				}
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "GRID_COLORS":
				e.fResult = m_levelModel != null ? m_levelModel.gridModel.nColorCount : 0;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "GRID_WIDTH":
				e.fResult = m_levelModel != null ? m_levelModel.gridModel.nGridWidth : 0;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "GRID_HEIGHT":
				e.fResult = m_levelModel != null ? m_levelModel.gridModel.nGridHeight : 0;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			// card info
			case "CELL_POINTS_MAXBASE":
				e.fResult = GetMaxBasePointsOfUnlockedCards();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;
			case "CELL_POINTS_AVERAGE":
				e.fResult = GetAverageOfCellPoints();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "CARD_BASE_POINTS":
				// With no played card the base points default to 100.
				e.fResult = currentPlayedCard != null ? currentPlayedCard.nBasePoints : 100;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "CARD_CURRENT_POINTS":
				e.fResult = nCurrentCardPoints;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;


			case "MAX_UNLOCKED_TIER":
				e.fResult = gs.cardManager.GetLatestUnlockedTierIndex();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;
			case "MAX_GAME_TIER":
				e.fResult = gs.cardManager.nTierCount;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;


			// score system info (from params)
			case "ALLOWED_ERRORS":
				e.fResult = gs.GetScoreAllowedErrors();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;
			case "PREFILLED_ERROR":
				e.fResult = gs.GetScorePrefilledErrorMalus();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "ERROR_PENALTY_POINTS":
				// Negated, so the formula adds this term to apply the penalty.
				e.fResult = -gs.GetScoreErrorPenaltyPoints();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "COLOR_END_POINTS":
				e.fResult = gs.GetScoreColorEndPoints();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "LINE_END_POINTS":
				e.fResult = gs.GetScoreLineEndPoints();
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			// misc
			case "BONUS_CELLS_POINTS":
				e.fResult = m_nTotalBonusPoints;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			case "BONUS_MULTIPLIERS_POINTS":
				e.fResult = m_nTotalBonusMultiplier;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			// Unknown names are left unresolved so that another registered handler can supply
			// them.
			default:
				break;
		}
	}

	private void ScoreSpecificSymbolHandler(lwMathEval.SymbolEventArgs e, Kind scoreGoalKind)
	{
		switch (e.sName)
		{
			case "CARD_SCORE_FACTOR":
				GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;
				CardModel currentPlayedCard = gs.context.currentCardModel;
				// With no played card the factor defaults to 0.5 for every goal kind.
				e.fResult = currentPlayedCard != null ? currentPlayedCard.GetCurrentScoreGoalFactor(scoreGoalKind) : 0.5f;
				e.eStatus = lwMathEval.SymbolStatus.eFound;
				break;

			default:
				break;
		}
	}

	private int GetAverageOfCellPoints()
	{
		int[] nCellPointArray = lwSingletonMonoBehaviour<GameSingleton>.instance.GetScorePointsCellPoints();
		if (nCellPointArray.Length <= 0)
		{
			return 0;
		}

		int nSumPoints = 0;
		for (int i = 0; i < nCellPointArray.Length; i++)
		{
			nSumPoints += nCellPointArray[i];
		}
		// Integer division truncates the average; points of 10, 20 and 25 give 55 / 3 = 18.
		return nSumPoints / nCellPointArray.Length;
	}

	private int GetMaxBasePointsOfUnlockedCards()
	{
		CardManager cardManager = lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager;
		// Only tier 0 cards are read; when none are unlocked, the default cell score is returned.
		CardModel[] unlockedCardModelArray = cardManager.GetUnlockedCards(0); // just take the base ones, if any of them is unlocked and has higher points, the tier value will be higher

		int nDeckCount = unlockedCardModelArray.Length;
		if (nDeckCount > 0)
		{
			int nMaxValue = 0;
			for (int i = 0; i < nDeckCount; i++)
			{
				int nCardValue = unlockedCardModelArray[i].nBasePoints;
				if (nCardValue > nMaxValue)
				{
					nMaxValue = nCardValue;
				}
			}
			return nMaxValue;
		}

		return GameConstants.DEFAULT_CELL_SCORE;
	}


	private void SetupBonusCellPointsAndMultipliers()
	{
		GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

		m_nTotalBonusPoints = 0;
		m_nTotalBonusMultiplier = 0;

		bool bNoBonus = gs.tutoManager.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_BONUS_CYCLE_REDUCED);
		bNoBonus |= gs.tutoManager.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_NO_BONUS);
		// Bonuses are skipped only when a tutorial reduces or removes them and no forced bonus
		// cell data exists; when skipped, the totals are 0 and the previous array is kept.
		bNoBonus = bNoBonus && gs.tutoManager.GetForcedBonusCellData() == null;
		if (!bNoBonus && m_levelModel != null)
		{
			GridModel gridModel = m_levelModel.gridModel;

			int n = gridModel.GetCellCount();
			// One slot for each pace interval of each bonus kind plus the start cells; with 100
			// cells, paces of 10, 20 and 50 and 5 start cells, this is 10 + 5 + 2 + 5 = 22.
			int size = n / GameParams.SCORE_SYSTEM.nBonusPointDropPace + n / GameParams.SCORE_SYSTEM.nBonusMultiplierDropPace + n / GameParams.GRID_BONUS.extraBonusPace;

			int startCellCount = GetStartBonusCellCount();
			size += startCellCount;

			// The existing array is reused when its length already fits.
			if (m_bonusStructArray == null || m_bonusStructArray.Length != size)
			{
				m_bonusStructArray = new BonusStruct[size];
			}

			// Each card-value range owns three consecutive drop probabilities, so the range index
			// is multiplied by 3.
			int nPlayedCardPoints = GameParams.SCORE_SYSTEM.GetRangeIndexWithCardValue(SelreniaTools.GetPlayedCardPoints()) * 3;

			int nPointDropCount = 0;
			int nMultiplierDropCount = 0;
			// The extra counter starts one pace ahead, so the first slots go to points and
			// multipliers.
			int nExtraDropPaceCount = GameParams.GRID_BONUS.extraBonusPace;

			int nCurrentCardTierIndex = gs.context.currentCardModel != null ? gs.context.currentCardModel.nTierIndex	: 0;
			float fDuration = gs.context.currentCardModel == null ? 1f : gs.context.currentCardModel.GetCurrentBonusDuration();

			for (int i = 0; i < size; ++i)
			{
				BonusStruct bonusStruct = new LevelGoals.BonusStruct();

				float fRand = UnityEngine.Random.Range(0f, 1f);
				// Each slot goes to the kind whose counter is lowest, with ties favoring points
				// and then multipliers; with paces of 10 and 20 the first slots run points,
				// multiplier, points, points.
				if (nPointDropCount <= nMultiplierDropCount && nPointDropCount <= nExtraDropPaceCount)
				{
					// A roll at or below the first probability gives rarity 0, at or below the
					// second gives rarity 1, and anything higher gives rarity 2.
					int nRareLevel = (GameParams.SCORE_SYSTEM.fDropProbas[nPlayedCardPoints] >= fRand) ? 0 : (GameParams.SCORE_SYSTEM.fDropProbas[nPlayedCardPoints + 1] >= fRand) ? 1 : 2;

					int[] nScorePointCellPoints = gs.GetScorePointsCellPoints(true);
					m_nTotalBonusPoints += nScorePointCellPoints[nRareLevel];

					bonusStruct.m_eBonusPoints = GameEnums.BonusType.Points;
					bonusStruct.m_nRarityBonus = nRareLevel;
					nPointDropCount += GameParams.SCORE_SYSTEM.nBonusPointDropPace;
				}
				else if (nMultiplierDropCount <= nExtraDropPaceCount)
				{
					// The comparison runs the other way here: a roll at or above the first
					// threshold gives rarity 0, at or above the second gives rarity 1, and
					// anything lower gives rarity 2.
					int nRareLevel = (GameParams.SCORE_SYSTEM.fProbaMultiplier[0] <= fRand) ? 0 : (GameParams.SCORE_SYSTEM.fProbaMultiplier[1] <= fRand) ? 1 : 2;
					
					// Each multiplier drop adds its value scaled by bonus duration, the tier's
					// cells per second and the card's points, floored for that drop alone before
					// it is summed.
					m_nTotalBonusMultiplier += Mathf.FloorToInt(GameParams.SCORE_SYSTEM.nMultiplierValue[nRareLevel] * fDuration * GameParams.SCORE_SYSTEM.fCellsPerSeconds[nCurrentCardTierIndex] * SelreniaTools.GetPlayedCardPoints());

					bonusStruct.m_eBonusPoints = GameEnums.BonusType.Multipliers;
					bonusStruct.m_nRarityBonus = nRareLevel;
					nMultiplierDropCount += GameParams.SCORE_SYSTEM.nBonusMultiplierDropPace;
				}
				else
				{
					bonusStruct.m_eBonusPoints = GameEnums.BonusType.Extra;
					bonusStruct.m_nRarityBonus = 0;
					nExtraDropPaceCount += GameParams.GRID_BONUS.extraBonusPace;
				}

				m_bonusStructArray[i] = bonusStruct;
			}
		}
	}
}
