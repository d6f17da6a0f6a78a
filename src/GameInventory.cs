/*
 * Tracks how many of each game item the player holds and builds item grants and costs from data.
 * Counts live in one ItemSet per ItemType, keyed by a sub-index, and each index holds one int per
 * ItemSource, so its total is the sum of those ints. GameItem describes a single amount parsed
 * from XML, a dictionary, strings or a '#'-joined string, and its value may come from a formula
 * run by the shared lwMathEval. Add, Remove and Set calls change the per-source counts and report
 * old and new totals to the registered callbacks. Serialize and Deserialize convert the whole
 * inventory to and from text, and Compare checks it against another inventory.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class GameInventory
{
	/// <summary>
	/// Count sizes the per-type ItemSet array, and types are saved by their int value, so inserting
	/// or reordering members shifts the meaning of saved data.
	/// </summary>
	public enum ItemType {
		None = 0,
		Currency,
		Energy,
		Timer,
		Skill,
		Chest,
		Shuffle,
		Bundle,
		Card,
		Experience,
		TierCard,
		DeckSlot,
		UniquePurchase,
    Ticket,
		CardPractice,
		MultiplayerGame,
	Count
	}
	/// <summary>
	/// Each sub-enum names the valid indices for one ItemType, and its Count is both the number of
	/// indices and the fallback that ParseEnumIndex returns for a name it cannot parse.
	/// </summary>
	public enum Currency {
		Real=0,
		Virtual,
		VirtualDoubler,
		WatchAd,
	Count
	}
	public enum Energy {
		Normal=0,
		Extended,
	Count
	}
	public enum Timer {
		Power=0,
		Mission,
		Shuffle,
		Chest,
	Count
	}
	public enum Skill {
		Points=0,
		Count
	}
	public enum Chest {
		Bag=0,
		Common,
		Rare,
		Epic,
		Legendary,
		Tutorial,
		Starter,
		Bag2,
		Bag3,
		StarterBundle,
		TierBundle,
    SingleCard,
		Count
	}
	public enum Shuffle {
		Free = 0,
		Premium,
		Count
	}
	public enum Bundle {
		Bundle1=0,
		Bundle2,
		Bundle3,
		Count
	}
	public enum Card {
		Common=0,
		Rare,
		Epic,
		Legendary,
		Random,
	Count
	}
	public enum Experience {
		Points=0,
		Level,
		Booster,
		Count
	}
  public enum Ticket {
    Multiplayer = 0,
    Count
  }
  /// <summary>
  /// Each value is a slot in the per-index count array, and arrays are saved by position, so the
  /// order of members fixes the saved format.
  /// </summary>
  public enum ItemSource {
		Unknown=0,
		PlayerCheat,
		QACheat,
		GivenAtStart,
		Tutorial,
		LevelEnd,
		Chest,
		CoinBag,
		PlayerLevelUp,
		CardLevelUp,
		Objectives,
		Time,
		InApp,
		RealCurrency,
		VirtualCurrency,
		Leaderboard,
		Unlock,
		CardPractice,
		TreasureHunt,
        Ticket,
		Daily,
		Ad,
	Count
	}
	public enum UniquePurchase
	{
		None=0,
		Bundle1,
		CoinsDoubler,
		TierBundle2,
		TierBundle3,
		TierBundle4,
		TierBundle5,
		TierBundle6,
		StarterPackBundle
	}
	
	/// <summary>
	/// One amount of an item type and index from a given source, with an optional formula that
	/// replaces the fixed value when the amount is computed.
	/// </summary>
	public class GameItem
	{
		/// <summary>
		/// The string form holds only type, index, value and source, so the formula and non-sale
		/// value are lost in a Serialize and Deserialize round trip.
		/// </summary>
		const char SERIALIZATION_SEPARATOR = '#';

		ItemType m_eType;
		int m_nIndex;
		int m_nValue;
		ItemSource m_eSource;
		/// <summary>
		/// The parsing paths default this to the parsed value when it is absent, while the
		/// four-argument constructor leaves it at 0.
		/// </summary>
		int m_nNonSaleValue;
		/// <summary>
		/// When non-empty, ComputeValue evaluates this instead of returning m_nValue.
		/// </summary>
		string m_sFormula;
		
		public GameItem(ItemType eType, int nIndex, int nValue, ItemSource eSource)
		{
			m_eType = eType;
			m_nIndex = nIndex;
			m_nValue = nValue;
			m_eSource = eSource;
		}

		public GameItem(Dictionary<string,object> sDic)
		{
			FromDictionary(sDic);
		}
		
		public GameItem(lwXmlReader xr)
		{
			//loading from xml
			string sType=xr.GetAttribute("eType");
			string sValue=xr.GetAttribute("nValue");
			string sFormula=xr.GetAttribute("sFormula");
			string sSource=xr.GetAttribute("eSource");
			string sNonSaleValue = xr.GetAttribute("nNonSaleValue", sValue);
			
			string sIndex=xr.GetAttribute("eIndex");
			// An eIndex attribute holds a sub-enum name, for example eType "Chest" with eIndex
			// "Rare" gives index 2, while nIndex holds a plain integer.
			if(string.IsNullOrEmpty(sIndex))
				FromStringsWithIndex(sType,xr.GetAttribute("nIndex"),sValue,sSource,sFormula, sNonSaleValue);
			else
				FromStringsWithEnum(sType,sIndex,sValue,sSource,sFormula, sNonSaleValue);
		}
		
		/// <summary>
		/// The index string is always read as a sub-enum name of the given type.
		/// </summary>
		public GameItem(string sType,string sIndex,string sValue,string sSource,string sFormula=null, string sNonSaleValue = null)
		{
			FromStringsWithEnum(sType, sIndex, sValue, sSource, sFormula, sNonSaleValue);
		}

		/// <summary>
		/// Input with fewer than three '#' fields leaves every field at its default.
		/// </summary>
		public GameItem(string sData)
		{
			Deserialize(sData);
		}
		
		public ItemType eType
		{
			get { return m_eType; }
			set { m_eType = value; }
		}
		public int nIndex
		{
			get { return m_nIndex; }
			set { m_nIndex = value; }
		}
		public int nValue
		{
			get { return m_nValue; }
			set { m_nValue = value; }
		}
		public ItemSource eSource
		{
			get { return m_eSource; }
			set { m_eSource = value; }
		}

		public int nNonSaleValue
		{
			get { return m_nNonSaleValue; }
			set { m_nNonSaleValue = value; }
		}

		public string sFormula
		{
			get { return m_sFormula; }
			set { m_sFormula = value; }
		}

		/// <summary>
		/// Missing keys give 0, None or Unknown. nNonSaleValue falls back to m_nValue, so m_nValue
		/// must be assigned first.
		/// </summary>
		public void FromDictionary(Dictionary<string,object> sDic)
		{
			m_eType = (ItemType)lwDicTools.GetValueInt32(sDic, "eType", 0);
			m_nIndex = lwDicTools.GetValueInt32(sDic, "nIndex", 0);
			m_nValue = lwDicTools.GetValueInt32(sDic, "nValue", 0);
			m_eSource = (ItemSource)lwDicTools.GetValueInt32(sDic, "eSource", 0);
			m_sFormula = lwDicTools.GetValueString(sDic, "sFormula", null);
			m_nNonSaleValue = lwDicTools.GetValueInt32(sDic, "nNonSaleValue", m_nValue);
		}

		/// <summary>
		/// Without bFull, reading the result back with FromDictionary gives a null formula and a
		/// non-sale value equal to nValue.
		/// </summary>
		public Dictionary<string,object> ToDictionary(bool bFull=false)
		{
			Dictionary<string,object> sRet = new Dictionary<string, object>();
			sRet.Add("eType", (int)m_eType);
			sRet.Add("nIndex",  m_nIndex);
			sRet.Add("nValue",  m_nValue);
			sRet.Add("eSource", (int)m_eSource);
			if (bFull)
			{
				sRet.Add("sFormula", m_sFormula);
				sRet.Add("nNonSaleValue", m_nNonSaleValue);
			}
			return sRet;
		}

		/// <summary>
		/// Unparsable type gives None, value gives 0, an empty or unparsable source gives Unknown,
		/// and a missing or bad non-sale value gives the parsed value. The index is left for the
		/// calling method to set.
		/// </summary>
		public void FromStrings(string sType, string sValue, string sSource, string sFormula=null, string sNonSaleValue=null)
		{
			m_eType = lwParseTools.ParseEnumSafe<ItemType>(sType, ItemType.None);
			m_nValue = lwParseTools.ParseIntSafe(sValue, 0);
			m_sFormula = sFormula;
			m_eSource = ItemSource.Unknown;
			if (!string.IsNullOrEmpty(sSource))
				m_eSource = lwParseTools.ParseEnumSafe<ItemSource>(sSource, ItemSource.Unknown);

			m_nNonSaleValue = sNonSaleValue != null ? lwParseTools.ParseIntSafe(sNonSaleValue, m_nValue) : m_nValue;
		}

		public void FromStringsWithEnum(string sType, string sIndex, string sValue, string sSource, string sFormula = null, string sNonSaleValue = null)
		{
			FromStrings(sType, sValue, sSource, sFormula, sNonSaleValue);
			m_nIndex = ParseEnumIndex(m_eType, sIndex);
		}

		public void FromStringsWithIndex(string sType, string sIndex, string sValue, string sSource, string sFormula = null, string sNonSaleValue = null)
		{
			FromStrings(sType,sValue,sSource,sFormula, sNonSaleValue);
			m_nIndex=lwParseTools.ParseIntSafe(sIndex, 0);
		}

		/// <summary>
		/// The double result is truncated toward zero, so 2.9 gives 2 and -1.5 gives -1. Symbols in
		/// the formula are resolved through the handlers registered on eval.
		/// </summary>
		public int ComputeValue(lwMathEval eval)
		{
			//if purely numeric
			if(string.IsNullOrEmpty(m_sFormula)) 		
				return m_nValue; //just take the value
			//else, need to evaluate the formula and return the value
			double fRes=eval.Execute(m_sFormula);
			return (int)fRes;
		}

		/// <summary>
		/// Chest (5), index 2, value 3 and source Chest (6) are written as "5#2#3#6".
		/// </summary>
		public void Serialize(StringBuilder sb)
		{
			sb.Append(((int)m_eType).ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(m_nIndex.ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(m_nValue.ToString());
			sb.Append(SERIALIZATION_SEPARATOR);
			sb.Append(((int)m_eSource).ToString());
		}

		public string Serialize()
		{
			StringBuilder sb=new StringBuilder();
			Serialize(sb);
			return sb.ToString();
		}
		
		/// <summary>
		/// Three fields set source to Unknown, a fourth sets it, and any later fields are ignored.
		/// With fewer than three fields the item is left unchanged.
		/// </summary>
		public void Deserialize(string sData)
		{
			string[] sSplits=sData.Split(SERIALIZATION_SEPARATOR);
			if (sSplits.Length>=3)
			{
				m_eType=(ItemType)lwParseTools.ParseIntSafe(sSplits[0], 0);
				m_nIndex=lwParseTools.ParseIntSafe(sSplits[1], 0);
				m_nValue=lwParseTools.ParseIntSafe(sSplits[2], 0);
				m_eSource=ItemSource.Unknown;
				if (sSplits.Length >= 4)
					m_eSource = (ItemSource)lwParseTools.ParseIntSafe(sSplits[3], 0);
			}
		}

		/// <summary>
		/// Formula and non-sale value are not compared, and two nulls count as equal.
		/// </summary>
		public static bool Equals(GameItem gameItem1,GameItem gameItem2)
		{
			if (gameItem1==null && gameItem2==null) return true;
			if (gameItem1!=null && gameItem2==null) return false;
			if (gameItem1==null && gameItem2!=null) return false;

			if (gameItem1.eType != gameItem2.eType) return false;
			if (gameItem1.nIndex != gameItem2.nIndex) return false;
			if (gameItem1.nValue != gameItem2.nValue) return false;
			if (gameItem1.eSource != gameItem2.eSource) return false;
			
			return true;
		}

		/// <summary>
		/// A null list gives a null array, not an empty one.
		/// </summary>
		public static GameItem[] FromDictionaryList(List<object> itemsList)
		{
			GameItem[] gameItems = null;
			
			if (itemsList!=null)
			{
				gameItems = new GameItem[itemsList.Count];
				
				for (int i=0;i<itemsList.Count;i++)
				{
					gameItems[i]=new GameItem(itemsList[i] as Dictionary<string,object>);
				}
			}
			return gameItems;
		}

		/// <summary>
		/// gameItems must not be null, because its Length is read at once.
		/// </summary>
		public static Dictionary<string,object>[] ToDictionaryArray(GameItem[] gameItems,bool bFull=false)
		{
			Dictionary<string,object>[] itemDicArray=new Dictionary<string,object>[gameItems.Length];
			for(int a=0;a<gameItems.Length;a++)
			{
				GameItem gameItem=gameItems[a];
				itemDicArray[a]= gameItem.ToDictionary(bFull);
			}
			return itemDicArray;
		}

		/// <summary>
		/// An unparsable name returns that sub-enum's Count, for example "Foo" for Currency gives
		/// 4. Types without a sub-enum read the index as an integer with fallback 0.
		/// </summary>
		public static int ParseEnumIndex(ItemType eType,string sIndex)
		{
			switch(eType)
			{
				case ItemType.Currency: return (int)lwParseTools.ParseEnumSafe<Currency>(sIndex, GameInventory.Currency.Count);
				case ItemType.Energy: return (int)lwParseTools.ParseEnumSafe<Energy>(sIndex, GameInventory.Energy.Count);
				case ItemType.Timer: return (int)lwParseTools.ParseEnumSafe<Timer>(sIndex, GameInventory.Timer.Count);
				case ItemType.Skill: return (int)lwParseTools.ParseEnumSafe<Skill>(sIndex, GameInventory.Skill.Count);
				case ItemType.Chest: return (int)lwParseTools.ParseEnumSafe<Chest>(sIndex, GameInventory.Chest.Count);
				case ItemType.Shuffle: return (int)lwParseTools.ParseEnumSafe<Shuffle>(sIndex, GameInventory.Shuffle.Count);
				case ItemType.Bundle: return (int)lwParseTools.ParseEnumSafe<Bundle>(sIndex, GameInventory.Bundle.Count);
				case ItemType.Card: return (int)lwParseTools.ParseEnumSafe<Card>(sIndex, GameInventory.Card.Count);
				case ItemType.Experience: return (int)lwParseTools.ParseEnumSafe<Experience>(sIndex, GameInventory.Experience.Count);
				case ItemType.Ticket: return (int)lwParseTools.ParseEnumSafe<Ticket>(sIndex, GameInventory.Ticket.Count);
				default: return lwParseTools.ParseIntSafe(sIndex, 0);
			}
		}
		
		/// <summary>
		/// int.MaxValue marks types whose index is any integer, and -1 marks types with no index
		/// list, such as None, UniquePurchase and MultiplayerGame.
		/// </summary>
		public static int GetEnumCount(ItemType eType)
		{
			switch(eType)
			{
			case ItemType.Currency: return (int)Currency.Count;
			case ItemType.Energy: return (int)Energy.Count;
			case ItemType.Timer: return (int)Timer.Count;
			case ItemType.Skill: return (int)Skill.Count;
			case ItemType.Chest: return (int)Chest.Count;
			case ItemType.Shuffle: return (int)Shuffle.Count;
			case ItemType.Bundle: return (int)Bundle.Count;
			case ItemType.Card: return (int)Card.Count;
			case ItemType.Experience: return (int)Experience.Count;
				case ItemType.Ticket: return (int)Ticket.Count;
				case ItemType.TierCard: return int.MaxValue;
			  case ItemType.DeckSlot: return int.MaxValue;
				case ItemType.CardPractice: return int.MaxValue; 
			default: return -1;
			}
		}

		/// <summary>
		/// A value outside the sub-enum prints as its digits, because that is what Enum.ToString
		/// does for undefined values.
		/// </summary>
		public static string GetEnumString(ItemType eType, int nIndex)
		{
			switch (eType)
			{
				case ItemType.Currency: return ((Currency)nIndex).ToString();
				case ItemType.Energy: return ((Energy)nIndex).ToString();
				case ItemType.Timer: return ((Timer)nIndex).ToString();
				case ItemType.Skill: return ((Skill)nIndex).ToString();
				case ItemType.Chest: return ((Chest)nIndex).ToString();
				case ItemType.Shuffle: return ((Shuffle)nIndex).ToString();
				case ItemType.Bundle: return ((Bundle)nIndex).ToString();
				case ItemType.Card: return ((Card)nIndex).ToString();
				case ItemType.Experience: return ((Experience)nIndex).ToString();
				case ItemType.Ticket: return ((Ticket)nIndex).ToString();
				default: return nIndex.ToString();
			}
		}

		/// <summary>
		/// Folds later entries with the same type, index and source into the first one by adding
		/// nValue, and mutates both the list and the item objects. For example, [Chest/2/Chest
		/// value 1, Card/0, Chest/2/Chest value 3] becomes [Chest/2/Chest value 4, Card/0].
		/// Formulas are not merged.
		/// </summary>
		public static void MergeList(List<GameItem> gameItems)
		{
			for (int i = 0; i < gameItems.Count; i++)
			{
				GameItem itemI = gameItems[i];
				for (int j = 0; j < i; j++)
				{
					GameItem itemJ = gameItems[j];
					if (itemI.eType==itemJ.eType && itemI.nIndex==itemJ.nIndex && itemI.eSource==itemJ.eSource)
					{
						itemJ.nValue+=itemI.nValue;
						gameItems.RemoveAt(i);
						// Steps back so that the element shifted into slot i is checked next.
						--i;
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// nValue and nOldValue are totals across all sources. SetItemValue passes false for bAdd, and
	/// AddItemValue and RemoveItemValue pass true.
	/// </summary>
	public delegate void ItemValueChangedCallback(ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd);
	ItemValueChangedCallback m_callback;
	
	/// <summary>
	/// Maps an index to an array of ItemSource.Count ints, one count per source.
	/// </summary>
	private class ItemSet
	{
		Dictionary<int, int[]> m_itemsDic = new Dictionary<int, int[]>();
		public ItemSet()
		{
			Reset();
		}

		public void Reset()
		{
			m_itemsDic.Clear();
		}

		/// <summary>
		/// Returns 0 for an absent index. For example, Unknown 1 and Chest 3 give 4.
		/// </summary>
		public int GetTotalValue(int nIndex)
		{
			int nRet = 0;
			int[] sources = null;
			if (m_itemsDic.TryGetValue(nIndex, out sources))
			{
				for (int i=0;i<sources.Length;i++)
				{
					nRet += sources[i];
				}
			}
			return nRet;
		}

		/// <summary>
		/// Returns 0 when the index is absent or the source lies beyond the array.
		/// </summary>
		public int GetValue(int nIndex, ItemSource eSource)
		{
			int nRet = 0;
			int[] sources = null;
			if (m_itemsDic.TryGetValue(nIndex, out sources))
			{
				int nSource = (int)eSource;
				if (nSource < sources.Length)
				{
					nRet = sources[nSource];
				}
			}
			return nRet;
		}

		/// <summary>
		/// A negative value clears that source and returns false. If no other source then holds a
		/// positive count, the whole index is removed. Any other value, including 0, is stored, and
		/// a zeroed array is created on first use.
		/// </summary>
		public bool SetValue(int nIndex, int nValue, ItemSource eSource)
		{
			int nSource = (int)eSource;
			if(nValue<0)
			{
				int[] sources = null;
				if (m_itemsDic.TryGetValue(nIndex, out sources))
				{
					bool bNoIndexLeft = true;
					for (int i=0;i<sources.Length;i++)
					{
						// Zero counts in other sources do not keep the index alive, only positive
						// ones.
						if(sources[i]>0 && i!= nSource)
						{
							bNoIndexLeft=false;
							break;
						}
					}
					if(bNoIndexLeft)
						m_itemsDic.Remove(nIndex);
					else
						m_itemsDic[nIndex][nSource]=0;
				}
				return false;
			}

			if(m_itemsDic.ContainsKey(nIndex))
			{
				// Storing 0 keeps the key, so GetCount still counts the index, but Serialize skips
				// entries that are all zero.
				m_itemsDic[nIndex][nSource]=nValue;
			}
			else
			{
				// The loop only writes slot nSource, leaving the new array all zeros apart from
				// that slot.
				int[] sources = new int[(int)ItemSource.Count];
				for(int i=0;i<sources.Length;i++)
				{
					if(i==nSource)
					{
						sources[i]=nValue;
						break;
					}
				}		
				m_itemsDic[nIndex]=sources;
			}
			return true;
		}

		/// <summary>
		/// Includes indices whose counts are all zero.
		/// </summary>
		public int GetCount()
		{
			return m_itemsDic.Count;
		}

		public int GetSumValues()
		{
			int nRet = 0;
			foreach (int[] sources in m_itemsDic.Values)
			{
				for (int i=0; i<sources.Length; i++)
				{
					nRet+=sources[i];
				}
			}

			return nRet;
		}

		/// <summary>
		/// Returns the live dictionary, so changes made by callers change this set.
		/// </summary>
		public Dictionary<int, int[]> GetDictionary()
		{
			return m_itemsDic;
		}

		/// <summary>
		/// The set is written as "index_c0,c1,...,c21" blocks joined by '|', with one count per
		/// ItemSource in enum order.
		/// </summary>
		const char INDEX_SEPARATOR_SECOND = ',';
		const char INDEX_SEPARATOR_FIRST = '_';
		const char SEPARATOR_ITEMS = '|';
		/// <summary>
		/// Indices with no positive count are omitted. For example, index 2 with Unknown 1 and
		/// Chest 3 writes "2_1,0,0,0,0,0,3" followed by fifteen ",0".
		/// </summary>
		public string Serialize()
		{
			StringBuilder sb=new StringBuilder();
			bool bFirstLoop=true;
			foreach(KeyValuePair<int, int[]>  kvp in m_itemsDic)
			{
				bool bValuePositive=false;
				for(int i=0;i<kvp.Value.Length;i++)
				{
					if(kvp.Value[i]>0)
					{
						bValuePositive=true;
						break;
					}
				}
				if(bValuePositive)
				{
					if(bFirstLoop)
						bFirstLoop=false;
					else
						sb.Append('|');
					sb.Append(kvp.Key.ToString());
					sb.Append(INDEX_SEPARATOR_FIRST);
					for (int i = 0; i < kvp.Value.Length; i++)
					{
						if(i>0) sb.Append(INDEX_SEPARATOR_SECOND);
						sb.Append(kvp.Value[i].ToString());
					}
				}
				
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Clears the set, then walks the '|' segments and skips any segment without '_'. An empty
		/// string makes no calls and leaves the set empty.
		/// </summary>
		public void Deserialize(string sData)
		{
			//parse data
			int nSemicolumn = -1;
			int nPrevSemicolumn = 0;
			int nMaxLength = sData.Length;
			Reset();
			
			do
			{
				nSemicolumn = sData.IndexOf(SEPARATOR_ITEMS, nPrevSemicolumn);
				if(nSemicolumn==-1)
					nSemicolumn=nMaxLength;

				int nColumn = sData.IndexOf(INDEX_SEPARATOR_FIRST, nPrevSemicolumn);
				if(nColumn!=-1)
				{
					string sNameEnum=sData.Substring(nPrevSemicolumn, nColumn - nPrevSemicolumn);
					string sValue=sData.Substring(nColumn+1, nSemicolumn - nColumn-1);
					int nIndex=lwParseTools.ParseIntSafe(sNameEnum, 0);
					int nIndexSecond = sValue.IndexOf(INDEX_SEPARATOR_SECOND, 0);
					if (nIndexSecond!=-1)
					{
						string[] sNumbers = sValue.Split(INDEX_SEPARATOR_SECOND);
						for (int i=0;i<sNumbers.Length;i++)
						{
							ItemSource source= ItemSource.Unknown ;
							int nNumber=lwParseTools.ParseIntSafe(sNumbers[i], 0);
							// Positions beyond ItemSource.Count keep source Unknown, so their
							// numbers are added onto the Unknown count.
							if (i<(int)ItemSource.Count)
							{
								source=(ItemSource)i;
								SetValue(nIndex,nNumber,source);
							}
							else
							{
								//add to unknown source
								int nCurr=GetValue(nIndex,source);
								int nNew=nCurr+nNumber;
								SetValue(nIndex,nNew,source);
							}
						}
					}
					else
					{
						// A lone number without commas is stored entirely under Unknown.
						int nValue=lwParseTools.ParseIntSafe(sValue, 0);
						SetValue(nIndex,nValue,ItemSource.Unknown);
					}
				}
				
				// Moves past the separator. The loop ends once a segment has reached the end of
				// the string.
				nPrevSemicolumn = nSemicolumn + 1;
			} while (nSemicolumn<nMaxLength);
		}
	}
	
	//
	// Members
	//
	
	const int MAX_ENUM_TYPES=(int)ItemType.Count;
	/// <summary>
	/// Indexed by the int value of ItemType.
	/// </summary>
	ItemSet[] m_itemArray;
	/// <summary>
	/// Evaluates GameItem formulas, and ItemValueSymbolHandler supplies its named symbols.
	/// </summary>
	lwMathEval m_eval;

	//
	// Operations
	//
	
	public GameInventory()
	{
		// The sets must exist before Reset runs, because Reset calls into each one.
		m_eval=new lwMathEval();
		m_eval.AddSymbolHandler(ItemValueSymbolHandler);
		
		m_itemArray=new ItemSet[MAX_ENUM_TYPES];
		for(int i=0;i<m_itemArray.Length;i++)
		{
			m_itemArray[i]=new ItemSet();
		}
		Reset();
	}
	
	public void AddCallback(ItemValueChangedCallback cbk)
	{
		m_callback += cbk;
	}

	public void RemoveCallback(ItemValueChangedCallback cbk)
	{
		m_callback -= cbk;
	}

	/// <summary>
	/// Clears every count but keeps the sets and callbacks, and notifies nobody.
	/// </summary>
	public void Reset()
	{
		for(int i=0;i<m_itemArray.Length;i++)
		{
			m_itemArray[i].Reset();
		}		
	}

	public void SetupFromParams()
	{
		
	}

	//allow only to compare server vs local 
	public bool Compare(GameInventory inventory, out string sLogs)
	{
		bool bRet = false;
		sLogs = string.Empty;
		string sErrorLog=string.Empty;
		if (inventory!=null)
		{
			bRet = true;
			int nTypeCountInventory=m_itemArray.Length;
			int nTypeCountServer = inventory.m_itemArray.Length;

			if (nTypeCountInventory==nTypeCountServer)
			{
				for(int t=0;t<nTypeCountInventory;t++)
				{
					ItemSet localItemSet=m_itemArray[t];
					ItemSet serverItemSet = inventory.m_itemArray[t];
					int nItemCountInventory=localItemSet.GetCount();
					int nItemCountServer = serverItemSet.GetCount();
					if (nItemCountInventory==nItemCountServer)
					{
						//now check local int values vs server int values
						foreach(int i in localItemSet.GetDictionary().Keys)
						{
							//normal energy is time based, so it may differ from the server
							if(t==(int)ItemType.Energy&&i==(int)Energy.Normal)
								continue;

							for (int nSource=0;nSource<(int)ItemSource.Count;nSource++)
							{
								int nLocalValue=localItemSet.GetValue(i, (ItemSource)nSource);
								int nServerValue=serverItemSet.GetValue(i, (ItemSource)nSource);
								if (nLocalValue!=nServerValue)
								{
									sErrorLog = "Not the same value for item " + (ItemType)t + " and subitem " + i + " and source "+(ItemSource)nSource+" (local " + nLocalValue + " / server " + nServerValue + ")";
									sLogs += "\n" + sErrorLog;
									Debug.LogWarning(sErrorLog);
									bRet = false;
								}
							}
						}
					}
					else
					{
						sErrorLog = "Not the same subtype count in item " + (ItemType)t + " (local " + nItemCountInventory + " / server " + nItemCountServer + ")";
						sLogs += "\n" + sErrorLog;
						Debug.LogWarning(sErrorLog);
						bRet = false;
					}
				}
			}
			else
			{
				sErrorLog = "Not the same type count! (local " + nTypeCountInventory + " / server " + nTypeCountServer + ")";
				sLogs += "\n" + sErrorLog;
				Debug.LogWarning(sErrorLog);
				bRet = false;
			}			
		}

		if(bRet)
		{
			sErrorLog="Local and Server are synchro!";							
			sLogs+="\n" + sErrorLog;
			Debug.Log(sErrorLog);
		}

		return bRet;
	}

	/// <summary>
	/// Uses this inventory's evaluator, so formulas can use its symbols.
	/// </summary>
	public int ComputeItemValue(GameItem gameItem)
	{
		return gameItem.ComputeValue(m_eval);
	}

	public int GetItemValue(ItemType eType,int nIndex)
	{
		return GetItemSet(eType).GetTotalValue(nIndex);
	}

	/// <summary>
	/// Returns the stored array if it exists, so writes to it change the inventory. Otherwise it
	/// returns a new zeroed array that is not stored.
	/// </summary>
	public int[] GetItemValuesPerSource(ItemType eType, int nIndex)
	{
		int[] ret=null;
		Dictionary<int, int[]> sources=GetItemSet(eType).GetDictionary();
		if (!sources.TryGetValue(nIndex, out ret))
		{
			ret = new int[(int)ItemSource.Count];
			for (int i=0;i<ret.Length;i++)
			{
				ret[i]=0;
			}		
		}
		return ret;
	}

	/// <summary>
	/// Replaces one source's count rather than adding to it, and notifies only when that source's
	/// count changes, passing the totals before and after. A type outside the enum range logs and
	/// returns false. A negative value clears the source and returns false.
	/// </summary>
	public bool SetItemValue(ItemType eType,int nIndex,int nValue,ItemSource eSource,bool bNotify=true)
	{
		ItemSet set=GetItemSet(eType);
		if(set==null)
		{
			Debug.Log("Item "+eType+ " not anymore managed!");
			return false;
		}

		if(bNotify && m_callback!=null)
		{
			int nOldValue=set.GetValue(nIndex, eSource);
			int nOldTotalValue=set.GetTotalValue(nIndex);
			bool bRet = set.SetValue(nIndex,nValue,eSource);
			
			if(nValue!=nOldValue)
			{
				int nNewValue = set.GetTotalValue(nIndex);
				m_callback(eType,nIndex,nNewValue,nOldTotalValue,false); //can be an add or a remove operation				
			}
			
			return bRet;
		}
		else
		{
			return set.SetValue(nIndex,nValue,eSource);
		}
	}
	
	/// <summary>
	/// Adds nAdd, which may be negative, to one source and returns that source's new count, not the
	/// total. The callback gets the old total plus nAdd, so a total of 5 with 3 added reports (8,
	/// 5). If the new count is negative, SetValue clears the source, while the returned value stays
	/// negative.
	/// </summary>
	public int AddItemValue(ItemType eType,int nIndex,int nAdd,ItemSource eSource,bool bNotify=true)
	{
		ItemSet set=GetItemSet(eType);
				
		int nValue=set.GetValue(nIndex, eSource);
		int nNewValue=nValue+nAdd;
		// Read before SetValue, because a negative result can delete the whole index.
		int nTotalOldValue=set.GetTotalValue(nIndex);
		set.SetValue(nIndex,nNewValue, eSource);

		if(bNotify && m_callback!=null && nNewValue!=nValue)
		{
			m_callback(eType,nIndex,nTotalOldValue+nAdd,nTotalOldValue,true);				
		}		
		return  nNewValue;
	}

	/// <summary>
	/// Takes the amount from sources in the fixed order below until it is covered. PlayerCheat is
	/// not in the list, so counts under it are never taken. Example: Unknown 2 and Chest 5, remove
	/// 4: Time and Daily are set to 0, Unknown goes to 0 with 2 still to take, and Chest goes to 3.
	/// The function returns 7-4=3.
	/// </summary>
	public int RemoveItemValue(ItemType eType,int nIndex,int nRemove, bool bNotify=true)
	{
		ItemSource[] eRemoveSources = new ItemSource[]
		{
			ItemSource.Time,
			ItemSource.Daily,
			ItemSource.Unknown,
			ItemSource.Tutorial,
			ItemSource.GivenAtStart,
			ItemSource.Objectives,
			ItemSource.Unlock,
			ItemSource.QACheat,
			ItemSource.LevelEnd,
			ItemSource.CoinBag,
			ItemSource.PlayerLevelUp,
			ItemSource.CardLevelUp,
			ItemSource.RealCurrency,
			ItemSource.VirtualCurrency,
			ItemSource.Chest,
			ItemSource.Leaderboard,
			ItemSource.CardPractice,
			ItemSource.TreasureHunt,
			ItemSource.Ticket,
			ItemSource.InApp,
			ItemSource.Ad
		};

		//in this order of priority!
		int nLeftToRemove= nRemove;
		int nIndexSet=0;
		ItemSet set=GetItemSet(eType);
		int nOldTotalValue=set.GetTotalValue(nIndex);
		// Computed from the request alone, so if the sources hold too little, the returned total
		// and the notified total are negative while the stored counts stop at 0.
		int nNewTotalValue = nOldTotalValue - nRemove;

		while(nLeftToRemove>0 && nIndexSet< eRemoveSources.Length)
		{
			ItemSource eSource=eRemoveSources[nIndexSet];
			int nValue=set.GetValue(nIndex, eSource);
			if(nValue>=nLeftToRemove)
			{
				set.SetValue(nIndex,nValue - nLeftToRemove, eSource);
				nLeftToRemove=0;
				break;
			}
			else
			{
				// On an index with no entry, this creates an all-zero entry, which GetCount then
				// counts.
				set.SetValue(nIndex,0, eSource);
				nLeftToRemove-=nValue;
			}
			++nIndexSet;
		}

		// Fires whenever notification is on, even if nothing was removed.
		if(bNotify && m_callback!=null)
		{			
			m_callback(eType,nIndex,nNewTotalValue,nOldTotalValue,true);
		}
		return nNewTotalValue;		
	}

	/// <summary>
	/// The added amount is the computed formula value when a formula is set.
	/// </summary>
	public int AddItem(GameItem gameItem,bool bNotify=true)
	{
		return AddItemValue(gameItem.eType, gameItem.nIndex, ComputeItemValue(gameItem), gameItem.eSource, bNotify);
	}
	
	/// <summary>
	/// The item's source is ignored, and RemoveItemValue's priority order decides which counts
	/// fall.
	/// </summary>
	public int RemoveItem(GameItem gameItem,bool bNotify=true)
	{
		return RemoveItemValue(gameItem.eType, gameItem.nIndex, ComputeItemValue(gameItem), bNotify);
	}
	
	public void AddItems(GameItem[] itemArray,bool bNotify=true)
	{
		if(itemArray!=null)
		{
			for(int i=0;i<itemArray.Length;i++)
			{
				AddItem(itemArray[i], bNotify);
			}
		}
	}

	public void RemoveItems(GameItem[] itemArray, bool bNotify = true)
	{
		if(itemArray!=null)
		{
			for(int i=0;i<itemArray.Length;i++)
			{
				RemoveItem(itemArray[i], bNotify);
			}
		}
	}

	/// <summary>
	/// Each entry is read as a dictionary in the FromDictionary layout.
	/// </summary>
	public void AddItems(List<object> itemsList,bool bNotify=true)
	{
		if (itemsList!=null)
		{
			for (int i=0;i<itemsList.Count;i++)
			{
				GameItem gameItem = new GameItem(itemsList[i] as Dictionary<string,object>);
				AddItem(gameItem, bNotify);
			}
		}
	}

	public void RemoveItems(List<object> itemsList, bool bNotify = true)
	{
		if(itemsList!=null)
		{
			for(int i=0;i<itemsList.Count;i++)
			{
				GameItem gameItem=new GameItem(itemsList[i] as Dictionary<string, object>);
				RemoveItem(gameItem, bNotify);
			}
		}
	}

	/// <summary>
	/// Uses nValue directly, so a formula read from the dictionary has no effect here.
	/// </summary>
	public void SetItems(List<object> itemsList, bool bNotify = true)
	{
		if(itemsList!=null)
		{
			for(int i=0;i<itemsList.Count;i++)
			{
				GameItem gameItem=new GameItem(itemsList[i] as Dictionary<string, object>);
				SetItemValue(gameItem.eType, gameItem.nIndex, gameItem.nValue, gameItem.eSource, bNotify);
			}
		}
	}

	/// <summary>
	/// A null or empty array returns true. Each item is checked alone against the total across all
	/// sources, so two items of 3 for the same index both pass when the total is 3.
	/// </summary>
	public bool HasItems(params GameItem[] gameItems)
	{
		if(gameItems==null)
		{
			return true;
		}
		for(int i=0;i<gameItems.Length;i++)
		{
			GameItem gameItem=gameItems[i];
			if(GetItemValue(gameItem.eType, gameItem.nIndex)<ComputeItemValue(gameItem)) 
				return false;
		}
		return true;
	}

	/// <summary>
	/// Positive means a shortfall, so needing 10 and holding 7 gives 3. Negative means a surplus.
	/// </summary>
	public int GetItemsDelta(GameItem gameItem)
	{
		return ComputeItemValue(gameItem) - GetItemValue(gameItem.eType, gameItem.nIndex);
	}

	public Dictionary<int,int[]> GetDictionary(ItemType eType)
	{
		return GetItemSet(eType).GetDictionary();
	}

	public int GetCount(ItemType eType)
	{
		return GetItemSet(eType).GetCount();
	}

	public int GetSumValues(ItemType eType)
	{
		return GetItemSet(eType).GetSumValues();
	}

	/// <summary>
	/// The inventory text is "type:setdata" blocks joined by ';'. For example, Virtual currency 50
	/// under Unknown writes "1:1_50,0,...,0".
	/// </summary>
	const char ITEMS_SEPARATOR = ';';
	/// <summary>
	/// Types with no indices are skipped. A type whose indices are all zero still writes "type:"
	/// with empty set data. Any exception is logged and gives an empty string.
	/// </summary>
	public string Serialize()
	{
		try
		{
			StringBuilder sb=new StringBuilder();
			bool bFirstLoop=true;

			for(int i=0;i<m_itemArray.Length;i++)
			{
				ItemSet itemSet=m_itemArray[i];
				if(itemSet.GetCount()>0)
				{
					if(bFirstLoop)
						bFirstLoop=false;
					else
						sb.Append(ITEMS_SEPARATOR);
					sb.Append(i);
					sb.Append(':');
					sb.Append(itemSet.Serialize());
				}
			}
			return sb.ToString();
		}
		catch(Exception ex)
		{
			Debug.LogError("Serializing GameInventory "+ex.Message);
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Null or empty input returns before Reset, so the current contents stay. Otherwise everything
	/// is cleared and each listed type's set is rebuilt. Types outside the enum range are ignored,
	/// and an exception is logged and can leave the inventory partly loaded.
	/// </summary>
	public void Deserialize(string sData)
	{
		//empty data is just return
		if(string.IsNullOrEmpty(sData)) return;

		//something inside
		try
		{
			//parse data
			int nSemicolumn = -1;
			int nPrevSemicolumn = 0;
			int nMaxLength = sData.Length;
			Reset();
			do
			{
				nSemicolumn = sData.IndexOf(ITEMS_SEPARATOR, nPrevSemicolumn);
				if(nSemicolumn==-1)
					nSemicolumn=nMaxLength;

				int nColumn= sData.IndexOf(':',nPrevSemicolumn);
				if(nColumn!=-1)
				{
					string sEnumType=sData.Substring(nPrevSemicolumn, nColumn - nPrevSemicolumn);
					int nEnumType=lwParseTools.ParseIntSafe(sEnumType, 0);
					ItemType eType = (ItemType) nEnumType;
					string sSetValue=sData.Substring(nColumn+1, nSemicolumn - nColumn-1);
					ItemSet itemSet=GetItemSet(eType);
					if(itemSet!=null)
						itemSet.Deserialize(sSetValue);
				}
				
				nPrevSemicolumn = nSemicolumn + 1;
			} while (nSemicolumn<nMaxLength);
		}
		catch (Exception ex)
		{
			Debug.LogError("InventoryDeserialize "+ex.Message+"\n\nData-"+sData);
		}
	}
	
	/// <summary>
	/// True when any source holds a VirtualDoubler currency count.
	/// </summary>
	public bool IsCoinsDoublerOwned()
	{
		return GetItemValue(ItemType.Currency, (int)Currency.VirtualDoubler) > 0;
	}
	
	/// <summary>
	/// Returns null outside 0 to Count-1. Only SetItemValue and Deserialize check for that null,
	/// and the other callers use the result directly.
	/// </summary>
	ItemSet GetItemSet(ItemType eType)
	{
		int nType=(int)eType;
		if (nType < MAX_ENUM_TYPES && nType >= 0)
			return m_itemArray[nType];
		return null;
	}

	/// <summary>
	/// Supplies the chest waiting time and the level retry count to formulas, marking them Used.
	/// Any other symbol name is left untouched.
	/// </summary>
	void ItemValueSymbolHandler(lwMathEval.SymbolEventArgs e)
	{
		switch(e.sName)
		{
			case "CHEST_TIME_LEFT":
				e.fResult=GameSingleton.instance.chestSlotManager.GetWaitingTimeLeft();
				e.eStatus = lwMathEval.SymbolStatus.Used;
				break;
			case "LEVEL_RETRY_COUNT":
				e.fResult = GameSingleton.instance.stats.GetRetryCount();
				e.eStatus = lwMathEval.SymbolStatus.Used;
				break;
		}
	}
}
