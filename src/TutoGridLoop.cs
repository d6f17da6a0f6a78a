/*
 * Describes a repeating range of tutorial steps, Start to End inclusive, read from a LOOP element,
 * together with static helpers that TutoGrid calls with its loop list. CheckLoop rewinds the step
 * index when a loop's last step ends, restarts the range and marks the loop breakable.
 * CheckLoopBreak ends a breakable loop that covers the current step and returns its Goto index.
 * CheckLoopStarted tracks a loop's first entry, and score adjustments flow back through
 * TutoLoopModificator.
 */
using System.Collections.Generic;

public class TutoGridLoop
{
	public class TutoEntryLoopData
	{
		public float m_fCurrentScoreValue;

		public TutoEntryLoopData()
		{
			m_fCurrentScoreValue = 0;
		}
	}

	public struct TutoLoopModificator
	{
		public float fAdjustedScore;
	}

	public enum TutoLoopState
	{
		NotStarted,
		Started,
		Ended,

		Count
	}

	public TutoGridLoop(lwXmlReader reader)
	{
		m_nStepStart = reader.GetAttributeInt("Start", 0);
		m_nStepEnd = reader.GetAttributeInt("End", 1);
		m_fScorePercentToAddAtLoopEnd = reader.GetAttributeFloat("ScoreJaugePercentToAdd", 0);

		m_bBreakable = reader.GetAttributeBool("Breakable", false);
		// Read after End so the default follows it; for example, End 3 gives Goto 4.
		m_nStepToGoAfterBreak = reader.GetAttributeInt("Goto", m_nStepEnd + 1);

		m_currentState = TutoLoopState.NotStarted;
	}

	public void CheckStart(ref TutoLoopModificator adjustData)
	{
		switch (m_currentState)
		{
			case TutoLoopState.NotStarted:
				m_tutoEntryData = new TutoEntryLoopData();

				m_currentState = TutoLoopState.Started;
				break;
			case TutoLoopState.Started:
				adjustData.fAdjustedScore = m_tutoEntryData.m_fCurrentScoreValue;
				break;
		}
	}

	public void SetEnd(ref TutoLoopModificator adjustData)
	{
		m_currentState = TutoLoopState.Ended;
		// Scales the stored value by one plus the percent attribute; for example, 10 with 0.5
		// gives 15.
		adjustData.fAdjustedScore = m_tutoEntryData.m_fCurrentScoreValue * (m_fScorePercentToAddAtLoopEnd + 1);
	}

	public void Restart(List<TutoGridStep> tutoSteps)
	{
		m_currentState = TutoLoopState.NotStarted;
		// Also clears breakable, which only CheckLoop sets again.
		m_bBreakable = false;

		for (int i = m_nStepStart; i <= m_nStepEnd; ++i)
		{
			tutoSteps[i].SetTouchScreen(false);
		}
	}

	// --------------------------------------
	// --------------------------------------
	public static bool CheckLoop(List<TutoGridLoop> loopList, List<TutoGridStep> tutoSteps, ref int nCurrentStep)
	{
		// ---------------------------------------------------
		// Test si à l'étape en cours commence une boucle
		// ---------------------------------------------------

		if (loopList != null)
		{
			for (int i = 0; i < loopList.Count; ++i)
			{
				// The first loop whose End equals the finished step wins; every step in its range
				// is restarted and touch-screen is enabled for it.
				if (loopList[i].m_nStepEnd == nCurrentStep)
				{
					// On remet la current step au début de la loop
					nCurrentStep = loopList[i].m_nStepStart;
					// on en a besoin pour l'interruption prématurée de la loop
					loopList[i].m_bBreakable = true;

					for (int j = loopList[i].m_nStepStart; j <= loopList[i].m_nStepEnd; ++j)
					{
						tutoSteps[j].Restart();
						tutoSteps[j].SetTouchScreen(true);
					}
					return true;
				}
			}
		}
		return false;
	}

	public static bool CheckLoopBreak(List<TutoGridLoop> loopList, int nCurrentStep, ref int nNextStep, ref TutoLoopModificator adjustData)
	{
		if (loopList != null)
		{
			for (int i = 0; i < loopList.Count; ++i)
			{
				// Inclusive range test; the first breakable loop containing the step wins.
				if (loopList[i].m_nStepEnd >= nCurrentStep && loopList[i].m_nStepStart <= nCurrentStep && loopList[i].m_bBreakable)
				{
					loopList[i].SetEnd(ref adjustData);
					// resultat de break loop 
					nNextStep = loopList[i].m_nStepToGoAfterBreak;
					return true;
				}
			}
		}
		return false;
	}
	
	public static bool CheckLoopStarted(List<TutoGridLoop> loopList, int nCurrentStep, ref TutoLoopModificator adjustData)
	{
		if (loopList != null)
		{
			for (int i = 0; i < loopList.Count; ++i)
			{
				if (loopList[i].m_nStepStart == nCurrentStep)
				{
					loopList[i].CheckStart(ref adjustData);
					return true;
				}
			}
		}
		return false;
	}

	public int m_nStepStart;
	public int m_nStepEnd;
	public bool m_bBreakable;
	public int m_nStepToGoAfterBreak;
	public TutoLoopState m_currentState;

	TutoEntryLoopData m_tutoEntryData;
	float m_fScorePercentToAddAtLoopEnd;

}
