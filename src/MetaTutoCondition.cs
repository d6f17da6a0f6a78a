/*
 * Pairs a tutorial step with a trigger test on game state and tracks its progress from None to
 * Started to Done. CheckCondition moves it to Started when its test passes, ValidCondition moves
 * it to Done when its step is reported finished, and Reset returns it to None. Only the state is
 * saved, as the decimal value of ConditionState.
 */
using UnityEngine;
using System;

public class MetaTutoCondition
{
	//========================================================================================
	// Constants
	//========================================================================================
	public enum ConditionType
	{
		LevelUp,
		ChestCount,
		AnimalCount,
		ReadyChestCount,
		QuestsUnlocked,
		AutomaticShuffleCumul,
		FlagReached,
		MultiUnlocked,
		Count
	}

	/// <summary>
	/// Values serialize as the digits 0, 1 and 2, one character each.
	/// </summary>
	public enum ConditionState
	{
		None = 0,
		Started,
		Done
	}

	//========================================================================================
	// Variables
	//========================================================================================
	private MetaTutoStep		m_action;
	private ConditionType		m_eType;
	private ConditionState		m_eState;
	/// <summary>
	/// Boxed int for the numeric types, a TutoManager.FlagType for FlagReached, null otherwise;
	/// CheckCondition casts it back to those types.
	/// </summary>
	private object				m_param;
	
	/// <summary>
	/// Callers must box param as the type CheckCondition casts to for eType, or the cast there
	/// throws InvalidCastException.
	/// </summary>
	public MetaTutoCondition(MetaTutoStep action, ConditionType eType, object param)
	{
		m_action	= action;
		m_eType		= eType;
		m_param		= param;
		m_eState	= ConditionState.None;
	}
	
	public MetaTutoCondition(lwXmlReader xr)
	{
		m_action	= new MetaTutoStep(xr);
		// A missing or unparsable type becomes Count, which no case of CheckCondition matches, so
		// such a condition never starts.
		m_eType		= xr.GetAttributeEnum<ConditionType>("eConditionType", ConditionType.Count);

		switch (m_eType)
		{
			case ConditionType.LevelUp:
			case ConditionType.ChestCount:
			case ConditionType.AnimalCount:
			case ConditionType.ReadyChestCount:
			case ConditionType.AutomaticShuffleCumul:
				// Missing or unparsable parameters become 0.
				m_param	= lwParseTools.ParseIntSafe(xr.GetAttribute("sConditionParam", "0"), 0);
				break;

			case ConditionType.QuestsUnlocked:
				// QuestsUnlocked and MultiUnlocked use no parameter and keep m_param null.
				break;

			case ConditionType.FlagReached:
				m_param = lwParseTools.ParseEnumSafe<TutoManager.FlagType>(xr.GetAttribute("sConditionParam", string.Empty), TutoManager.FlagType.Count);
				break;
		}
		m_eState	= ConditionState.None;
	}

	//========================================================================================
	// Properties
	//========================================================================================
	public MetaTutoStep		action	{ get { return m_action; } }
	public ConditionType	eType	{ get { return m_eType; } }
	public ConditionState	eState	{ get { return m_eState; } }
	public object			param	{ get { return m_param; } }

	//----------------------------------------------------------

	public bool				bStarted	{ get { return m_eState == ConditionState.Started; } }
	public bool				bDone		{ get { return m_eState == ConditionState.Done; } }

	//========================================================================================
	// Public methods
	//========================================================================================
	public bool CheckCondition(GameSingleton pGame)
	{
		// Done conditions are never rechecked; started ones are rechecked only when their step is
		// LaunchMenu, and then return true again unless AnimalCount marks them Done, since no case
		// resets Started.
		if (bDone || (bStarted && m_action.eType != MetaTutoType.LaunchMenu))
		{
			return false;
		}

		switch (m_eType)
		{
			case ConditionType.LevelUp:
				int nLevel = pGame.inventory.GetItemValue(GameInventory.ItemType.Experience, 1);
				if (nLevel >= (int)m_param)
				{
					m_eState = ConditionState.Started;
				}
				break;

			case ConditionType.ChestCount:
				// Needs the used-slot count to reach the threshold while no slot is started and no
				// launch tutorial name is set.
				if (pGame.chestSlotManager.GetUsedSlotCount() >= (int)m_param &&
					pGame.chestSlotManager.GetStartedSlotCount()==0 &&
					pGame.tutoManager.bIsLaunchTutoNameSet==false)
				{
					m_eState = ConditionState.Started;
				}
				break;

			case ConditionType.AnimalCount:

				// An upgraded card finishes this condition directly as Done, skipping Started, so
				// CheckCondition returns false for it.
				if(pGame.tutoManager.bCardUpgraded == true)
				{
					m_eState = ConditionState.Done;
				}
				else if(pGame.cardManager.GetMaxUpgradableCardOccurrences() >= (int)m_param && pGame.tutoManager.bIsLaunchTutoNameSet==false && pGame.state.currentState == GameState.StateType.LAUNCH)
				{
					m_eState = ConditionState.Started;
				}

				break;

			case ConditionType.ReadyChestCount:
				if (pGame.chestSlotManager.GetReadySlotIndex()>=0 && pGame.tutoManager.bIsLaunchTutoNameSet==false)
				{
					m_eState = ConditionState.Started;
				}
				break;

			case ConditionType.QuestsUnlocked:
				if (pGame.tutoManager.bQuestsUnlocked)
				{
					m_eState = ConditionState.Started;
				}
				break;

			case ConditionType.AutomaticShuffleCumul:
				if (pGame.shuffleManager.GetAutomaticShuffleCummulated() >= (int)m_param)
				{
					m_eState = ConditionState.Started;
				}
				break;

			case ConditionType.FlagReached:
				if(pGame.tutoManager.HasReachedFlag((TutoManager.FlagType)m_param))
				{
					m_eState = ConditionState.Started;
				}
                break;

            case ConditionType.MultiUnlocked:
                if (pGame.tutoManager.IsMultiUnlocked())
                {
                    m_eState = ConditionState.Started;
                }
                break;
		}
		// True only when this call leaves the condition in Started; Done or unchanged None give
		// false.
		return bStarted;
	}
	
	//----------------------------------------------------------

	public bool ValidCondition(MetaTutoStep	step)
	{
		// Only the condition whose action equals the step is finished; its step is tracked with
		// "_End", matching the "_Start" used when MetaTuto applies it.
		if (m_action==step)
		{
			m_action.CheckTracking("_End");
			m_eState = ConditionState.Done;
			return true;
		}
		return false;
	}

	//----------------------------------------------------------

	public string Serialize()
	{
		return ((int)m_eState).ToString();
	}

	//----------------------------------------------------------

	public void Deserialize(string sData)
	{
		// Unparsable text restores None.
		m_eState = lwParseTools.ParseEnumSafe<ConditionState>(sData, ConditionState.None);
	}

	//----------------------------------------------------------

	public void Reset()
	{
		m_eState = ConditionState.None;
	}
}
