/*
 * Holds a tutorial script parsed from XML: an ordered list of steps, chests with slot state, menu
 * tutorials keyed by id, and conditions that trigger steps. The constructor resets state and
 * parses through AddSubMetaTuto, which can be called again to append more content. At runtime
 * CheckMetaTutoConditions starts steps whose condition holds, and ValidMetaTutoConditions marks
 * them done when their step completes. Serialize and Deserialize save and restore per-condition
 * and per-chest state as one character per entry, conditions first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MetaTuto
{
	// Steps
	private List<MetaTutoStep>				m_steps			=	new List<MetaTutoStep>();

	// Chests
	private List<MetaTutoChest>				m_chests		=	new List<MetaTutoChest>();

	// Menus
	private Dictionary<string /* TutoId */, MetaTutoMenu> m_menuTutoDic = new Dictionary<string, MetaTutoMenu>();

	// Conditions
	private List<MetaTutoCondition>			m_conditions	=	new List<MetaTutoCondition>();

	// Flags
	private	int[]							m_nFlagArray	= new int[15];

	//----------------------------------------------------------

	public MetaTuto(lwXmlReader xr)
	{
		m_steps.Clear();
		m_chests.Clear();
		m_menuTutoDic.Clear();
		m_conditions.Clear();
		// Every flag entry starts at -1, meaning no Flag step names that flag; CheckFlagStep fills
		// in step indexes during parsing.
		for (int i = 0; i < m_nFlagArray.Length; i++) 
		{
			m_nFlagArray[i] = -1;
		}
		AddSubMetaTuto(xr);
	}

	//========================================================================================
	// Properties
	//========================================================================================
	public int nStepCount { get { return m_steps.Count; } }

	//========================================================================================
	// Public methods
	//========================================================================================
	public void AddSubMetaTuto(lwXmlReader xr)
	{
		// Reads to the end of the reader and then closes it, so the reader cannot be reused;
		// elements with other names are skipped.
		while (xr.Read())
		{
			if (!xr.IsNodeElement())
				continue;
			switch (xr.Name)
			{
				// Steps
				case "META_STEP":
					MetaTutoStep s = new MetaTutoStep(xr);
					// Passing the count before Add gives the index the step will have, e.g. the
					// fourth parsed step records index 3; a later Flag step for the same flag
					// overwrites the earlier index.
					CheckFlagStep(s, m_steps.Count);
					m_steps.Add(s);
					break;

				// Chests
				case "META_CHEST":
					m_chests.Add(new MetaTutoChest(xr));
					break;

				// Menus
				case "MENU_TUTO":
					string sId = xr.GetAttribute("id");
					// Dictionary.Add throws on a repeated id, so each MENU_TUTO id must be unique
					// across all appended XML.
					m_menuTutoDic.Add(sId, new MetaTutoMenu(xr.ReadSubtree()));
					break;

				// Conditions
				case "META_CONDITION":
					m_conditions.Add(new MetaTutoCondition(xr));
					break;
			}
		}
		xr.Close();
	}

	//----------------------------------------------------------

	public MetaTutoStep GetMetaStep(int nStep)
	{
		// Only the upper bound is checked, so a negative index throws rather than returning null.
		return nStep < m_steps.Count ? m_steps[nStep] : null;
	}

	//----------------------------------------------------------

	public int FindGridTutoStep(string sTutoId, out int nNumMetaChest, bool bForceShuffle = true, bool bInTuto = true, Action<string> gridTutoParsedCbk = null)
	{
		GameSingleton p = GameSingleton.instance;

		// Scans steps in order and stops at the first match; ForceShuffle steps run only when
		// bForceShuffle is set, while ForceCard steps always run because && binds tighter than ||.
		// Example: steps OpenChest, GridTuto "TUTO_001", LaunchMenu "OpenChest", GridTuto
		// "TUTO_002" searched for "TUTO_002" pass "TUTO_001" to the callback, leave nNumMetaChest
		// at 2 and return 3.
		nNumMetaChest = 0;

		int nCount = m_steps.Count;
		for (int i = 0; i < nCount; ++i)
		{
			if (m_steps[i].eType == MetaTutoType.ForceShuffle && bForceShuffle || m_steps[i].eType == MetaTutoType.ForceCard)
			{
				p.tutoManager.ForceShuffle(m_steps[i].sParam, m_steps[i].eChestType, m_steps[i].nCoins, m_steps[i].nSkillRanks, bInTuto);

				// Return the hook type launch step so that its hook will be executed
				if(sTutoId == "TUTO_000" && m_steps[i].eType == MetaTutoType.ForceCard)
				{
					return i;
				}
			}

			if (m_steps[i].eType == MetaTutoType.GridTuto)
			{
				// Contains is a substring test, so the id matches anywhere inside the step
				// parameter.
				if (m_steps[i].sParam.Contains(sTutoId))
                {
					return i;
				}
				else if(gridTutoParsedCbk != null)
				{
					gridTutoParsedCbk(m_steps[i].sParam);
				}
			}

			if(m_steps[i].eType == MetaTutoType.OpenChest)
			{
				nNumMetaChest++;
			}

			if(m_steps[i].eType == MetaTutoType.LaunchMenu && m_steps[i].sParam == "OpenChest")
			{
				nNumMetaChest++;
			}
		}
		return -1;
	}

	//----------------------------------------------------------

	public MetaTutoChest GetChest(int nChestIndex)
	{
		if (nChestIndex >= 0 && nChestIndex < m_chests.Count)
		{
			return m_chests[nChestIndex];
		}
		return null;
	}

	//----------------------------------------------------------

	public MetaTutoChest GetChestBySlot(int nSlot)
	{
		int nCount = m_chests.Count;
		for (int i = 0; i < nCount; i++)
		{
			MetaTutoChest c = m_chests[i];
			// Unassigned and opened chests are excluded, and the first chest in list order with
			// that slot wins.
			if (c.bAffected && c.nNumSlot==nSlot)
			{
				return c;
			}
		}
		return null;
	}

	//----------------------------------------------------------

	public int GetFirstFreeChestSlotIdx()
	{
		int nCount = m_chests.Count;
		for (int i = 0; i < nCount; i++)
		{
			MetaTutoChest c = m_chests[i];
			if (c.bAffected && c.m_bFree)
			{
				return c.nNumSlot;
			}
		}
		return -1;
	}

	//----------------------------------------------------------

	public int GetShorterChestSlotIdx()
	{
		int nCount = m_chests.Count;
		for (int i = 0; i < nCount; i++)
		{
			MetaTutoChest c = m_chests[i];
			if (c.bAffected && c.m_bFree)
			{
				return c.nNumSlot;
			}
		}
		return -1;
	}

	//----------------------------------------------------------

	public MetaTutoMenu GetMenuTuto(string sId)
	{
		MetaTutoMenu m = null;
		if (m_menuTutoDic.ContainsKey(sId))
		{
			m = m_menuTutoDic[sId];
			// The stored menu object is reset on every lookup, so each caller gets it back at its
			// start; unknown ids give null.
			m.Reset();
		}
		return m;
	}

	//----------------------------------------------------------

	public bool AreMetaTutoConditionsDone()
	{
		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			if (!c.bDone)
			{
				return false;
			}
		}
		return true;
	}

	//----------------------------------------------------------

	public void CheckMetaTutoConditions(MetaTutoCondition.ConditionType eType = MetaTutoCondition.ConditionType.Count)
	{
		GameSingleton p = GameSingleton.instance;

		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			// ConditionType.Count acts as a wildcard that checks every condition.
			if (eType == MetaTutoCondition.ConditionType.Count || c.eType == eType)
			{
				if (c.CheckCondition(p))
				{
					// A save follows each condition that passes, so one call can save several
					// times; a started LaunchMenu condition can pass again on later checks and so
					// reapply its step.
					p.ApplyMetaTutoStep(c.action, "_Start", null, null, 0);
					p.Save(GameSave.Context.CheckMetaTutoConditions);
				}
			}
		}
	}

	//----------------------------------------------------------

	public bool ValidMetaTutoConditions(MetaTutoStep currentStep)
	{
		bool bResult = false;
		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			// |= does not short-circuit, so every condition is visited and all whose action equals
			// the step are marked done.
			bResult |= c.ValidCondition(currentStep);
		}
		return bResult;
	}

	public MetaTutoStep GetMenuTutoConditionFromName(MetaTutoType tutoType, string sName)
	{
		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoStep m = m_conditions[i].action;
			// Searches the steps attached to conditions, not m_steps.
			if (m.eType == tutoType && m.sParam == sName)
			{
				return m;
			}
		}
		return null;
	}

	//----------------------------------------------------------

	public string Serialize()
	{
		string sData = string.Empty;
		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			// The order, conditions then chests, must match Deserialize, which reads one character
			// per entry.
			sData += c.Serialize();
		}

		nCount = m_chests.Count;
		for (int i = 0; i < nCount; i++)
		{
			MetaTutoChest c = m_chests[i];
			sData += c.Serialize();
		}

		return sData;
	}


	public void Deserialize(string sData)
	{
		int nConditionCount = m_conditions.Count;
		int nChestsCount = m_chests.Count;

		// A length that differs from the total entry count leaves all state untouched, e.g. 3
		// conditions and 4 chests need exactly 7 characters.
		if (sData.Length != (nConditionCount + nChestsCount))
		{
			return;
		}

		for (int i = 0; i < nConditionCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			c.Deserialize(sData[i].ToString());
			if (c.bStarted)
			{
				// Conditions restored as started have their step applied again, so that step is
				// running after a load.
				GameSingleton.instance.ApplyMetaTutoStep(c.action, "_Start", null, null, 0);
			}
		}
		for(int i=0;i<m_chests.Count;i++)
		{
			MetaTutoChest c = m_chests[i];
			// Chest characters follow the condition characters, hence the nConditionCount offset.
			c.Deserialize(sData[nConditionCount+i].ToString());
		}
	}

	//----------------------------------------------------------

	public void Reset()
	{
		// Only condition states are cleared; chest slots and flag indexes keep their values.
		int nCount = m_conditions.Count;
		for (int i = 0; i < nCount; ++i)
		{
			MetaTutoCondition c = m_conditions[i];
			c.Reset();
		}
	}

	public int GetFlagStep(TutoManager.FlagType eFlag)
	{
		if (eFlag == TutoManager.FlagType.Count)
		{
			return -1;
		}
		else
		{
			return m_nFlagArray[(int)eFlag];
		}
	}

	//========================================================================================
	// Private methods
	//========================================================================================
	private void CheckFlagStep(MetaTutoStep	step, int nStep)
	{
		if(step.eType == MetaTutoType.Flag)
		{
			// An unparsable parameter falls back to Count and leaves the array unchanged.
			TutoManager.FlagType eFlag = lwParseTools.ParseEnumSafe<TutoManager.FlagType>(step.sParam, TutoManager.FlagType.Count);
			if (eFlag != TutoManager.FlagType.Count)
			{
				m_nFlagArray[(int)eFlag] = nStep;
			}
		}
	}

	//----------------------------------------------------------
}
