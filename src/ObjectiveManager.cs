/*
 * Keeps the player's quest and achievement progress and the objective definitions it is judged
 * against. Definitions are parsed from level-design XML into a dictionary keyed by id. Each
 * Progress entry is linked to its Definition when it is created or loaded, so definitions must be
 * loaded first. Gameplay reports events through SetProgressValue or AddProgressValue; each
 * matching entry checks the event data against its definition, with "$n" placeholders filled from
 * the entry's overrides. Changed entries go to the network in one batch, and completions go to the
 * registered callback. Quests are grouped by difficulty: only the first eligible quest of a
 * difficulty, in list order, is advanced or checked, and at most one is listed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class ObjectiveManager : ILoadLevelDesignFile
{
	/// <summary>
	/// Separates whole Progress records in the serialized string. Progress fields use '#' and
	/// override lists use ',', so a record splits cleanly on this character.
	/// </summary>
	private const char SERIALIZATION_SEPARATOR = '|';

	public GameEnums.LevelDesignDocument eDesignDocument { get { return GameEnums.LevelDesignDocument.Objectives; } }


	/// <summary>
	/// Filled only by LoadDefinitions through Dictionary.Add, so two definitions with the same sId
	/// in the XML make the load throw.
	/// </summary>
	private Dictionary<string, Definition> m_definitionDic = new Dictionary<string, Definition>();



	/// <summary>
	/// List order matters. Per-difficulty quest handling in SetProgressValue, CompleteQuest and
	/// IsGridLinkedToQuest acts on the first fitting entry it meets.
	/// </summary>
	private List<Progress> m_progressList = new List<Progress>();
	/// <summary>
	/// Multicast delegate combined by AddCallback and RemoveCallback. Invoked only from
	/// SetProgressValue, once for each entry that becomes completed.
	/// </summary>
	private ObjectiveCompletedCallback m_cbkObjectiveComplete;

	public bool bProgressed { get { return m_bProgressed; } }
	/// <summary>
	/// Raised when an update changes an entry that was not yet completed. Lowered only by
	/// GetProgressList when it is asked for recently progressed entries.
	/// </summary>
	private bool m_bProgressed = false;

	public void AddCallback(ObjectiveCompletedCallback cbk)
	{
		m_cbkObjectiveComplete += cbk;
	}

	public void RemoveCallback(ObjectiveCompletedCallback cbk)
	{
		m_cbkObjectiveComplete -= cbk;
	}

	/// <summary>
	/// Sort order for GetProgressList. Higher priority comes first because the priority comparison
	/// is negated. For equal priority, the higher completion ratio comes first, then ascending sId.
	/// Example: a completed difficulty-1 quest (priority 28) sorts before an unfinished
	/// difficulty-0 quest (priority 19).
	/// </summary>
	private static int ProgressCompare(Progress progressA, Progress progressB)
	{
		//by priority
		int nPriorityComparison = progressA.GetPriority().CompareTo(progressB.GetPriority());
		if (nPriorityComparison != 0)
			return -nPriorityComparison;
		//if same priority: by completion %
		float fCompletionRatioA = progressA.GetCompletionRatio();
		float fCompletionRatioB = progressB.GetCompletionRatio();
		if (fCompletionRatioA < fCompletionRatioB)
			return 1;
		if (fCompletionRatioA > fCompletionRatioB)
			return -1;
		return progressA.sId.CompareTo(progressB.sId);
	}

	/// <summary>
	/// Reconciles ruleContext.questCardNeededList with the cards that WinLevelWithCard quests ask
	/// for. Entries still wanted have nShuffleCount incremented and are kept. Entries no longer
	/// wanted are removed, and new cards are appended with fresh entries. Example: list {5, 7} and
	/// wanted {7, 9} gives 7 (count +1) and 9 (new), and 5 is dropped. With nothing wanted, the
	/// list is cleared.
	/// </summary>
	public void UpdateShuffleRuleContext(ShuffleRuleManager.RuleContext ruleContext)
	{
		if (ruleContext.questCardNeededList == null)
			ruleContext.questCardNeededList = new List<ShuffleRuleManager.QuestCardNeeded>();

		// A card wanted by two quests appears here twice. Each existing list entry consumes only
		// one copy, so the leftover copy is appended as a separate entry.
		List<uint> cardsWanted = new List<uint>();
		for (int i = 0; i < m_progressList.Count; ++i)
		{
			Progress curProgress = m_progressList[i];
			if (curProgress.definition != null && curProgress.definition.eCategory == ObjectiveCategory.Quest &&
				curProgress.definition.eType == ObjectiveType.WinLevelWithCard)
			{
				string[] idStrings = curProgress.definition.GetInvolvedCardIds();
				for (int j = 0; j < idStrings.Length; ++j)
				{
					// Resolves a "$n" placeholder id through this quest's overrides, using the
					// id's position j as the override index. Ids without a matching placeholder
					// pass through unchanged.
					string sInvolvedCardId = curProgress.ApplyOverride(idStrings[j], j);
					// Anything that is not a non-negative integer, such as a placeholder left
					// unresolved, parses to -1 and is skipped.
					int nCardId = lwParseTools.ParseIntSafe(sInvolvedCardId, -1);
					if (nCardId >= 0)
						cardsWanted.Add((uint)nCardId);
				}
			}
		}
		if (cardsWanted.Count > 0)
		{
			//1) keep already wanted
			for (int i = ruleContext.questCardNeededList.Count - 1; i >= 0; --i)
			{
				uint nRuleCardId = ruleContext.questCardNeededList[i].nCardId;
				if (cardsWanted.Contains(nRuleCardId))
				{
					ruleContext.questCardNeededList[i].nShuffleCount++;
					cardsWanted.Remove(nRuleCardId);
				}
				else
					ruleContext.questCardNeededList.RemoveAt(i); //2) remove no longer needed
			}
			//3) add new wanted
			for (int i = 0; i < cardsWanted.Count; ++i)
				ruleContext.questCardNeededList.Add(new ShuffleRuleManager.QuestCardNeeded(cardsWanted[i]));
		}
		else
			ruleContext.questCardNeededList.Clear();
	}

	/// <summary>
	/// Rebuilds the definition table from XML. Every element is inspected; QUEST and ACHIEVEMENT
	/// elements go to Definition.Create, which reads on to the matching end tag. Other elements are
	/// ignored. Progress entries already in m_progressList keep the Definition objects they were
	/// linked to earlier.
	/// </summary>
	public void LoadDefinitions(string sXml)
	{
		m_definitionDic.Clear();

		lwXmlReader reader = new lwXmlReader();
		reader.Init(sXml);
		while (reader.Read())
		{
			if (reader.IsNodeElement())
			{
				Definition definition = null;

				switch (reader.Name)
				{
					case "QUEST":
						definition = Definition.Create(ref reader, ObjectiveCategory.Quest);
						break;
					case "ACHIEVEMENT":
						definition = Definition.Create(ref reader, ObjectiveCategory.Achievement);
						break;
					default:
						break;
				}

				// Create returns null for a node with a missing id, an unknown type or invalid
				// type data, and such nodes are dropped silently.
				if (definition != null)
					m_definitionDic.Add(definition.sId, definition);
			}
		}
	}

	public Definition GetDefinition(string sId)
	{
		// Returns before the lookup, because Dictionary.TryGetValue throws on a null key.
		if (String.IsNullOrEmpty(sId))
			return null;

		Definition value = null;
		m_definitionDic.TryGetValue(sId, out value);
		return value;
	}

	/// <summary>
	/// Discards all progress, quests included, and seeds one fresh entry per achievement
	/// definition. Each entry has value 0, target nAmount from the definition, no overrides,
	/// difficulty 0, no expiry (nTimeEnd 0) and bNew false. Quests come back only through
	/// AddProgress or deserialization.
	/// </summary>
	public void ResetProgress()
	{
		m_progressList.Clear();
		foreach (Definition definition in m_definitionDic.Values)
		{
			if (definition.eCategory == ObjectiveCategory.Achievement)
			{
				Progress progress = new Progress(definition.sId, 0, false, false, definition.nAmount, null, 0, 0, false);
				progress.definition = definition;

				m_progressList.Add(progress);
			}
		}
	}

	public bool HasProgress()
	{
		return m_progressList != null && m_progressList.Count > 0;
	}

	/// <summary>
	/// Linear search that returns the first entry with this id, or null when there is none.
	/// </summary>
	public Progress GetProgress(string sId)
	{
		for (int i = 0; i < m_progressList.Count; i++)
		{
			Progress objective = m_progressList[i];
			if (objective.sId == sId)
				return objective;
		}
		return null;
	}

	/// <summary>
	/// Adds a new quest entry with value 0, flagged bNew. The definition is null when the id is
	/// unknown. No check for an existing entry with the same id is made.
	/// </summary>
	public void AddProgress(string sId, int nAmount, string[] sOverrides, int nDifficulty, uint nTimeEnd)
	{
		Progress progress = new Progress(sId, 0, false, false, nAmount, sOverrides, nDifficulty, nTimeEnd, true);
		progress.definition = GetDefinition(sId);

		m_progressList.Add(progress);
	}

	public void AddProgressList(List<object> oObjectives)
	{
		if (oObjectives != null)
		{
			for (int i = 0; i < oObjectives.Count; ++i)
			{
				// Each element is expected to be a dictionary carrying sId, nAmount, aOverrides,
				// nDifficulty and nTimeEnd, as read by the helpers below.
				Dictionary<string, object> oObjective = oObjectives[i] as Dictionary<string, object>;
				string sId = oObjective.GetValueString("sId");
				int nAmount = oObjective.GetValueInt32("nAmount");
				string[] overrides = oObjective.GetValueListAsStringArray("aOverrides");
				int nDifficulty = oObjective.GetValueInt32("nDifficulty");
				uint nTimeEnd = oObjective.GetValueUInt32("nTimeEnd");

				AddProgress(sId, nAmount, overrides, nDifficulty, nTimeEnd);
			}
		}
	}

	/// <summary>
	/// Marks the listed entries as synced. Ids with no entry are ignored, and a null array does
	/// nothing.
	/// </summary>
	public void SetProgressArraySynced(string[] sIds)
	{
		if (sIds != null)
		{
			for (int i = 0; i < sIds.Length; ++i)
			{
				Progress progress = GetProgress(sIds[i]);
				if (progress != null)
					progress.SetSyncDone();
			}
		}
	}

	//one progress per quest
	public void CompleteQuest( int nDifficulty )
	{
		// Completes only the first uncompleted quest of this difficulty in list order, then sends
		// that single entry to the network. Unlike SetProgressValue, it neither raises the
		// completion callback nor sets m_bProgressed.
		for( int i = 0; i < m_progressList.Count; ++i )
		{
			Progress progress = m_progressList[i];
			if( progress.definition != null && progress.definition.eCategory == ObjectiveCategory.Quest
				&& progress.nDifficulty == nDifficulty && !progress.bCompleted )
			{
				progress.SetCompleted();
				{
					NetworkManager networkManager = GameSingleton.instance.network;
					List<Progress> aProgress = new List<Progress>();
					aProgress.Add( progress );
					networkManager.ObjectiveSetValues( aProgress );
				}
				break;
			}
		}
	}

	/// <summary>
	/// Overwrites the value of matching entries. AddProgressValue below adds to it instead; both
	/// forward to the private overload.
	/// </summary>
	public void SetProgressValue(ObjectiveType eType, int nValue, string sData = null)
	{
		SetProgressValue( eType, nValue, sData, false );
	}
	public void AddProgressValue(ObjectiveType eType, int nAdd = 1, object data = null)
	{
		SetProgressValue( eType, nAdd, data, true );
	}

	/// <summary>
	/// Core update. Every achievement is offered the event. A quest is offered it only if no
	/// earlier quest of the same difficulty was already considered in this pass. The first quest of
	/// a difficulty takes that slot even when it is completed or expired, so later quests of that
	/// difficulty are not advanced.
	/// </summary>
	private void SetProgressValue(ObjectiveType eType, int nValue, object data, bool bIncrement)
	{
		if (m_progressList == null)
			return;

		List<int> aConcernedQuestDifficulties = new List<int>();
		List<Progress> aProgressUpdate = new List<Progress>();
		for (int i = 0; i < m_progressList.Count; i++)
		{
			Progress progress = m_progressList[i];
			bool bProgressChanged = false;
			bool bWasCompleted = progress.bCompleted;
            bool bIsQuest = progress.definition != null && progress.definition.eCategory == ObjectiveCategory.Quest;
			if( !bIsQuest || !aConcernedQuestDifficulties.Contains(progress.nDifficulty))
			{
				// SetValue returns true only on the transition to completed, so the callback fires
				// once per completion. Expired entries are not updated but still claim their
				// difficulty slot below.
				if (!progress.HasExpired() && progress.SetValue(eType, nValue, data, bIncrement, out bProgressChanged))
				{
					if( m_cbkObjectiveComplete != null )
						m_cbkObjectiveComplete(progress);
				}
				if( bIsQuest )
					aConcernedQuestDifficulties.Add(progress.nDifficulty);
			}

			if (bProgressChanged)
			{
				// An update to an entry that was already completed is still sent to the network
				// but does not count as recent progress.
				if( !bWasCompleted )
					m_bProgressed = true;
				aProgressUpdate.Add(progress);
			}
		}
		// Sends all changed entries in a single call, and makes no call when nothing changed.
		if (aProgressUpdate.Count > 0)
			GameSingleton.instance.network.ObjectiveSetValues(aProgressUpdate);
	}

	/// <summary>
	/// Returns a sorted list of entries in a category. Achievements are all included. Rewarded
	/// quests are excluded. A completed quest is always admitted, but an unfinished one only if no
	/// quest of its difficulty is already in the result. With bMustHaveRecentlyProgressed, only
	/// entries whose nLevelProgress is above 0 are kept, and m_bProgressed is cleared.
	/// </summary>
	public List<Progress> GetProgressList(ObjectiveCategory eCategory, bool bMustHaveRecentlyProgressed)
	{
		List<int> nDifficultyList = new List<int>();
		List<Progress> progressList = new List<Progress>();
		for (int i = 0; i < m_progressList.Count; i++)
		{
			Progress progress = m_progressList[i];
			if (progress.definition != null && progress.definition.eCategory == eCategory)
			{
				int nDifficulty = progress.nDifficulty;
				if ((eCategory != ObjectiveCategory.Quest) ||
					(!progress.bGotReward && (progress.bCompleted || !nDifficultyList.Contains(nDifficulty))))
				{
					if (!bMustHaveRecentlyProgressed || progress.nLevelProgress > 0)
					{
						progressList.Add(progress);

						//do not allow 2 quests of same difficulty
						if (eCategory == ObjectiveCategory.Quest)
						{
							if (!nDifficultyList.Contains(nDifficulty))
								nDifficultyList.Add(nDifficulty);
							else
							{
								// A second quest of the same difficulty can only get here when it
								// is completed. The earlier entry of that difficulty is removed,
								// and the loop stops before the one just added. Example: A
								// (unfinished, difficulty 1) then B (completed, difficulty 1)
								// gives [B].
								for (int j = 0; j < progressList.Count - 1; ++j)
								{
									if (progressList[j].nDifficulty == nDifficulty)
									{
										progressList.RemoveAt(j);
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		progressList.Sort(new Comparison<Progress>(ProgressCompare));
		if (bMustHaveRecentlyProgressed)
			m_bProgressed = false;
		return progressList;
	}

	public void RemoveProgress(string sObjectiveId)
	{
		Progress progress = GetProgress(sObjectiveId);
		if (progress != null)
			m_progressList.Remove(progress);
	}

	/// <summary>
	/// Walks backwards so removals do not skip entries. Entries with nTimeEnd 0 never expire.
	/// </summary>
	public void RemoveProgressExpired()
	{
		for (int i = m_progressList.Count - 1; i >= 0; i--)
		{
			if (m_progressList[i].HasExpired())
				m_progressList.RemoveAt(i);
		}
	}

	/// <summary>
	/// Reports whether the current shuffled card model could advance an active quest. Only the
	/// first quest per difficulty that is neither rewarded nor expired is looked at. If that quest
	/// is completed, its difficulty is settled and no later quest of that difficulty is checked.
	/// </summary>
	public bool IsGridLinkedToQuest()
	{
		CardModel cardModel = GameSingleton.instance.shuffleManager.cardModel;
		List<int> atQuestDifficultyParsed = new List<int>();
		for (int i = 0; i < m_progressList.Count; i++)
		{
			Progress progress = m_progressList[i];
			if (progress == null || progress.definition == null || progress.definition.eCategory != ObjectiveCategory.Quest
				|| progress.bGotReward || progress.HasExpired()
				|| atQuestDifficultyParsed.Contains(progress.nDifficulty))
			{
				continue;
			}
			atQuestDifficultyParsed.Add(progress.nDifficulty);

			if (progress.bCompleted)
			{
				continue;
			}

			switch (progress.definition.eType)
			{
				// These types have no data condition, so any grid can advance them.
				case ObjectiveType.WinLevel:
				case ObjectiveType.WinLevelNoError:
				case ObjectiveType.WinLevelNoColorChange:
				case ObjectiveType.CumulateScore:
				case ObjectiveType.FillCells:
				case ObjectiveType.CollectBonuses:
					{
						return true;
					}
				case ObjectiveType.WinLevelInTime:
					{
						// A timed-win quest matters only if the grid has timed bricks.
						if (cardModel.HasGridBrick(GameEnums.GridBrick.Timed))
							return true;
						break;
					}
				case ObjectiveType.UsePowerup:
					{
						// Checks each power available on this card against the quest's power list,
						// overrides included.
						for (int n = 0; n < cardModel.GetCurrentPowerCount(); n++)
						{
							if (progress.CheckDataMatch(progress.definition.eType, cardModel.GetCurrentPowerType(n)))
								return true;
						}
						break;
					}
				case ObjectiveType.DestroyBrick:
					{
						// Checks each game brick on the card against the bricks that the quest
						// accepts.
						for (int n = 0; n < cardModel.nGameBrickCount; n++)
						{
							if (progress.CheckDataMatch(progress.definition.eType, cardModel.gameBricks[n].eType))
								return true;
						}
						break;
					}
				case ObjectiveType.WinLevelWithCard:
				case ObjectiveType.HighScoreWithCard:
					{
						if (progress.CheckDataMatch(progress.definition.eType, cardModel))
							return true;
						break;
					}
				// CollectCurrency and WinMission are not tied to the grid and never make this
				// return true.
				default:
					break;
			}
		}
		
		return false;
	}

	/// <summary>
	/// True if any completed entry of this category is still waiting for its reward.
	/// </summary>
	public bool HasPendingRewards(ObjectiveCategory eCategory)
	{
		if (m_progressList == null)
			return false;

		for (int i = 0; i < m_progressList.Count; i++)
		{
			Progress objective = m_progressList[i];
			if (objective.bCompleted && !objective.bGotReward && objective.definition != null && 
				objective.definition.eCategory == eCategory)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True if any entry of this category is neither completed nor expired.
	/// </summary>
	public bool HasUncompletedProgress(ObjectiveCategory eCategory)
	{
		for (int i = 0; i < m_progressList.Count; ++i)
		{
			Progress objective = m_progressList[i];
			if (!objective.bCompleted && !objective.HasExpired() && 
				objective.definition != null && objective.definition.eCategory == eCategory)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Joins Progress records with '|'. For a sync, only entries flagged sync-dirty are written,
	/// and Progress.Serialize marks them as in progress. Otherwise every entry is written together
	/// with its sync state. Any exception is logged and turns the result into an empty string.
	/// </summary>
	public string SerializeProgress(bool bToSync)
	{
		try
		{
			StringBuilder sb = new StringBuilder();
			bool bFirst = true;
			for (int i = 0; i < m_progressList.Count; ++i)
			{
				Progress progress = m_progressList[i];
				if (!bToSync || progress.IsSyncDirty())
				{
					// Puts a separator only between records, so the string has no leading or
					// trailing '|'.
					if (bFirst)
						bFirst = false;
					else
						sb.Append(SERIALIZATION_SEPARATOR);

					progress.Serialize(sb, bToSync);
				}
			}
			return sb.ToString();
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing ObjectiveManager " + e.Message);
			return String.Empty;
		}
	}

	public void DeserializeProgress(string sData, bool bFromSync)
	{
		// A local load reseeds achievements, then the saved entries replace them by id. A sync
		// merges into existing entries by id and appends unknown ones.
		if (!bFromSync)
			ResetProgress();

		// After a local load with no data, the list holds only the reseeded achievements.
		if (String.IsNullOrEmpty(sData))
			return;

		try
		{
			string[] sDatas = sData.Split(SERIALIZATION_SEPARATOR);
			if (sDatas != null)
			{
				for (int i = 0; i < sDatas.Length; ++i)
				{
					string sProgress = sDatas[i];
					if (String.IsNullOrEmpty(sProgress))
						continue;
					// A record with fewer than eight '#' fields leaves sId null and is skipped.
					var progress = new Progress(sProgress, bFromSync);
					if (progress.sId != null)
					{
						Progress progressInternal = GetProgress(progress.sId);
						// A local load replaces the reseeded entry. The saved record goes to the
						// end of the list, so saved entries follow the remaining fresh ones.
						if (progressInternal != null && !bFromSync)
						{
							m_progressList.Remove(progressInternal);
							progressInternal = null;
						}
						if (progressInternal == null)
						{
							progress.definition = GetDefinition(progress.sId);
							m_progressList.Add(progress);
						}
						else
						{
							// A sync merges into the existing object, so its definition, bNew and
							// nLevelProgress are kept.
							progressInternal.Deserialize(progress);
						}
					}
				}

				if (bFromSync && m_progressList != null)
				{
					//remove quests done on the server since ones aren't sent anymore and the ones in 
					//local storage aren't "synced" on the server anymore
					for (int i = m_progressList.Count - 1; i >= 0; --i)
					{
						Progress p = m_progressList[i];
						if (p.bGotReward && p.definition != null && p.definition.eCategory == ObjectiveCategory.Quest)
							m_progressList.RemoveAt(i);
					}
				}
			}
		}
		catch (Exception e)
		{
			// Records handled before the exception stay in the list. Nothing is rolled back.
			Debug.LogError("ObjectiveManager " + e.Message + "\n\nData-" + sData);
		}
	}

	//------------------------------------------------------------------------------------------------------

	public class Definition
	{
		/// <summary>
		/// Immutable description of one objective, built from a QUEST or ACHIEVEMENT node.
		/// Type-specific rules live in the private data object.
		/// </summary>
		public readonly string sId;
		public readonly ObjectiveCategory eCategory;
		public readonly ObjectiveType eType;
		public readonly string sTitleTextId;
		public readonly string sDescTextId;
		/// <summary>
		/// One item per REWARD child element, in document order; empty when there are none.
		/// </summary>
		public readonly GameInventory.GameItem[] itemRewards;

		/// <summary>
		/// Type-specific payload. It may be null for types where CheckDefinitionData accepts no
		/// data.
		/// </summary>
		private readonly DefinitionData data;

		private Definition(string sId, ObjectiveCategory eCategory, ObjectiveType eType, 
			DefinitionData data, string sTitleTextId, string sDescTextId,
			GameInventory.GameItem[] itemRewards)
		{
			this.sId = sId;
			this.eCategory = eCategory;
			this.eType = eType;
			this.data = data;
			this.sTitleTextId = sTitleTextId;
			this.sDescTextId = sDescTextId;
			this.itemRewards = itemRewards;
		}

		/// <summary>
		/// Target value used as the completion threshold by achievements seeded in ResetProgress.
		/// It is 0 when the definition carries no data.
		/// </summary>
		public int nAmount { get { return (data != null) ? data.nAmount : 0; } }

		/// <summary>
		/// Expects the reader on the QUEST or ACHIEVEMENT element. A missing sId or an eType that
		/// does not parse returns null at once. It then reads children until the end tag that
		/// matches the category name. REWARD children add rewards, and a child named exactly as the
		/// eType attribute supplies the type data.
		/// </summary>
		public static Definition Create(ref lwXmlReader xmlReader, ObjectiveCategory eCategory)
		{
			//name can be ACHIEVEMENT or QUEST
			string sOuterNodeName = eCategory.ToString().ToUpper(); 
			
			string sId = xmlReader.GetAttribute("sId");
			if (string.IsNullOrEmpty(sId))
				return null;

			string sType = xmlReader.GetAttribute("eType");
			ObjectiveType eType;
			if (!lwParseTools.TryParseEnum(sType, out eType))
				return null;

			string sTitle = xmlReader.GetAttribute("sTitle");
			string sDesc = xmlReader.GetAttribute("sDesc");
			DefinitionData data = null;
			List<GameInventory.GameItem> rewardList = new List<GameInventory.GameItem>();

			// Stops at end of input or at the end element whose name equals the outer node name,
			// e.g. "QUEST".
			while (xmlReader.Read() && (((xmlReader.NodeType != lwXmlReader.lwXmlNodeType.EndElement) || (sOuterNodeName != xmlReader.Name)) ))
			{
				if(xmlReader.IsNodeElement())
				{
					switch (xmlReader.Name)
					{
						case "REWARD":
							GameInventory.GameItem reward = new GameInventory.GameItem(xmlReader);
							rewardList.Add(reward);
							break;
						case "ONLINE":
							break;
						default:
							// Compared with the raw attribute text, so the data element's name
							// must match the eType attribute exactly.
							if (xmlReader.Name == sType)
								data = ReadDefinitionData(eType, ref xmlReader);
							break;
					}
				}
			}
			// Rejects the definition when required type data is missing or of the wrong kind.
			if (!CheckDefinitionData(eType, data))
				return null;
			return new Definition(sId, eCategory, eType, data, sTitle, sDesc, rewardList.ToArray());
		}

		/// <summary>
		/// Each Check overload casts data to the class for its own type, so it must be called only
		/// for definitions of that type; Progress.CheckDataMatch picks the overload by eType. This
		/// one accepts any parameter as long as the type is WinMission.
		/// </summary>
		public bool Check(string sParameter, string[] sOverrides)
		{
			return eType == ObjectiveType.WinMission;
		}
		/// <summary>
		/// Passes when the reported time is within the limit. Example: limit 120 and reported 95
		/// passes, reported 130 fails.
		/// </summary>
		public bool Check(uint nParameter, string[] sOverrides)
		{
			WinLevelInTimeData data = (WinLevelInTimeData)this.data;
			return data.nTime >= nParameter;
		}
		
		public bool Check(CardModel cardModel, string[] sOverrides)
		{
			WinLevelWithCardData data = (WinLevelWithCardData)this.data;
			// The bound function resolves a "$n" parameter against these overrides; Condition
			// nodes call it while the tree is walked.
			return data.Check(cardModel, lwCurry.BindLast<string, string, string[]>(ApplyOverride, sOverrides));
		}
		
		/// <summary>
		/// Succeeds on the first listed brick that parses to eBrick. Ids starting with '$' are
		/// resolved through the overrides first. Reading the first character is valid because
		/// ReadDefinitionData drops empty entries.
		/// </summary>
		public bool Check(GameEnums.GridBrick eBrick, string[] sOverrides)
		{
			DestroyBrickData data = (DestroyBrickData)this.data;

			bool bConditionCheck = false;
			for (int i = 0; i < data.sIds.Length && !bConditionCheck; ++i)
			{
				string idString = data.sIds[i];
				if (data.sIds[i][0] == '$')
					idString = ApplyOverride(data.sIds[i], sOverrides);

				GameEnums.GridBrick value;
                bConditionCheck = (lwParseTools.TryParseEnum(idString, out value) && value == eBrick);
            }
			return bConditionCheck;
		}

	    /// <summary>
	    /// Same scheme as the brick check, for powers: "$n" ids are resolved, and the loop stops at
	    /// the first match.
	    /// </summary>
	    public bool Check(GameEnums.Power ePowerUp, string[] sOverrides)
	    {
	        UsePowerupData data = (UsePowerupData)this.data;

            bool bConditionCheck = false;
            for (int i = 0; i < data.sIds.Length && !bConditionCheck; ++i)
            {
                string idString = data.sIds[i];
                if (data.sIds[i][0] == '$')
                    idString = ApplyOverride(data.sIds[i], sOverrides);

                GameEnums.Power value;
                bConditionCheck = (lwParseTools.TryParseEnum(idString, out value) && value == ePowerUp);
            }
	        return bConditionCheck;
	    }
		
		/// <summary>
		/// Plain enum comparison; overrides play no part.
		/// </summary>
		public bool Check(GameInventory.Currency eCurrency, string [] sOverrides)
		{
			CollectCurrencyData data = (CollectCurrencyData)this.data;
			return data.eCurrency == eCurrency;
		}
		
		/// <summary>
		/// The set removes duplicates. Only CardId conditions contribute, and they add the raw
		/// parameter, which may still be a "$n" placeholder for the caller to resolve.
		/// </summary>
		public string[] GetInvolvedCardIds()
		{
			HashSet<string> involvedCardIds = new HashSet<string>();
			if (data != null)
				data.GetInvolvedCardIds(ref involvedCardIds);

			string[] aInvolvedCardIds = new string[involvedCardIds.Count];
			involvedCardIds.CopyTo(aInvolvedCardIds);
			return aInvolvedCardIds;
		}

        /// <summary>
        /// Fills type-specific placeholders. WinLevelInTime substitutes %TIME%. Other types collect
        /// every occurrence of the listed tokens, ordered by position in the text, and the i-th
        /// token consumes sOverrides[i]. Example: "Win with %ANIMAL% on %GRIDSIZE%" with overrides
        /// {"12","5x5"} uses card 12's name, then the literal "5x5".
        /// </summary>
        public void ComputeDescription(ref string sText, string[] sOverrides)
        {
            switch (eType)
            {
                case ObjectiveType.WinLevelInTime:
                    {
                        WinLevelInTimeData data = (WinLevelInTimeData)this.data;
                        sText = sText.Replace("%TIME%", lwTools.TimeToString(data.nTime, true, true));
                        break;
                    }
                default:
                    {
                        lwLanguageManager langMgr = GameSingleton.instance.langManager;

                        string[] sReplacements = new string[] { "%ANIMAL%", "%GAMEBRICK%", "%BOOSTER%", "%GRIDSIZE%", "%RARITY%", "%DIFFICULTY%" };
                        SortedList<int, string> matchIndexList = new SortedList<int, string>();
                        int i = 0;
                        int nStartIndex = 0;
                        while (i < sReplacements.Length)
                        {
                            // After a hit, the scan resumes one character later to find further
                            // copies of the same token. A miss resets the start to 0 and moves on
                            // to the next token.
                            nStartIndex = sText.IndexOf(sReplacements[i], nStartIndex);
                            if (nStartIndex >= 0)
                            {
                                // The SortedList is keyed by text index, so enumeration follows
                                // reading order whichever token was found first.
                                matchIndexList[nStartIndex] = sReplacements[i];
                                nStartIndex++;
                            }
                            else
                            {
                                nStartIndex = 0;
                                i++;
                            }
                        }

                        i = 0;
                        foreach (var match in matchIndexList)
                        {
                            // Tokens beyond the number of overrides are left untouched.
                            if (i >= sOverrides.Length)
                                break;

                            switch (match.Value)
                            {
                                case "%ANIMAL%":
                                    {
                                        uint nCardId;
                                        // If the override is not a card id, or no such card
                                        // exists, the token stays but its override is still
                                        // consumed by the i++ below.
                                        if (uint.TryParse(sOverrides[i], out nCardId))
                                        {
                                            CardModel cardModel = GameSingleton.instance.cardManager.GetCardModel(nCardId);
                                            if (cardModel != null)
                                            {
                                                string sCardName = langMgr.GetString(cardModel.sNameLocalizedKey);
                                                sText = sText.ReplaceFirst(match.Value, sCardName);
                                            }
                                        }
                                    }
                                    break;
                                case "%GAMEBRICK%":
                                    {
                                        GameEnums.GridBrick eBrick;
                                        if (lwParseTools.TryParseEnum(sOverrides[i], out eBrick))
                                            sText = Progress.GetTextToSprite(sText, match.Value, GameEnums.GetFontAsset(eBrick));
                                        break;
                                    }
                                case "%BOOSTER%":
                                    {
                                        GameEnums.Power ePower;
                                        if (lwParseTools.TryParseEnum(sOverrides[i], out ePower))
                                            sText = Progress.GetTextToSprite(sText, match.Value, GameEnums.GetFontAsset(ePower));
                                    }
                                    break;
                                case "%RARITY%":
                                    {
                                        CardAsset.Quality eQuality;
                                        if (lwParseTools.TryParseEnum(sOverrides[i], out eQuality))
                                        {
                                            string sRarityString = langMgr.GetString(GameParams.localizationKeys.GetCardRarityLocalizedKey(eQuality));
                                            sText = sText.ReplaceFirst(match.Value, sRarityString);
                                        }
                                    }
                                    break;
                                case "%DIFFICULTY%":
                                    {
                                        CardAsset.DifficultyDisplay eDifficulty;
                                        if (lwParseTools.TryParseEnum(sOverrides[i], out eDifficulty))
                                        {
                                            string sDifficultyString = langMgr.GetString(GameParams.localizationKeys.GetCardDifficultyLocalizedKey(eDifficulty));
                                            sText = sText.ReplaceFirst(match.Value, sDifficultyString);
                                        }
                                    }
                                    break;
                                default:
                                    // %GRIDSIZE% and any other listed token end here and get the
                                    // override text as written.
                                    sText = sText.ReplaceFirst(match.Value, sOverrides[i]);
                                    break;
                            }

                            i++;
                        }
                        break;
                    }
            }
        }
		
		//--------------------------------------------------------------------------------
		
		private static DefinitionData ReadDefinitionData(ObjectiveType eType, ref lwXmlReader xmlReader)
		{
			// Builds the data object from the current child element. A missing nAmount defaults to
			// 0. Types with no case return null.
			int nAmount = xmlReader.GetAttributeInt("nAmount", 0);

			switch (eType)
			{
				case ObjectiveType.WinLevel:				return new WinLevelData(nAmount);
				case ObjectiveType.WinLevelNoError:			return new WinLevelNoErrorData(nAmount);
				case ObjectiveType.WinLevelNoColorChange:	return new WinLevelNoColorChangeData(nAmount);
				case ObjectiveType.WinLevelInTime:
					uint nTime = xmlReader.GetAttributeUint("nTime", 0);
					return new WinLevelInTimeData(nAmount, nTime);
				case ObjectiveType.WinLevelWithCard:
				// Hands a subtree reader for the current element to the condition tree parser.
				case ObjectiveType.HighScoreWithCard:		return WinLevelWithCardData.Create(nAmount, xmlReader.ReadSubtree());
				case ObjectiveType.CumulateScore:			return new CumulateScoreData(nAmount);
				case ObjectiveType.FillCells:				return new FillCellsData(nAmount);
				case ObjectiveType.DestroyBrick:

					string sIds = xmlReader.GetAttribute("sIds");
					// Takes comma-separated ids and drops empty entries. An empty result returns
					// null, which CheckDefinitionData then rejects for this type.
					string[] aIds = sIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (aIds.Length == 0)
						return null;
					return new DestroyBrickData(nAmount, aIds);
				case ObjectiveType.UsePowerup:

                    string sPowerIds = xmlReader.GetAttribute("sIds");
                    string[] aPowerIds = sPowerIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (aPowerIds.Length == 0)
                        return null;
                    return new UsePowerupData(nAmount, aPowerIds);
				case ObjectiveType.CollectBonuses:			return new CollectBonusesData(nAmount);
				case ObjectiveType.CollectCurrency:
					// Defaults to the Virtual currency when the attribute is absent.
					GameInventory.Currency eCurrency = xmlReader.GetAttributeEnum("eCurrency", GameInventory.Currency.Virtual);
					return new CollectCurrencyData(nAmount, eCurrency);
				case ObjectiveType.WinMission:				return new WinMissionData(nAmount);
			}
			return null;
		}
		
		
		/// <summary>
		/// WinLevelInTime, DestroyBrick and UsePowerup require data of their own class. The card
		/// types accept anything, because the tree is optional. Every other listed type accepts
		/// either no data or its own class. An unlisted type fails.
		/// </summary>
		private static bool CheckDefinitionData(ObjectiveType eType, DefinitionData data)
		{
			switch (eType)
			{
				case ObjectiveType.WinLevel:				    return (data == null) || (data is WinLevelData);
				case ObjectiveType.WinLevelNoError:			    return (data == null) || (data is WinLevelNoErrorData);
				case ObjectiveType.WinLevelNoColorChange:	    return (data == null) || (data is WinLevelNoColorChangeData);
				case ObjectiveType.WinLevelInTime:			    return (data != null) && (data is WinLevelInTimeData);
				case ObjectiveType.WinLevelWithCard:		    return true; /* subtrees contain optional data */
				case ObjectiveType.HighScoreWithCard:		    return true; /* subtrees contain optional data */
				case ObjectiveType.CumulateScore:			    return (data == null) || (data is CumulateScoreData);
				case ObjectiveType.FillCells:				    return (data == null) || (data is FillCellsData);
				case ObjectiveType.DestroyBrick:			    return (data != null) && (data is DestroyBrickData);
				case ObjectiveType.UsePowerup:			        return (data != null) && (data is UsePowerupData);
				case ObjectiveType.CollectBonuses:			    return (data == null) || (data is CollectBonusesData);
				case ObjectiveType.CollectCurrency:			    return (data == null) || (data is CollectCurrencyData);
				case ObjectiveType.WinMission:				    return (data == null) || (data is WinMissionData);
			}
			return false;
		}
		
		/// <summary>
		/// Treats sKey as "$n", a 1-based index into the overrides. Example: "$2" with {"A","B"}
		/// gives "B". "$0", "$3" or a non-numeric suffix returns sKey unchanged.
		/// </summary>
		private string ApplyOverride(string sKey, string[] sOverrides)
		{
			string sTestedParamater = sKey.Substring(1);
			int nIndex = lwParseTools.ParseIntSafe(sTestedParamater, -1);
			if (nIndex > 0 && nIndex <= sOverrides.Length)
				return sOverrides[nIndex - 1];

			return sKey;
		}
				
		/// <summary>
		/// Base of all type payloads. nAmount is the target read from the XML. GetInvolvedCardIds
		/// contributes nothing unless overridden.
		/// </summary>
		private abstract class DefinitionData
		{
			internal readonly int nAmount;
			
			protected DefinitionData(int nAmount)
			{
				this.nAmount = nAmount;
			}
			
			internal virtual void GetInvolvedCardIds(ref HashSet<string> collection)
			{
				
			}
		}
		
		private class WinLevelData : DefinitionData
		{
			internal WinLevelData(int nAmount) : base(nAmount) {}
		}
		
		private class WinLevelNoErrorData : DefinitionData
		{
			internal WinLevelNoErrorData(int nAmount) : base(nAmount) {}
		}
		
		private class WinLevelNoColorChangeData : DefinitionData
		{
			internal WinLevelNoColorChangeData(int nAmount) : base(nAmount) {}
		}
		
		private class WinLevelInTimeData : DefinitionData
		{
			/// <summary>
			/// Upper limit compared against the reported time in Check(uint), and shown through
			/// %TIME% in the description.
			/// </summary>
			internal readonly uint nTime;
			
			internal WinLevelInTimeData(int nAmount, uint nTime) : base(nAmount)
			{
				this.nTime = nTime;
			}
		}
		
		/// <summary>
		/// Holds a tree of AND/OR operators and card or grid conditions under an implicit OR root.
		/// </summary>
		private class WinLevelWithCardData : DefinitionData
		{
			private Node root;

			private WinLevelWithCardData(int nAmount, Node root) : base(nAmount)
			{
				this.root = root;
			}
			
			/// <summary>
			/// Builds the tree in document order. Each AND or OR opens a new operator under the
			/// current one and becomes current, and its end tag returns to the parent. Conditions
			/// attach to the current operator. Conditions without sId get "$1", "$2"... in order.
			/// Example: AND holding CARD_ID, GRID_SIZE sId="5x5" and CARD_RARITY gives "$1", "5x5",
			/// "$2".
			/// </summary>
			internal static WinLevelWithCardData Create(int nAmount, lwXmlReader xmlReader)
			{
				//move onto the subtree's root element
				xmlReader.Read();
				
				int nOverridableParameterIndex = 1;
				Node rootNode = null;
				// The implicit root is an OR, so top-level siblings are alternatives.
				Operator root = new Operator(null, Operator.Type.Or);
				Operator currentOperator = root;
				while( xmlReader.Read() )
				{
					if (xmlReader.NodeType == lwXmlReader.lwXmlNodeType.Element)
					{
						switch (xmlReader.Name)
						{
							case "AND":
								Operator and = new Operator(currentOperator, Operator.Type.And);
								currentOperator = and;
								break;
							case "OR":
								Operator or = new Operator(currentOperator, Operator.Type.Or);
								currentOperator = or;
								break;
							case "CARD_ID":
								Condition cardIdCondition = new Condition(currentOperator, Condition.Type.CardId, xmlReader, ref nOverridableParameterIndex);
								break;
							case "CARD_RARITY":
								Condition rarityCondition = new Condition(currentOperator, Condition.Type.CardRarity, xmlReader, ref nOverridableParameterIndex);
								break;
							case "CARD_DIFFICULTY":
								Condition difficultyCondition = new Condition(currentOperator, Condition.Type.CardDifficulty, xmlReader, ref nOverridableParameterIndex);
								break;
							case "GRID_SIZE":
								Condition gridSizeCondition = new Condition(currentOperator, Condition.Type.GridSize, xmlReader, ref nOverridableParameterIndex);
								break;
							case "GRID_BRICK":
								Condition gridBrickCondition = new Condition(currentOperator, Condition.Type.GridBrick, xmlReader, ref nOverridableParameterIndex);
								break;
							default:
								break;
						}
					}
					else if (xmlReader.NodeType == lwXmlReader.lwXmlNodeType.EndElement)
					{
						if (xmlReader.Name == "AND")
						{
							currentOperator = currentOperator.parentOperator;
						}
						else if (xmlReader.Name == "OR")
						{
							currentOperator = currentOperator.parentOperator;
						}
					}
				}
				rootNode = root;

				if (rootNode == null)
					return null;
				
				return new WinLevelWithCardData(nAmount, rootNode);
			}
			
			internal bool Check(CardModel cardModel, Func<string, string> overrideGetter)
			{
				return root.Check(cardModel, overrideGetter);
			}
			
			internal override void GetInvolvedCardIds(ref HashSet<string> collection)
			{
				base.GetInvolvedCardIds(ref collection);
				root.GetInvolvedCardIds(ref collection);
			}
			
			/// <summary>
			/// The constructor registers each node with its parent, so constructing a node is
			/// enough to place it in the tree.
			/// </summary>
			private abstract class Node
			{
				internal readonly Operator parentOperator;
				
				public Node(Operator parentOperator)
				{
					this.parentOperator = parentOperator;
					if (this.parentOperator != null)
						this.parentOperator.AddChild(this);
				}
				
				public abstract bool Check(CardModel cardModel, Func<string, string> overrideGetter);
				
				internal abstract void GetInvolvedCardIds(ref HashSet<string> collection);
			}
			
			private class Operator : Node
			{
				internal enum Type
				{
					Or = 0,
					And
				}

				internal readonly Type eType;
				private readonly List<Node> m_children;
				
				internal Operator(Operator parentOperator, Type eType) : base(parentOperator)
				{
					this.eType = eType;
					m_children = new List<Node>();
				}
				
				/// <summary>
				/// OR is true if any child is true and false when it has no children. AND is true
				/// only when it has at least one child and all children pass. Example: AND over
				/// {true, false} is false, and an empty AND is false.
				/// </summary>
				public override bool Check(CardModel cardModel, Func<string, string> overrideGetter)
				{
					switch (eType)
					{
						case Type.Or:
							for (int i = 0; i < m_children.Count; ++i)
							{
								if (m_children[i].Check(cardModel, overrideGetter))
									return true;
							}
							break;
						case Type.And:
							for (int i = 0; i < m_children.Count; ++i)
							{
								if (!m_children[i].Check(cardModel, overrideGetter))
									return false;
							}
							return (m_children.Count >= 1);
						default:
							break;
					}
					return false;
				}
				
				internal void AddChild(Node childNode)
				{
					m_children.Add(childNode);
				}
				
				internal override void GetInvolvedCardIds(ref HashSet<string> collection)
				{
					for (int i = 0; i < m_children.Count; ++i)
						m_children[i].GetInvolvedCardIds(ref collection);
				}
			}
			
			private class Condition : Node
			{
				internal enum Type
				{
					CardId = 0,
					CardRarity,
					CardDifficulty,
					GridSize,
					GridBrick
				}

				internal readonly Type eType;
				internal readonly string sParameter;
				
				/// <summary>
				/// Uses the literal sId attribute when present. Otherwise it assigns the next "$n"
				/// placeholder and advances the counter that Create shares across the tree.
				/// </summary>
				internal Condition(Operator parentOperator, Type eType, lwXmlReader xmlReader, ref int nOverridableParameterIndex) : base(parentOperator)
				{
					this.eType = eType;
					this.sParameter = xmlReader.GetAttribute("sId");
					if (string.IsNullOrEmpty(sParameter))
					{
						sParameter = "$" + nOverridableParameterIndex;
						++nOverridableParameterIndex;
					}
				}
				
				/// <summary>
				/// A "$n" parameter is resolved through the override getter first. If it stays
				/// unresolved, parsing fails and the condition is false.
				/// </summary>
				public override bool Check(CardModel cardModel, Func<string, string> overrideGetter)
				{
					string sTestedParamater = sParameter;
					// Indexing the first character is valid because the constructor guarantees a
					// non-empty parameter.
					if (sTestedParamater[0] == '$')
					{
						sTestedParamater = overrideGetter(sTestedParamater);
					}
			
					switch (eType)
					{
						case Type.CardId:
							uint nCardId;
							return uint.TryParse(sTestedParamater, out nCardId) && (cardModel.GetId() == nCardId);
						case Type.CardRarity:
							CardAsset.Quality eCardRarity;
							return (lwParseTools.TryParseEnum(sTestedParamater, out eCardRarity) && cardModel.eQuality == eCardRarity);
						case Type.CardDifficulty:
							CardAsset.DifficultyDisplay eCardDifficulty;
							return (lwParseTools.TryParseEnum(sTestedParamater, out eCardDifficulty) &&
								cardModel.eDifficultyDisplayed == eCardDifficulty);
						case Type.GridSize:
							// Expects "columnsxrows", e.g. "6x4", which gives 6 columns and 4 rows
							// compared with v2GridSize. A malformed part parses to 0.
							string[] aGridSize = sTestedParamater.Split(new char[] { 'x' } );
							if( aGridSize.Length == 2 )
							{
								int nCol = lwParseTools.ParseIntSafe(aGridSize[0],0);
								int nRow = lwParseTools.ParseIntSafe(aGridSize[1],0);
								
								return nCol == cardModel.v2GridSize.x && nRow == cardModel.v2GridSize.y;
							}
							return false;
						case Type.GridBrick:
							lwEnumFlag<GameEnums.GridBrick> eBrickFlags = cardModel.GetGridBrickFlags();
							GameEnums.GridBrick eBrick;
					        // True when the grid's brick flags include the named brick.
					        return lwParseTools.TryParseEnum(sTestedParamater, out eBrick) && eBrickFlags[eBrick];
						default:
							return false;
					}
				}
				
				/// <summary>
				/// Only card-id conditions take part, and they add the raw parameter, placeholder
				/// or not.
				/// </summary>
				internal override void GetInvolvedCardIds(ref HashSet<string> collection)
				{
					switch (eType)
					{
						case Type.CardId:
							collection.Add(sParameter);
							break;
						default:
							break;
					}
				}
			}
		}
		
		private class CumulateScoreData : DefinitionData
		{
			internal CumulateScoreData(int nAmount) : base(nAmount) {}
		}
		
		private class FillCellsData : DefinitionData
		{
			internal FillCellsData(int nAmount) : base(nAmount) {}
		}
		
		private class DestroyBrickData : DefinitionData
		{
            internal readonly string[] sIds;
			
            internal DestroyBrickData(int nAmount, string[] sIds) : base(nAmount)
			{
                this.sIds = sIds;
			}
		}

        private class UsePowerupData : DefinitionData
        {
            internal readonly string[] sIds;

            internal UsePowerupData(int nAmount, string[] sIds)
                : base(nAmount)
            {
                this.sIds = sIds;
            }
        }

		private class CollectBonusesData : DefinitionData
		{
			internal CollectBonusesData(int nAmount) : base(nAmount) {}
		}
		
		private class CollectCurrencyData : DefinitionData
		{
			internal readonly GameInventory.Currency eCurrency;
			
			internal CollectCurrencyData(int nAmount, GameInventory.Currency eCurrency) : base(nAmount)
			{
				this.eCurrency = eCurrency;
			}
		}
		
		private class WinMissionData : DefinitionData
		{
			internal WinMissionData(int nAmount) : base(nAmount) {}
		}
	}
	

	
	public enum ObjectiveCategory
	{
		Quest,
		Achievement
	}
    
    /// <summary>
    /// Names are parsed from the eType attribute and must also match the name of the type's data
    /// child element.
    /// </summary>
    public enum ObjectiveType
    {
        WinLevel = 0,
        WinLevelNoError,
        WinLevelNoColorChange,
        WinLevelInTime,
        WinLevelWithCard,
        HighScoreWithCard,
        CumulateScore,
        FillCells,
        DestroyBrick,
        UsePowerup,
        CollectBonuses,
        CollectCurrency,
        WinMission
    }


	/// <summary>
	/// Receives the entry that has just reached its target.
	/// </summary>
	public delegate void ObjectiveCompletedCallback(Progress progress);

	/// <summary>
	/// One player's state for one objective: progress fields, configuration from the server or XML,
	/// and a link to its Definition. The link is not serialized, so the manager looks it up again
	/// after loading.
	/// </summary>
	public class Progress : NetworkSyncable
	{
		/// <summary>
		/// Separates fields inside one record; the override list inside a field uses ','.
		/// </summary>
		private const char SERIALIZATION_SEPARATOR = '#';

		public string sId { get { return m_sId; } }
		public int nValue { get { return m_nValue; } }
		public bool bCompleted { get { return m_bCompleted; } }
		public bool bGotReward { get { return m_bGotReward; } }
		public int nAmount { get { return m_nAmount; } }
		public string[] sOverrides { get { return m_sOverrides; } }
		public int nDifficulty { get { return m_nDifficulty; } }
		public uint nTimeEnd { get { return m_nTimeEnd; } }
		public Definition definition { get { return m_definition; } set { m_definition = value; } }
		/// <summary>
		/// True for quests added through AddProgress. Not serialized.
		/// </summary>
		public bool bNew { get { return m_bNew; } set { m_bNew = value; } }
		/// <summary>
		/// Sum of value increases made while the entry was not completed. GetProgressList uses it
		/// to pick recently progressed entries. Not serialized.
		/// </summary>
		public int nLevelProgress { get { return m_nLevelProgress; } set { m_nLevelProgress = value; } }

		private string m_sId;

		//progress data
		private int m_nValue;
		private bool m_bCompleted;
		private bool m_bGotReward;

		//config data
		private int m_nAmount;
		/// <summary>
		/// Values that fill the definition's "$n" placeholders, 1-based in the definition and
		/// 0-based in this array.
		/// </summary>
		private string[] m_sOverrides;
		private int m_nDifficulty;
		/// <summary>
		/// Expiry compared with the current time; 0 means the entry never expires.
		/// </summary>
		private uint m_nTimeEnd;
		
		private Definition m_definition;
		
		private bool m_bNew;
		private int m_nLevelProgress;

		public Progress(string sId, int nValue, bool bCompleted, bool bGotReward, int nAmount, string[] sOverrides, int nDifficulty, uint nTimeEnd, bool bNew)
		{
			this.m_sId = sId;
			this.m_nValue = nValue;
			this.m_bCompleted = bCompleted;
			this.m_bGotReward = bGotReward;
			this.m_nAmount = nAmount;
			this.m_sOverrides = sOverrides;
			this.m_nDifficulty = nDifficulty;
			this.m_nTimeEnd = nTimeEnd;
			this.m_bNew = bNew;
			this.m_nLevelProgress = 0;
		}

		public Progress(string sData, bool bFromSync)
		{
			Deserialize(sData, bFromSync);
		}

		/// <summary>
		/// Applies only when the definition's type equals eType and the data matches. Example:
		/// target 3, value 2, increment 1 gives value 3, completed, and returns true. A further
		/// increment gives value 4, changed, returns false and leaves nLevelProgress alone. Setting
		/// a lower value never clears completion.
		/// </summary>
		public bool SetValue(ObjectiveType eType, int nValue, object oData, bool bIncrement, out bool bChanged)
		{
			bChanged = false;
			bool bLocalCompleted = false;
			
			if (m_definition != null && m_definition.eType == eType)
			{
				bool bDataMatch = CheckDataMatch(eType, oData);
				if (bDataMatch)
				{
					int nPrevValue = m_nValue;
					if (bIncrement)
						this.m_nValue += nValue;
					else
						this.m_nValue = nValue;

					var bPrevCompleted = m_bCompleted;
					
					if (!m_bCompleted && m_nValue >= m_nAmount)
					{
						m_bCompleted = true;
						bLocalCompleted = true;
					}

					// Setting the same value counts as no change, so the entry is not marked
					// dirty.
					bChanged = (m_nValue != nPrevValue);
					if (bChanged)
					{
                        if (!bPrevCompleted)
                            m_nLevelProgress += m_nValue - nPrevValue;
						SetSyncDirty();
					}
				}
			}
			
			return bLocalCompleted;
		}

		/// <summary>
		/// Routes event data to the type's check. oData must hold what that type expects: a mission
		/// parameter, a uint time, a CardModel, or an int-backed enum value. Types with no data
		/// condition match anything. The data checks go through the definition, so it must be set
		/// for those types.
		/// </summary>
		public bool CheckDataMatch(ObjectiveType eType, object oData)
		{
			bool bConditionMatch = false;

			switch (eType)
			{
				case ObjectiveType.WinMission:
					bConditionMatch = CheckWinMissionDataMatch(oData.ToString());
					break;
				case ObjectiveType.WinLevelInTime:
					bConditionMatch = CheckWinLevelInTime((uint)oData);
					break;
				case ObjectiveType.WinLevelWithCard:
				case ObjectiveType.HighScoreWithCard:
					bConditionMatch = CheckWinLevelWithCardDataMatch(oData);
					break;
				case ObjectiveType.DestroyBrick:
					GameEnums.GridBrick eBrick = (GameEnums.GridBrick)((int)oData);
					bConditionMatch = CheckDestroyBrickMatch(eBrick);
					break;
                case ObjectiveType.UsePowerup:
					GameEnums.Power ePower = (GameEnums.Power)((int)oData);
					bConditionMatch = CheckUsePowerupMatch(ePower);
					break;
				case ObjectiveType.CollectCurrency:
					GameInventory.Currency eCurrency = (GameInventory.Currency)((int)oData);
					bConditionMatch = CheckCollectCurrencyDataMatch(eCurrency);
					break;
				default:
					bConditionMatch = true;
					break;
			}

			return bConditionMatch;
		}

		public void SetRewarded()
		{
			m_bGotReward = true;
			SetSyncDirty();
		}

		public void SetCompleted()
		{
			m_bCompleted = true;
			SetSyncDirty();
		}

		/// <summary>
		/// A completed entry reports 1 even when its value is below target, as after CompleteQuest.
		/// </summary>
		public float GetCompletionRatio()
		{
			if (m_bCompleted)
				return 1.0f;
            return (float)m_nValue / (float)m_nAmount;
		}

		/// <summary>
		/// State band times 10 plus (9 - difficulty), with bands 0 for rewarded, 1 for unfinished
		/// and 2 for completed. Example: completed at difficulty 2 gives 27, unfinished at
		/// difficulty 0 gives 19. Within a band, a lower difficulty ranks higher.
		/// </summary>
		public int GetPriority()
		{
			int nPriority;
			if (m_bGotReward)
				nPriority = 0;
			else if (m_bCompleted)
				nPriority = 2;
			else
				nPriority = 1;
			nPriority *= 10;
			nPriority += (9 - m_nDifficulty);
			return nPriority;
		}

		public string GetTitle()
		{
			return ComputeTitle();
		}

		public string GetDescription()
		{
			return ComputeDescription();
		}

		public bool HasExpired()
		{
			return (m_nTimeEnd != 0) && ((uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime() > m_nTimeEnd);
		}

		private bool CheckWinMissionDataMatch(string sParameter)
		{
			return definition.Check(sParameter, m_sOverrides);
		}

		private bool CheckWinLevelInTime(uint nTime)
		{
			return definition.Check(nTime, m_sOverrides);
		}
		
		private bool CheckWinLevelWithCardDataMatch(object oData)
		{
			return definition.Check(oData as CardModel, m_sOverrides);
		}
		
		public bool CheckDestroyBrickMatch(GameEnums.GridBrick eBrick)
		{
			return definition.Check(eBrick, m_sOverrides);
		}
		
		public bool CheckUsePowerupMatch(GameEnums.Power ePowerUp)
		{
			return definition.Check(ePowerUp, m_sOverrides);
		}
		
		public bool CheckCollectCurrencyDataMatch(GameInventory.Currency eCurrency)
		{
			return definition.Check(eCurrency, m_sOverrides);
		}	
		
		//--------------------------------------------------------------------------------
		
		private string ComputeTitle()
		{
			if (m_definition == null || String.IsNullOrEmpty(m_definition.sTitleTextId))
				return String.Empty;
			
			return GameSingleton.instance.langManager.GetString(m_definition.sTitleTextId);
		}

		/// <summary>
		/// Substitutes amount tokens before the definition-specific ones. Example: target 5 turns
		/// "Win %AMOUNT+1% times" into "Win 6 times". "%AMOUNT%" is not a substring of the plus or
		/// minus tokens, so replacing it first leaves them intact.
		/// </summary>
		private string ComputeDescription()
		{
			if (m_definition == null || String.IsNullOrEmpty(m_definition.sDescTextId))
				return String.Empty;

			GameSingleton gameSingleton = GameSingleton.instance;
			lwLanguageManager langMgr = gameSingleton.langManager;

			string sDescription = langMgr.GetString(m_definition.sDescTextId);
			sDescription = sDescription.Replace("%AMOUNT%", this.m_nAmount.ToString());
			sDescription = sDescription.Replace("%AMOUNT-1%", (this.m_nAmount-1).ToString());
			sDescription = sDescription.Replace("%AMOUNT+1%", (this.m_nAmount+1).ToString());
			
			m_definition.ComputeDescription(ref sDescription, m_sOverrides);

			return sDescription;
		}

	    internal static string GetTextToSprite(string sText, string sMatch, GameEnums.FontAsset fontAsset)
	    {
	        return sText.ReplaceFirst(sMatch, "<sprite name=" + fontAsset.ToString() + ">");
	    }

        /// <summary>
        /// Writes id#value#completed#rewarded#amount#overrides#difficulty#timeEnd#. A sync record
        /// ends there, giving nine fields with the last one empty, e.g. "q1#2#0#0#5#12,3#1#0#". A
        /// local record adds another '#' and the sync state, which lands at index 9 after
        /// splitting.
        /// </summary>
        public void Serialize(StringBuilder sb, bool bToSync)
		{
			sb.Append(m_sId);
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(this.m_nValue);
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(m_bCompleted ? '1' : '0');
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(m_bGotReward ? '1' : '0');
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(this.m_nAmount.ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			// Override values must not contain ',', '#' or '|', or they would split wrongly on
			// load.
			sb.Append(this.m_sOverrides != null ? string.Join(",", this.m_sOverrides) : String.Empty);
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(this.m_nDifficulty.ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(this.m_nTimeEnd.ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			if (bToSync)
				SetSyncInProgress();
			else
			{
				sb.Append(SERIALIZATION_SEPARATOR);
				SerializeSyncState(sb);
			}

		}
		public string Serialize(bool bToSync)
		{
			var sb = new StringBuilder();
			Serialize(sb, bToSync);
			return sb.ToString();
		}

		/// <summary>
		/// For a sync, nothing is applied when SetSyncDone returns true. Fewer than eight fields
		/// leave the object unchanged. An empty overrides field becomes an array holding one empty
		/// string. Sync state is read only from local records with at least ten fields.
		/// </summary>
		public void Deserialize(string sData, bool bFromSync)
		{
			if (bFromSync && SetSyncDone())
				return;

			string[] sDatas = sData.Split(SERIALIZATION_SEPARATOR);

			if (sDatas.Length >= 8)
			{
				this.m_sId = sDatas[0];
				this.m_nValue = lwParseTools.ParseIntSafe( sDatas[1], 0 );
				this.m_bCompleted = (lwParseTools.ParseIntSafe( sDatas[2], 0 ) != 0);
				this.m_bGotReward = (lwParseTools.ParseIntSafe( sDatas[3], 0 ) != 0);
				this.m_nAmount = lwParseTools.ParseIntSafe( sDatas[4], 0 );
				this.m_sOverrides = sDatas[5].Split(',');
				this.m_nDifficulty = lwParseTools.ParseIntSafe( sDatas[6], 0 );
				this.m_nTimeEnd = string.IsNullOrEmpty(sDatas[7]) ? 0 : lwParseTools.ParseUIntSafe( sDatas[7], 0 );
				if (!bFromSync && sDatas.Length >= 10)
				{
					DeserializeSyncState(sDatas[9]);
				}
			}
		}

		/// <summary>
		/// Merges a parsed record into this live entry unless SetSyncDone returns true. The
		/// definition, bNew and nLevelProgress are kept.
		/// </summary>
		public void Deserialize(Progress progress)
		{
			if (SetSyncDone())
				return;
		
			this.m_sId = progress.sId;
			this.m_nValue = progress.nValue;
			this.m_bCompleted = progress.bCompleted;
			this.m_bGotReward = progress.bGotReward;
			this.m_nAmount = progress.nAmount;
			this.m_sOverrides = progress.sOverrides;
			this.m_nDifficulty = progress.nDifficulty;
			this.m_nTimeEnd = progress.nTimeEnd;
		}
		
		/// <summary>
		/// Clamps the index to the last override, then replaces every "$index+1" in sParam.
		/// Example: overrides {"12","40"} with nIndex 3 clamps to 1, so "$2" becomes "40" and "$4"
		/// stays. With no overrides, sParam is returned unchanged.
		/// </summary>
		public string ApplyOverride(string sParam, int nIndex)
		{
			if (m_sOverrides == null || m_sOverrides.Length == 0)
				return sParam;

			nIndex = Mathf.Min(nIndex, m_sOverrides.Length - 1);
			return sParam.Replace("$" + (nIndex + 1), m_sOverrides[nIndex]);
		}
	}
}
