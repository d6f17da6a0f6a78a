/*
 * Holds tutorial help settings read from an XML help element: an idle time, an error count, a
 * color button text id and flag, and a list of tactics with their text ids. The XML constructor
 * reads the attributes, then consumes child HELP_TACTIC elements until the closing HELP_DATA
 * element, leaving the reader on that end tag. GetAllowedTacticsArray hands the tactic list to
 * callers. GetTacticText matches a move's used tactics against that list and builds a localized
 * hint, filling placeholders from the move's drawn cells.
 */
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
public class TutoHelpData
{
	//-----------------------------------------------------------------------------
	public struct TutoAllowedTactic
	{
		public string sTxtId;
		public Solver.Tactic solveTactic;
		public int nMinValueForText;

		public TutoAllowedTactic(lwXmlReader reader)
		{
			sTxtId = reader.GetAttribute("TxtId", string.Empty);
			solveTactic = reader.GetAttributeEnum<Solver.Tactic>("Tactic", Solver.Tactic.FillAll);
			nMinValueForText = reader.GetAttributeInt("MinValueForText", 4);	// compute only for value > 3
		}
		/// <summary>
		/// Built in code with no text id, so ComputeTacticString returns an empty string for it
		/// whatever the minimum is.
		/// </summary>
		public TutoAllowedTactic(Solver.Tactic tactic)
		{
			sTxtId = string.Empty;
			solveTactic = tactic;
			nMinValueForText = 1;
		}
	}

    public List<TutoAllowedTactic> m_allowedTactics;
	public float m_fIdleTime;
	public int m_nErrorCount;
	public string m_sColorButtonTxtId;
	public bool m_bUseColorButton;

    //-----------------------------------------------------------------------------
    public TutoHelpData(ref lwXmlReader reader)
    {
		m_fIdleTime = reader.GetAttributeFloat("Time", -1.0f);
		m_nErrorCount = reader.GetAttributeInt("Error", -1);
		m_sColorButtonTxtId = reader.GetAttribute("ColorButtonTxtId", GameParams.localizationKeys.tutoHelpColorButton);
		m_bUseColorButton = reader.GetAttributeBool("UseColorButton", true);
        // Must run after the attribute reads, because it advances the reader through the child
        // elements.
        ReadTutoAllowedTactic(ref reader);
    }

	//-----------------------------------------------------------------------------
	public TutoHelpData()
	{
		m_fIdleTime = 1.0f;
		m_nErrorCount = -1;
		m_sColorButtonTxtId = "ColorButtonTxtId";
		m_bUseColorButton = true;
		m_allowedTactics = new List<TutoAllowedTactic>();
		m_allowedTactics.Add(new TutoAllowedTactic(Solver.Tactic.FillAll));
		m_allowedTactics.Add(new TutoAllowedTactic(Solver.Tactic.DeltaOne2c));
	}

	//-----------------------------------------------------------------------------
	public Solver.Tactic[] GetAllowedTacticsArray()
	{
		int nSize = m_allowedTactics.Count;
		// An empty list yields null rather than an empty array, so callers must check for null.
		if (nSize > 0)
		{
			Solver.Tactic[] tactics = new Solver.Tactic[nSize];
			for (int i = 0; i < nSize; i++)
			{
				tactics[i] = m_allowedTactics[i].solveTactic;
			}
			return tactics;
		}
		return null;
	}

	//-----------------------------------------------------------------------------
	public string GetTacticText(Solver.MoveResult moveResult)
	{
		string sHelpText = string.Empty;

		Solver.Tactic[] usedTactics = moveResult.GetUsedTactics();
		// Used tactics are tried in order and the first non-empty text wins. A match whose text
		// comes out empty, for example below its minimum, lets the search go on.
		for (int i = 0; i < usedTactics.Length && sHelpText == string.Empty; ++i)
		{
			for (int k = 0; k < m_allowedTactics.Count && sHelpText == string.Empty; ++k)
			{
				if (m_allowedTactics[k].solveTactic == usedTactics[i])
				{
					sHelpText = ComputeTacticString(usedTactics[i], m_allowedTactics[k].sTxtId, moveResult, m_allowedTactics[k].nMinValueForText);
				}
			}
		}
		return sHelpText;
	}

    //-----------------------------------------------------------------------------
    private string ComputeTacticString(Solver.Tactic tactic, string sTxtId, Solver.MoveResult moveResult, int nMinValue)
    {
		if (string.IsNullOrEmpty(sTxtId))
		{
			return string.Empty;
		}
		// Tactics other than the two handled below return the localized string unchanged.
		string sHelpText = GameSingleton.instance.langManager.GetString(sTxtId);
        switch (tactic)
        {
            case Solver.Tactic.FillAll:
				int nFillAllCount = moveResult.drawnCells.Length;
                // With a minimum of 4, five drawn cells give "%VALUE%" replaced by "5", while
                // three drawn cells give an empty string.
                sHelpText = nFillAllCount >= nMinValue ? sHelpText.Replace("%VALUE%", nFillAllCount.ToString()) : string.Empty;
                break;
            case Solver.Tactic.DeltaZero2c:
                List<int> deltaValues = GetDeltaValues(moveResult.drawnCells, moveResult.isSequenceInRow);
                // Text is produced only when the drawn cells form exactly two runs.
                if (deltaValues.Count == 2)
                {
                    sHelpText = sHelpText.Replace("%VALUE0%", deltaValues[0].ToString());
                    sHelpText = sHelpText.Replace("%VALUE1%", deltaValues[1].ToString());
                }
                else
                {
                    sHelpText = string.Empty;
                }
                break;
        }
        return sHelpText;
    }

	//-----------------------------------------------------------------------------
	private void ReadTutoAllowedTactic(ref lwXmlReader xr)
	{
		m_allowedTactics = new List<TutoAllowedTactic>();

		// Stops when input ends or at the HELP_DATA end tag, comparing names case-insensitively
		// via ToUpper. Any other child element is skipped.
		while (xr.Read() &&
					(xr.NodeType != lwXmlReader.lwXmlNodeType.EndElement ||
					xr.Name.ToUpper() != "HELP_DATA"))
		{
			if (xr.IsNodeElement() &&
					xr.Name.ToUpper() == "HELP_TACTIC")
			{
				m_allowedTactics.Add(new TutoAllowedTactic(xr));
			}
		}
	}

    //-----------------------------------------------------------------------------
    private List<int> GetDeltaValues(int[] nCellArray, bool bRow)
    {
        // With the count at 0, the first cell starts a run of 1 whether or not it tests as
        // sequential.
        int nPrev = -2;  // previous cell index
        int nCurr = 0;  // count sequential cell
        List<int> deltaValueList = new List<int>();
        for (int i = 0; i < nCellArray.Length; ++i)
        {
            int nLocalCurr = nCellArray[i]; // current cell index
			int nDelta = nLocalCurr - nPrev;
			// In row mode, consecutive indices must differ by 1; otherwise they must differ by 8.
			bool bIsSequential = (bRow && nDelta == 1) || (!bRow && nDelta == 8);
            if (bIsSequential)
            {
                nCurr++;
            }
            else
            {
                // Closes the previous run. Example in row mode: cells {3,4,7,8} give runs [2,2].
                if (nCurr != 0)
                {
                    deltaValueList.Add(nCurr);
                }
                nCurr = 1;
            }
            nPrev = nLocalCurr;
        }
        // Adds the last run, which the loop never closes. An empty cell array returns an empty
        // list.
        if (nCurr != 0)
        {
            deltaValueList.Add(nCurr);
        }
        return deltaValueList;
    }
}
