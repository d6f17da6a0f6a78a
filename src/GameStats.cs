/*
 * Tracks play statistics for a run, one Level record per level. StartLevel creates a fresh list
 * holding one record and AddLevel appends more; every per-level member reads or writes only the
 * last record. Setters clamp values, most to zero or more and the multiplier to at least one,
 * store only on change, and fire the score, multiplier or soft currency callback where one exists.
 * Once a forced lose is recorded the score no longer changes, and AddScore adds nothing after a
 * result is set. Per-level members assume StartLevel has run; IsInit reports whether records
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameStats
{    
    /// <summary>
    /// Fired by the bonusScoreMultiplier setter with the old and new values, and by the
    /// remaining-duration setter when the duration grows.
    /// </summary>
    public delegate void OnScoreMultiplierUpdated(int nOldValue, int nNewValue);
    public OnScoreMultiplierUpdated onScoreMultiplierUpdated;

    public delegate void OnScoreUpdated(int nOldScore, int nNewScore);
    /// <summary>
    /// Fired by AddScore and SetScore with the old total and the new total, already clamped at 0.
    /// </summary>
    public OnScoreUpdated onScoreUpdated
    {
        get { return m_onScoreUpdatedCbk; }
        set { m_onScoreUpdatedCbk = value; }
    }

    public delegate void OnSoftCurrencyCounterUpdated(int nOldCount, int nNewCount);
    /// <summary>
    /// Fired only by the nSoftCurrencyCount setter, when the clamped value actually changes.
    /// </summary>
    public OnSoftCurrencyCounterUpdated onSoftCurrencyUpdated
    {
        get { return m_onSoftCurrencyUpdatedCbk; }
        set { m_onSoftCurrencyUpdatedCbk = value; }
    }

    /// <summary>
    /// Holds the counters for one level. The constructor and Reset set the same values, so a fresh
    /// record differs from a reset one only in its tutorial flag and starting score.
    /// </summary>
    class Level
    {
        /// <summary>
        /// Count means the level has no result yet; AddScore only adds points while this holds.
        /// </summary>
        public GameContext.GameResult eResult = GameContext.GameResult.Count;
        public bool bTutoLevel;
        public int cellsFilledCount;
        public int colorChangeCount;
        public int moveCount;
        public int nErrorCount;
        public int[] nErrorTypeCount;
        public int[] nPowerUps;
        public int nRequestedColorChangedCount;
        public int[] nSpecialStatesSolved;

        public bool bForceLose;
        public int nScore;
        public int collectedBonusesCount;
        public int nBonusScoreMultiplier;
        public float bonusScoreMultiplierRemainingDuration;

        public int nBonusTime;

        public int[] nContinueCountArray;
        public int nSoftCurrencyCount;
        public int nSoftCurrencyAfterDouble;

        public int nSkillPoints;
        public SkillRankData.SkillClass eSkillClass;
        public float fDuration;

        public bool bCardScoreBeaten;
        public bool bHighScoreBeaten;

        public Level()
        {
            Reset(false, 0);
        }

        public void Reset(bool bTutorial, int nInitialScore)
        {
            eResult = GameContext.GameResult.Count;
            bTutoLevel = bTutorial;
            cellsFilledCount = 0;
            nErrorCount = 0;
            // The arrays are reallocated on each reset. References handed out earlier by
            // nUsedPowerUps or nSpecialStatesSolved then point at the old arrays, not this
            // record's.
            nPowerUps = new int[GameEnums.powerCount];
            for (int i = 0; i < nPowerUps.Length;i++ )
            {
                nPowerUps[i] = 0;
            }

            int nErrorTypeMaxSize = (int)GameEnums.ErrorType.Count;
            nErrorTypeCount = new int[nErrorTypeMaxSize];

            for (int i = 0; i < nErrorTypeMaxSize; i++)
            {
                nErrorTypeCount[i] = 0;
            }

            nRequestedColorChangedCount = 0;
            nSpecialStatesSolved = new int[(int)GameEnums.CellSpecialState.Count];

            collectedBonusesCount = 0;

            bForceLose = false;
            // The level starts from the given score, such as the prefill points passed to
            // StartLevel or AddLevel, not from 0.
            nScore = nInitialScore;

            // A multiplier of 1 means no bonus; the bonusScoreMultiplier setter never lets it drop
            // below 1.
            nBonusScoreMultiplier = 1;
            bonusScoreMultiplierRemainingDuration = 0f;

            fDuration = 0f;
            nBonusTime = 0;

            colorChangeCount = 0;
            moveCount = 0;

            // Three continue slots, indexed by GameContinueType; AddContinueType ignores types
            // past the end.
            nContinueCountArray = new int[3];
            nSoftCurrencyCount = 0;
            nSoftCurrencyAfterDouble = 0;

            nSkillPoints = 0;
            eSkillClass = SkillRankData.SkillClass.Fail;

            bCardScoreBeaten = false;
            bHighScoreBeaten = false;
        }

        /// <summary>
        /// Sums continues of every type for this level: slots {1, 0, 2} give 3. Returns 0 if the
        /// array is absent.
        /// </summary>
        public int ComputeAllContinues()
        {
            if(nContinueCountArray != null)
            {
                int nCount = 0;

                int nSize = nContinueCountArray.Length;
                for(int i = 0; i < nSize; i++)
                {
                    nCount += nContinueCountArray[i];
                }

                return nCount;
            }

            return 0;
        }

        /// <summary>
        /// Counts only continues taken because time ran out; GetRemainingTime uses this count to
        /// extend the clock.
        /// </summary>
        public int GetTimeContinueCount()
        {
            if (nContinueCountArray != null)
            {
               
                return nContinueCountArray[(int)GameEnums.GameContinueType.OutOfTime];
            }

            return 0;
        }
    }

    /// <summary>
    /// Drops all records; IsInit then returns false until StartLevel runs again.
    /// </summary>
    public void Reset()
    {
        m_levelStats = null;
    }

    public bool IsInit()
    {
        return m_levelStats != null && m_levelStats.Count > 0;
    }

    /// <summary>
    /// Replaces any earlier list, so levels from a previous run no longer count in GetRetryCount.
    /// </summary>
    public void StartLevel(bool bTutorial,int nPrefillLevelPoints)
    {
        m_levelStats = new List<Level>();
        AddLevel(bTutorial, nPrefillLevelPoints);
    }

    /// <summary>
    /// Does nothing before StartLevel has created the list. Otherwise the new record becomes the
    /// current level for every member.
    /// </summary>
    public void AddLevel(bool bTutorial,int nPrefillLevelScore)
    {
        if (m_levelStats != null)
        {
            Level level = new Level();
            level.Reset(bTutorial, nPrefillLevelScore);
            m_levelStats.Add(level);
        }
    }

    /// <summary>
    /// Adds nValue to the counter for eState; negative values subtract, and nothing clamps the
    /// result.
    /// </summary>
    public void UpdateSpecialStateSolve(GameEnums.CellSpecialState eState,int nValue)
    {
        GetCurrentLevel().nSpecialStatesSolved[(int)eState] += nValue;
    }

    /// <summary>
    /// Increments and returns the new count for eType, or returns 0 when the index falls outside
    /// the array.
    /// </summary>
    public int AddErrorType(GameEnums.ErrorType eType)
    {
        int nType = (int)eType;
        Level level = GetCurrentLevel();

        if (level.nErrorTypeCount != null && nType < level.nErrorTypeCount.Length)
        {
            return ++level.nErrorTypeCount[nType];
        }

        return 0;
    }

    /// <summary>
    /// Sets the score to 0 and marks the level as force-lost, after which AddScore and SetScore
    /// leave the score alone.
    /// </summary>
    public void ForceLose()
    {
        ForceScore(0);
    }

    /// <summary>
    /// SetScore runs before the flag is set, because SetScore returns early once bForceLose is
    /// true. On a level that is already force-lost, the score therefore stays as it was.
    /// </summary>
    public void ForceScore(int nScore)
    {
        SetScore(nScore);

        Level level = GetCurrentLevel();
        level.bForceLose = true;
    }

    public int AddScore(int nPoints,bool applyCurrentMultiplier = true)
    {
        if (nPoints == 0)
        {
            return 0;
        }

        // Only gains are multiplied; losses pass through unscaled. At multiplier 3, 15 points
        // become 45, while -10 stays -10.
        if (nPoints >= 0 && applyCurrentMultiplier)
        {
            nPoints = Mathf.RoundToInt(nPoints * bonusScoreMultiplier);
        }


        Level level = GetCurrentLevel();

        // Returns 0 instead of the scaled points, so the caller learns that nothing was added.
        if(level.bForceLose)
        {
            return 0;
        }

        // Once a result is set, the points are still scaled and returned, but they are not added
        // to the score and no callback fires.
        if (level.eResult == GameContext.GameResult.Count)
        {
            int nOldScore = level.nScore;
            // The total never goes below 0: from 20, adding -50 gives 0, and the callback reports
            // (20, 0).
            int nNewScore = Mathf.Max(0,nOldScore + nPoints);

            level.nScore = nNewScore;

            if(m_onScoreUpdatedCbk != null)
            {
                m_onScoreUpdatedCbk(nOldScore, nNewScore);
            }            
        }

        // Returns the scaled points, not the change actually applied; the two differ when the
        // total is clamped at 0.
        return nPoints;
    }

    /// <summary>
    /// Clamps to at least 0 and fires the callback only on a real change; has no effect after a
    /// forced lose.
    /// </summary>
    public void SetScore(int nScore)
    {
        Level level = GetCurrentLevel();

        if(level.bForceLose)
        {
            return;
        }

        int nOldScore = level.nScore;
        int nNewScore = Mathf.Max(0, nScore);

        if (nOldScore != nNewScore)
        {
            level.nScore = nNewScore;

            if (m_onScoreUpdatedCbk != null)
            {
                m_onScoreUpdatedCbk(nOldScore, nNewScore);
            }
        }
    }

    public float GetRemainingTime(float fMaxDuration)
    {
        // Base duration plus bonus time plus a fixed extension per out-of-time continue, minus the
        // time played, floored at 0. With base 60, bonus 10 and no continues, after 25 played this
        // gives 45.
        return Mathf.Max(0f, fMaxDuration + nBonusTime + (nTimeContinueCount * GameParams.CONTINUE_TIME_ADDED) - fDuration); ;
    }

    /// <summary>
    /// Returns the current level to the no-result state, so AddScore adds points again.
    /// </summary>
    public void ClearResult()
    {
        GetCurrentLevel().eResult = GameContext.GameResult.Count;
    }

    //Properties

    public GameContext.GameResult eResult
    {
        get { return GetCurrentLevel().eResult; }
        set { GetCurrentLevel().eResult = value; }
    }

    public bool bTutoLevel
    {
        get { return GetCurrentLevel().bTutoLevel; }
    }

    /// <summary>
    /// This setter, like those of moveCount, nErrorCount, nRequestedColorChangedCount,
    /// collectedBonusesCount, fDuration and nBonusTime, clamps negatives to 0, stores only on
    /// change and fires no callback.
    /// </summary>
    public int cellsFilledCount
    {
        get { return GetCurrentLevel().cellsFilledCount; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.cellsFilledCount;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.cellsFilledCount = nNewValue;
            }
        }
    }

    public int moveCount
    {
        get { return GetCurrentLevel().moveCount; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.moveCount;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.moveCount = nNewValue;
            }
        }
    }

    public int nErrorCount
    {
        get { return GetCurrentLevel().nErrorCount; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.nErrorCount;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.nErrorCount = nNewValue;
            }
        }
    }

    /// <summary>
    /// Returns the record's array itself, so writes through it change the current level's power-up
    /// counts.
    /// </summary>
    public int[] nUsedPowerUps
    {
        get { return GetCurrentLevel().nPowerUps; }
    }

    public int nRequestedColorChangedCount
    {
        get { return GetCurrentLevel().nRequestedColorChangedCount; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.nRequestedColorChangedCount;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.nRequestedColorChangedCount = nNewValue;
            }
        }
    }

    public int[] nSpecialStatesSolved
    {
        get { return GetCurrentLevel().nSpecialStatesSolved; }
    }



    /// <summary>
    /// Read-only; the score changes only through AddScore, SetScore or ForceScore.
    /// </summary>
    public int nScore
    {
        get { return GetCurrentLevel().nScore; }
    }

    //Bonuses
    public int collectedBonusesCount
    {
        get { return GetCurrentLevel().collectedBonusesCount;}
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.collectedBonusesCount;
            int nNewValue = Mathf.Max(value, 0);

            if (nNewValue != nOldValue)
            {
                level.collectedBonusesCount = nNewValue;
            }
        }
    }

    /// <summary>
    /// Values below 1 are raised to 1, so 0 or -2 both give 1. A change fires
    /// onScoreMultiplierUpdated with the old and new values.
    /// </summary>
    public int bonusScoreMultiplier
    {
        get { return GetCurrentLevel().nBonusScoreMultiplier; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.nBonusScoreMultiplier;
            int nNewValue = Mathf.Max(value, 1);

            if (nNewValue != nOldValue)
            {
                level.nBonusScoreMultiplier = nNewValue;

                if(onScoreMultiplierUpdated != null)
                {
                    onScoreMultiplierUpdated(nOldValue, nNewValue);
                }
            }
        }
    }

    /// <summary>
    /// Reaching 0 resets the multiplier to 1, which fires its own callback if the multiplier
    /// changed. An increase fires the callback with the current multiplier as both arguments, e.g.
    /// (2, 2). A decrease that stays above 0 fires nothing.
    /// </summary>
    public float bonusScoreMultiplierRemainingDuration
    {
        get { return GetCurrentLevel().bonusScoreMultiplierRemainingDuration; }
        set
        {
            Level level = GetCurrentLevel();

            float fOldValue = level.bonusScoreMultiplierRemainingDuration;
            float fNewValue = Mathf.Max(value, 0f);

            if (fNewValue != fOldValue)
            {
                level.bonusScoreMultiplierRemainingDuration = fNewValue;

                if(fNewValue == 0f)
                {
                    bonusScoreMultiplier = 1;
                }

                if(onScoreMultiplierUpdated != null)
                {
                    if (fNewValue > fOldValue)
                    {
                        onScoreMultiplierUpdated(bonusScoreMultiplier, bonusScoreMultiplier);
                    }
                }
            }
        }
    }

    public float fDuration
    {
        get { return GetCurrentLevel().fDuration; }
        set
        {
            Level level = GetCurrentLevel();

            float fOldValue = level.fDuration;
            float fNewValue = Mathf.Max(0f, value);

            if (fNewValue != fOldValue)
            {
                level.fDuration = fNewValue;
            }
        }
    }

    public int nBonusTime
    {
        get { return GetCurrentLevel().nBonusTime; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.nBonusTime;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.nBonusTime = nNewValue;
            }
        }
    }

    /// <summary>
    /// Sums continues across every level in the run, not only the current one.
    /// </summary>
    public int GetRetryCount()
    {
        int nContinueCount = 0;

        int nLevelCount = m_levelStats.Count;
        for(int i = 0; i < nLevelCount; i++)
        {
            nContinueCount += m_levelStats[i].ComputeAllContinues();
        }

        return nContinueCount;
    }

    /// <summary>
    /// Counts the current level's continues only, unlike GetRetryCount.
    /// </summary>
    public int nContinueCount
    {
        get { return GetCurrentLevel().ComputeAllContinues(); }
    }

    public int nTimeContinueCount
    {
        get { return GetCurrentLevel().GetTimeContinueCount(); }
    }

    /// <summary>
    /// Increments and returns the count for eType, or returns 0 if eType falls outside the three
    /// slots.
    /// </summary>
    public int AddContinueType(GameEnums.GameContinueType eType)
    {
        int nType = (int)eType;
        Level level = GetCurrentLevel();

        if (level.nContinueCountArray != null && nType < level.nContinueCountArray.Length)
        {
            return ++level.nContinueCountArray[nType];
        }

        return 0;
    }

    /// <summary>
    /// Clamped to 0 or more; a real change fires onSoftCurrencyUpdated with the old and new counts.
    /// </summary>
    public int nSoftCurrencyCount
    {
        get { return GetCurrentLevel().nSoftCurrencyCount; }
        set
        {
            Level level = GetCurrentLevel();

            int nOldValue = level.nSoftCurrencyCount;
            int nNewValue = Mathf.Max(0, value);

            if (nNewValue != nOldValue)
            {
                level.nSoftCurrencyCount = nNewValue;

                if (m_onSoftCurrencyUpdatedCbk != null)
                {
                    m_onSoftCurrencyUpdatedCbk(nOldValue, nNewValue);
                }
            }
        }
    }

    /// <summary>
    /// Stored as given, with no clamp and no callback, like the properties that follow.
    /// </summary>
    public int nSoftCurrencyAfterDouble
    {
        get { return GetCurrentLevel().nSoftCurrencyAfterDouble; }
        set { GetCurrentLevel().nSoftCurrencyAfterDouble = value; }
    }

    public SkillRankData.SkillClass eSkillClass
    {
        get { return GetCurrentLevel().eSkillClass; }
        set { GetCurrentLevel().eSkillClass = value; }
    }

    public int nSkillPoints
    {
        get { return GetCurrentLevel().nSkillPoints; }
        set { GetCurrentLevel().nSkillPoints = value; }
    }

    public bool bCardScoreBeaten
    {
        get { return GetCurrentLevel().bCardScoreBeaten; }
        set { GetCurrentLevel().bCardScoreBeaten = value; }
    }

    public bool bHighScoreBeaten
    {
        get { return GetCurrentLevel().bHighScoreBeaten; }
        set { GetCurrentLevel().bHighScoreBeaten = value; }
    }

    /// <summary>
    /// The last record is the current level. This requires StartLevel to have run, because it
    /// indexes the list's last element directly.
    /// </summary>
    Level GetCurrentLevel()
    {
        return m_levelStats[m_levelStats.Count-1];
    }

    OnScoreUpdated m_onScoreUpdatedCbk;
    OnSoftCurrencyCounterUpdated m_onSoftCurrencyUpdatedCbk;

    /// <summary>
    /// Null until StartLevel runs, and set back to null by Reset.
    /// </summary>
    List<Level> m_levelStats;
};
