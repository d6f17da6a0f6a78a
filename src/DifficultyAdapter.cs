/*
 * Computes a difficulty multiplier from three parts: a comeback value that eases play after a long
 * absence, a stored emotional offset, and a gameflow multiplier tuned by level results.
 * LoadDefinitions fills a table of per-level average times from a semicolon CSV.
 * UpdateValueWithLevelResult compares each finished level's time with that table and scales the
 * gameflow multiplier up or down after enough successive good or bad results. GetDifficultyMod
 * combines the parts but also advances the comeback state and the last-update time, so each call
 * changes state. Serialize and Deserialize store the state as a versioned string separated by '#'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DifficultyAdapter : ILoadLevelDesignFile
{
    private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '#';
    /// <summary>
    /// Deserialize ignores data whose first field differs from this tag and keeps the reset
    /// defaults.
    /// </summary>
    private const string DIFFICULTY_ADAPTER_SAVE_VERSION = "V0.1";

    //CONST STATIC
    private const uint SECOND_IN_ONE_WEEK = 604800; //Seconds in a Week

    /// <summary>
    /// The gameflow bounds clamp values read back in Deserialize, and the maximum also caps
    /// good-streak increases; the difficulty minimum is a floor on GetDifficultyMod's result.
    /// </summary>
    private const float fGAMEFLOW_MIN_MODIFICATOR = 0.5f;
    private const float fDIFFICULTY_MIN_MODIFICATOR = 0.1f;
    private const float fGAMEFLOW_MAX_MODIFICATOR = 4.0f;

    //MEMBERS
    private uint    m_nLastUpdateTime                   = 0; //current time recorded at begining of session; updated after all Emo computations

    private float   m_fComeBackModificator              = 0.0f;
    private float   m_fEmotionnalModificator            = 0.0f;
    private float   m_fGameflowModificator              = 1.0f;

    /// <summary>
    /// The multiplier changes each time a streak count reaches a multiple of its configured
    /// threshold, and a result that breaks a streak resets that count to 0.
    /// </summary>
    private int     m_nSuccessiveGood                   = 0;
    private int     m_nSuccessiveBad                    = 0;

    /// <summary>
    /// Keyed by the last three characters of a level id; until LoadDefinitions runs it is null and
    /// level results are ignored.
    /// </summary>
    private Dictionary<String, LevelAverageTimeData> m_levelAverageTimeDatas = null;

    //INTERFACE
    public DifficultyAdapter()
    {
        Reset();
    }

    public uint nLastUpdateTime
    {
        get { return this.m_nLastUpdateTime; }
        set { this.m_nLastUpdateTime = value; }
    }

    //Serialization / Deserialization
    public string Serialize()
    {
        try
        {
            StringBuilder kBuilder = new StringBuilder();

            // Field order is version, comeback, emotional, gameflow, good streak, bad streak and
            // last update time, the same positions Deserialize reads.
            kBuilder.Append(DifficultyAdapter.DIFFICULTY_ADAPTER_SAVE_VERSION);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

            kBuilder.Append(m_fComeBackModificator);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            kBuilder.Append(m_fEmotionnalModificator);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            kBuilder.Append(m_fGameflowModificator);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

            kBuilder.Append(m_nSuccessiveGood);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            kBuilder.Append(m_nSuccessiveBad);
            kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            kBuilder.Append(m_nLastUpdateTime);

            return kBuilder.ToString();
        }
        catch (Exception e)
        {
            Debug.LogError("Serializing DifficultyAdapter " + e.Message);
            return string.Empty;
        }
    }

    public void Deserialize(string sData)
    {
        try
        {
            // Starting from defaults means empty, short or wrong-version data leaves the reset
            // values in place.
            Reset();

            if (string.IsNullOrEmpty(sData))
            {
                return;
            }

            string[] kSerializedAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);

            // All seven fields are required, and any extra fields are ignored.
            if (kSerializedAttributes.Length >= 7)
            {
                if (kSerializedAttributes[0] == DIFFICULTY_ADAPTER_SAVE_VERSION)
                {
                    m_fComeBackModificator          =     lwParseTools.ParseFloatSafe(kSerializedAttributes[1], 0);
                    m_fEmotionnalModificator        =     lwParseTools.ParseFloatSafe(kSerializedAttributes[2], 0);
                    // A loaded gameflow value is clamped to the range 0.5 to 4.0.
                    m_fGameflowModificator          =     Mathf.Clamp(lwParseTools.ParseFloatSafe(kSerializedAttributes[3], 0), fGAMEFLOW_MIN_MODIFICATOR, fGAMEFLOW_MAX_MODIFICATOR);

                    m_nSuccessiveGood               =     lwParseTools.ParseIntSafe(kSerializedAttributes[4], 0);
                    m_nSuccessiveBad                =     lwParseTools.ParseIntSafe(kSerializedAttributes[5], 0);
                    m_nLastUpdateTime               =     lwParseTools.ParseUIntSafe(kSerializedAttributes[6], 0);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("DifficultyAdapter " + e.Message + "\n\nData-" + sData);
        }
    }

    //Modificator getter
    public float GetDifficultyMod()
    {
        // Example: a comeback value of 0.2 and emotional 0 give 1 - 0.2 = 0.8, and gameflow 1.5
        // turns that into 1.2; the result never goes below 0.1.
        float fModificator = 1.0f;
        // ComputeComeBack decays the stored comeback value and stamps the current time, so two
        // calls in a row can return different results.
        fModificator += ComputeComeBack();
        fModificator += ComputeEmotional();
        fModificator *= m_fGameflowModificator;
        return Mathf.Max(fDIFFICULTY_MIN_MODIFICATOR, fModificator);
    }

    //Game stuff update, done before GetDifficultyMod
    public void UpdateValueWithLevelResult(String sLevelId, int nError, float fTime, bool bWin)
    {
        if(this.m_levelAverageTimeDatas != null)
        {
            LevelAverageTimeData kTimeValues = null;

            //Level Id can be character_character-number+three-digit difficulty, when we only need three-digit, thus the splitting
            string sLevelIdSplit = sLevelId.Length > 3 ? sLevelId.Substring(sLevelId.Length - 3) : sLevelId;

            // Levels missing from the table leave both streaks unchanged.
            if(this.m_levelAverageTimeDatas.TryGetValue(sLevelIdSplit, out kTimeValues))
            {
                //Threshold is multiplied with level standard deviation to obtain a target value
                float fThreshold = GameParams.DIFFICULTY_ADAPTER.fThresholdMultiplier;
                // Example: an average of 60 s, a deviation of 10 s and threshold 1 give a 50 to 70
                // s band. A win under 50 s within the allowed errors counts as good, over 70 s or
                // any loss counts as bad, and a win inside the band resets both streaks.
                float fTargetLow = kTimeValues.fAvgTime - (fThreshold * kTimeValues.fStdDeviation);
                float fTargetHigh = kTimeValues.fAvgTime + (fThreshold * kTimeValues.fStdDeviation);

                //+Mod for faster time, limited to nErrorAllowed for consistency
                if (fTime < fTargetLow && nError <= GameParams.DIFFICULTY_ADAPTER.nErrorAllowed && bWin == true)
                {
                    ++this.m_nSuccessiveGood;
                    // With a threshold of 3, the 3rd, 6th and 9th successive good results each
                    // multiply the gameflow value, capped at the maximum.
                    if (this.m_nSuccessiveGood % GameParams.DIFFICULTY_ADAPTER.nSuccessiveGoodToChange == 0)
                    {
                        this.m_fGameflowModificator = Mathf.Min(fGAMEFLOW_MAX_MODIFICATOR, this.m_fGameflowModificator * GameParams.DIFFICULTY_ADAPTER.fTimeGoodMultiplier);
                    }
                }
                else
                {
                    this.m_nSuccessiveGood = 0;
                }

                //-Mod for slower time and lose (any time)
                if (fTime > fTargetHigh || bWin == false)
                {
                    ++this.m_nSuccessiveBad;
                    if (this.m_nSuccessiveBad % GameParams.DIFFICULTY_ADAPTER.nSuccessiveBadToChange == 0)
                    {
                        this.m_fGameflowModificator *= GameParams.DIFFICULTY_ADAPTER.fTimeBadMultiplier;
                    }
                }
                else
                {
                    this.m_nSuccessiveBad = 0;
                }
            }
        }
    }

    private float ComputeComeBack()
    {
        // Stays 0 on the first call after Reset, when the last update time is 0, so that call only
        // records the time.
        float fModificator = 0.0f;
        //Get difference in time for retention purpose
        uint nTime = lwTools.GetTimeSinceUnixEpoch();

        //Clamping values
        if (m_nLastUpdateTime != 0)
        {
            uint nTimeDelta = nTime - m_nLastUpdateTime;
            if (nTimeDelta > SECOND_IN_ONE_WEEK)
            {
                // After more than a week since the last update, the comeback value restarts from
                // the configured amount.
                m_fComeBackModificator = GameParams.DIFFICULTY_ADAPTER.fComeBackDecrease;
            }

            // Returns the current comeback value, then lowers the stored one by a per-call step,
            // floored at 0; 0.3 with a step of 0.1 returns 0.3 and stores 0.2.
            fModificator = m_fComeBackModificator;
            m_fComeBackModificator = Mathf.Max(0.0f, (m_fComeBackModificator - GameParams.DIFFICULTY_ADAPTER.fComeBackLevelIncrease));
        }

        //Update lastUpdateTime
        m_nLastUpdateTime = nTime;

        //Negative value to make easier
        return -fModificator;
    }

    private float ComputeEmotional()
    {
        return m_fEmotionnalModificator;
    }

    private void Reset()
    {
        m_nLastUpdateTime = 0;
        m_fComeBackModificator = 0.0f;
        m_fEmotionnalModificator = 0.0f;
        // Neutral state: no comeback or emotional offset and a gameflow multiplier of 1.
        m_fGameflowModificator = 1.0f;
    }

    //INTERFACE INHERITED
    public GameEnums.LevelDesignDocument eDesignDocument
    {
        get
        {
            return GameEnums.LevelDesignDocument.LvlTimeAverage;
        }
    }

    public void LoadDefinitions(string sData)
    {
        if(this.m_levelAverageTimeDatas == null)
        {
            this.m_levelAverageTimeDatas = new Dictionary<String, LevelAverageTimeData>();
        }

        this.m_levelAverageTimeDatas.Clear();

        string[] csvLines = sData.Split(new char[] { '\n', '\r' });
        if (csvLines != null)
        {
            for (int i = 1; i < csvLines.Length; i++)
            {
                string[] csvValues = csvLines[i].Split(new char[] { ';' });
                if (csvValues != null && csvValues.Length >= 3)
                {
                    // Columns are level key, average time and standard deviation, parsed with the
                    // invariant culture; a duplicate key throws from Add, and an unparsable number
                    // throws from float.Parse.
                    this.m_levelAverageTimeDatas.Add(csvValues[0], new LevelAverageTimeData(float.Parse(csvValues[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(csvValues[2], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }
    }

    /// <summary>
    /// Average completion time and its standard deviation for one level key, used to build the good
    /// and bad time band.
    /// </summary>
    private class LevelAverageTimeData
    {
        public LevelAverageTimeData(float fAvg, float fDeviation)
        {
            this.fAvgTime = fAvg;
            this.fStdDeviation = fDeviation;
        }

        public float fAvgTime;
        public float fStdDeviation;
    }
}
