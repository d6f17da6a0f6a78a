/*
 * Keeps the player's lifetime play statistics and stores them as one '#'-separated text line.
 * Deserialize always starts from Reset and reads the version tag in the first field. LoadV01 fills
 * the fields common to every version, and the later fields are then read by fixed index.
 * UpdateEndLevel adds one finished grid to the totals, and AddSession counts sessions and distinct
 * calendar days played. Serialize writes the current layout, so it must stay in step with the
 * indices Deserialize reads.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;

public class PlayerStatsData
{
    private const char SERIALIZATION_ATTRIBUTE_SEPARATOR        = '#';
    /// <summary>
    /// Written first by Serialize; a tag Deserialize does not match loads nothing, leaving the
    /// Reset values.
    /// </summary>
    private const string PLAYERSTATSDATA_SAVE_VERSION = "V0.3";

    public uint m_nThresholdCount;

    public uint m_nGridsPlayed;
    public uint m_nGridsWin;
    public uint m_nErrorsCount;
    public uint m_nCellsRevealed;
    public double m_fTotalGridGameTime;

    public long m_nTotalScore;
    public uint m_nBestScore;
    public uint m_nMoves;
    public uint m_nColorChange;

    public uint m_nSessionPlayed;

    /// <summary>
    /// One counter per brick, counting the grids in which that brick was used; its length is set by
    /// Reset.
    /// </summary>
    public uint[] m_nGridWithBricks;

    public string m_sLastPlayedDate;
    public uint m_nPlayedDayCount;

    // Serialize my data
    public string Serialize()
    {
        try
        {
            StringBuilder serializationBuilder = new StringBuilder();
            serializationBuilder.Append(PLAYERSTATSDATA_SAVE_VERSION);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nGridsPlayed);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nGridsWin);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nErrorsCount);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nCellsRevealed);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            // Written with the invariant culture so the fraction separator does not depend on the
            // device locale.
            serializationBuilder.Append(m_fTotalGridGameTime.ToString(CultureInfo.InvariantCulture));
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nTotalScore);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nBestScore);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nMoves);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nColorChange);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nSessionPlayed);

            // The brick counters follow the ten fixed fields, taking index 11 onward in the split
            // output.
            for (int i = 0; i < m_nGridWithBricks.Length; i++)
            {
                serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
                serializationBuilder.Append(m_nGridWithBricks[i]);
            }

            // Added in v0.2
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nThresholdCount);


            // Last (Day) Played and total day count
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_sLastPlayedDate);
            serializationBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            serializationBuilder.Append(m_nPlayedDayCount);

            return serializationBuilder.ToString();
        }
        catch (Exception e) { Debug.LogError("Serializing PlayerStatsData " + e.Message); }

        return string.Empty;
    }

    // Unserialize.
    public void Deserialize(string sData)
    {
        // A parse or index failure is logged with the raw data; fields set before it keep their
        // new values and the rest stay at Reset values.
        try
        {
            Reset();
            if (string.IsNullOrEmpty(sData))
            {
                return;
            }

            string[] aAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
            // Later fields are read by fixed index, so 18, 19 and 20 line up with the threshold,
            // date and day count only when there are seven brick counters (indices 11 to 17).
            switch (aAttributes[0])
            {
                case "V0.1":
                    // Old saves lack the threshold total, so it is estimated at three per grid
                    // played (40 grids give 120), and the date fields get the placeholder defaults
                    // with one day played.
                    LoadV01(aAttributes);

                    // Default thershold count for older saves
                    m_nThresholdCount = m_nGridsPlayed * 3;
                    m_sLastPlayedDate = "1970/01/01";
                    m_nPlayedDayCount = 1;
                    break;

                case "V0.2":
                    LoadV01(aAttributes);
                    m_nThresholdCount = lwParseTools.ParseUIntSafe(aAttributes[18], 0);
                    m_sLastPlayedDate = "1970/01/01";
                    m_nPlayedDayCount = 1;
                    break;

                case PLAYERSTATSDATA_SAVE_VERSION:
                    LoadV01(aAttributes);
                    m_nThresholdCount = lwParseTools.ParseUIntSafe(aAttributes[18], 0);
                    m_sLastPlayedDate = aAttributes[19];
                    m_nPlayedDayCount = lwParseTools.ParseUIntSafe(aAttributes[20], 0);
                    break;

            }
        }
        catch (Exception e) { Debug.LogError("PlayerStatsData " + e.Message + "\n\nData-" + sData); }
    }

    private void LoadV01(string[] sAttributes)
    {
        // With fewer than ten plus the brick count fields nothing is read and every field keeps
        // its Reset value.
        if (sAttributes.Length >= 10 + m_nGridWithBricks.Length)
        {
            int nAttId = 1;
            m_nGridsPlayed = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nGridsWin = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nErrorsCount = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nCellsRevealed = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_fTotalGridGameTime = lwParseTools.ParseDoubleSafe(sAttributes[nAttId++], 0);
            m_nTotalScore = lwParseTools.ParseLongSafe(sAttributes[nAttId++], 0);
            m_nBestScore = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nMoves = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nColorChange = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);
            m_nSessionPlayed = lwParseTools.ParseUIntSafe(sAttributes[nAttId++], 0);

            var nArrayAttId = nAttId;
            for (int i = 0; i < m_nGridWithBricks.Length; i++)
            {
                // Checked per counter, so a line exactly one field short leaves the last counter
                // at zero.
                if (nArrayAttId < sAttributes.Length)
                {
                    m_nGridWithBricks[i] = lwParseTools.ParseUIntSafe(sAttributes[nArrayAttId], 0);
                    nArrayAttId++;
                }
            }
        }
    }

    /// <summary>
    /// Adds one finished grid's results to the running totals; usedBricks is indexed against the
    /// brick counters, so it must not be longer than that array.
    /// </summary>
    public void UpdateEndLevel(bool bWin, uint nErrorsCount, uint nRevealedCells, double fDuration, uint nScore, uint nMoves, uint nColorChange, bool[] usedBricks, uint nThreshold)
    {
        m_nGridsPlayed++;

        if (bWin)
        {
            m_nGridsWin++;
        }

        m_nErrorsCount              += nErrorsCount;
        m_nCellsRevealed            += nRevealedCells;
        m_fTotalGridGameTime        += fDuration;
        m_nThresholdCount           += nThreshold;
        m_nTotalScore               += nScore;

        if (nScore > m_nBestScore) 
        {
            m_nBestScore            = nScore;
        }

        m_nMoves                    += nMoves;
        m_nColorChange              += nColorChange;

        for (int i = 0; i < usedBricks.Length; i++)
        {
            if (usedBricks[i])
            {
                m_nGridWithBricks[i]++;
            }
        }
    }

    /// <summary>
    /// Counts a session, and counts a new played day only when today is later than the stored date,
    /// which must be in year/month/day form to split into three integers.
    /// </summary>
    public void AddSession()
    {
        m_nSessionPlayed++;

        string[] sDate = m_sLastPlayedDate.Split('/');
        int nLastYear = int.Parse(sDate[0]);
        int nLastMonth = int.Parse(sDate[1]);
        int nLastDay = int.Parse(sDate[2]);

        var sysNow = DateTime.Now;
        int nYear = sysNow.Year;
        int nMonth = sysNow.Month;
        int nDay = sysNow.Day;

        // Year, then month, then day are compared in order, so an earlier year counts whatever the
        // month; a clock set back adds nothing and keeps the stored date.
        if (nLastYear < nYear ||
            (nLastYear == nYear && nLastMonth < nMonth) ||
            (nLastYear == nYear && nLastMonth == nMonth && nLastDay < nDay))
        {
            ++m_nPlayedDayCount;
            // Written in the same slash form that the split above parses on the next session.
            m_sLastPlayedDate = sysNow.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

    }

    public void Reset()
    {
        m_nGridsPlayed              = 0;
        m_nSessionPlayed            = 0;
        m_nGridsWin                 = 0;
        m_nErrorsCount              = 0;
        m_nCellsRevealed            = 0;
        m_fTotalGridGameTime        = 0;

        m_nTotalScore               = 0;
        m_nBestScore                = 0;
        m_nMoves                    = 0;
        m_nColorChange              = 0;

        // A fresh array replaces the old one, sized by the current brick count.
        m_nGridWithBricks = new uint[GameEnums.brickCount];

        m_nThresholdCount           = 0;

        // With the placeholder date and zero days, the first AddSession counts day one.
        m_sLastPlayedDate           = "1970/01/01";
        m_nPlayedDayCount           = 0;
}
}
