/*
 * Keeps an ordered queue of actions the server has not counted yet: item gains, item spendings and
 * card snapshots. The add methods append copies; RemovePending and RemoveTop drop the oldest
 * actions of a type by count. ToDictionary groups what is left by type for a request. Serialize
 * and Deserialize keep the queue across sessions as a JSON list of "type|data" strings. Because
 * the queue is in arrival order, removing the oldest first matches the actions the server counted.
 */
using System.Collections.Generic;

//----------------------------------------------------------------------------
// OfflineActionManager
// Queue of the player's item gains, item spendings and card updates that the
// server has not counted yet. Each server answer tells how many actions of a
// type it counted (RemovePending); what is left is sent with the login
// (ToDictionary, "aOfflineActions") and the login answer tells how many of
// each type it applied (RemoveTop). Saved in "Online_OfflineActions".
//----------------------------------------------------------------------------
public class OfflineActionManager
{
	/// <summary>
	/// These numbers are written into the saved strings, and RemoveTop accepts them as keys, so
	/// reordering the values changes how saved or received data is read.
	/// </summary>
	public enum ActionType
	{
		ItemAdd = 0,
		ItemRemove,
		CardUpdate,
	}

	/// <summary>
	/// The separator splits the type from the data, and a card id from its card data.
	/// </summary>
	private const char SERIALIZATION_SEPARATOR = '|';

	//------------------------------------------------------------------------
	private class OfflineAction
	{
		public ActionType				eType;
		public GameInventory.GameItem	gameItem;	// ItemAdd / ItemRemove
		public string					sCardData;	// CardUpdate: CardModel.Serialize()
		public uint						nCardId;

		public Dictionary<string, object> ToDictionary( bool bFull )
		{
			if( eType == ActionType.CardUpdate )
			{
				Dictionary<string, object> dic = new Dictionary<string, object>();
				dic.Add( "nCardId", nCardId );
				dic.Add( "sCardData", sCardData );
				return dic;
			}
			return gameItem.ToDictionary( bFull );
		}

		public string Serialize()
		{
			// For example, a CardUpdate with id 7 and card data "abc" becomes "2|7|abc"; an item
			// action becomes its type number, "|", then the item's own string.
			string sData = eType == ActionType.CardUpdate ? nCardId + SERIALIZATION_SEPARATOR.ToString() + sCardData : gameItem.Serialize();
			return ( (int)eType ).ToString() + SERIALIZATION_SEPARATOR + sData;
		}

		public static OfflineAction Deserialize( string sData )
		{
			// The split is limited to two parts, so the data after the first '|' may itself
			// contain '|'. A string without any '|' gives one part, and that entry is dropped.
			string[] sParts = sData.Split( new char[] { SERIALIZATION_SEPARATOR }, 2 );
			if( sParts.Length < 2 )
				return null;

			OfflineAction action = new OfflineAction();
			action.eType = (ActionType)lwParseTools.ParseIntSafe( sParts[0], 0 );
			if( action.eType == ActionType.CardUpdate )
			{
				string[] sCard = sParts[1].Split( new char[] { SERIALIZATION_SEPARATOR }, 2 );
				action.nCardId = lwParseTools.ParseUIntSafe( sCard[0], 0 );
				action.sCardData = sCard.Length > 1 ? sCard[1] : string.Empty;
			}
			else
				action.gameItem = new GameInventory.GameItem( sParts[1] );
			return action;
		}
	}

	private List<OfflineAction> m_actions = new List<OfflineAction>();

	//------------------------------------------------------------------------
	public OfflineActionManager()
	{
	}

	//------------------------------------------------------------------------
	public void Reset()
	{
		m_actions.Clear();
	}

	//------------------------------------------------------------------------
	public void AddItemAdd( GameInventory.GameItem gameItem )
	{
		AddItem( ActionType.ItemAdd, gameItem );
	}

	public void AddItemRemove( GameInventory.GameItem gameItem )
	{
		AddItem( ActionType.ItemRemove, gameItem );
	}

	private void AddItem( ActionType eType, GameInventory.GameItem gameItem )
	{
		if( gameItem == null )
			return;

		OfflineAction action = new OfflineAction();
		action.eType = eType;
		// The action gets a new item object, so later changes to the caller's item do not alter
		// the queued action.
		action.gameItem = new GameInventory.GameItem( gameItem.eType, gameItem.nIndex, gameItem.nValue, gameItem.eSource );
		m_actions.Add( action );
	}

	//------------------------------------------------------------------------
	// The card's state at the time of the update.
	//------------------------------------------------------------------------
	public void AddCardUpdate( CardModel cardModel )
	{
		if( cardModel == null )
			return;

		OfflineAction action = new OfflineAction();
		action.eType = ActionType.CardUpdate;
		action.nCardId = cardModel.GetId();
		action.sCardData = cardModel.Serialize();
		m_actions.Add( action );
	}

	//------------------------------------------------------------------------
	// The server counted nCount actions of this type: the oldest go.
	//------------------------------------------------------------------------
	public void RemovePending( ActionType eType, int nCount )
	{
		// i advances only when nothing is removed, because RemoveAt shifts the next entry into
		// index i. For example, [ItemAdd, ItemRemove, ItemAdd] with (ItemAdd, 1) leaves
		// [ItemRemove, ItemAdd]. A count above the number of matching entries just removes all of
		// that type, and a count of zero or less removes nothing.
		for( int i = 0; i < m_actions.Count && nCount > 0; )
		{
			if( m_actions[i].eType == eType )
			{
				m_actions.RemoveAt( i );
				--nCount;
			}
			else
				++i;
		}
	}

	//------------------------------------------------------------------------
	// Login answer: per type (name or number as key), how many of the actions
	// sent were applied.
	//------------------------------------------------------------------------
	public void RemoveTop( Dictionary<string, object> countDic )
	{
		if( countDic == null )
			return;

		foreach( KeyValuePair<string, object> kv in countDic )
		{
			ActionType eType;
			// Keys that name no ActionType are skipped.
			if( !lwParseTools.TryParseEnum<ActionType>( kv.Key, out eType ) )
				continue;
			RemovePending( eType, lwDicTools.GetValueInt32( countDic, kv.Key, 0 ) );
		}
	}

	//------------------------------------------------------------------------
	// { "ItemAdd": [item], "ItemRemove": [item], "CardUpdate": [{nCardId, sCardData}] }
	//------------------------------------------------------------------------
	public object ToDictionary( bool bFull )
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		// All three keys are added even when their list is empty.
		for( int t = (int)ActionType.ItemAdd; t <= (int)ActionType.CardUpdate; ++t )
			dic.Add( ( (ActionType)t ).ToString(), new List<object>() );

		for( int i = 0; i < m_actions.Count; ++i )
			( (List<object>)dic[ m_actions[i].eType.ToString() ] ).Add( m_actions[i].ToDictionary( bFull ) );

		return dic;
	}

	//------------------------------------------------------------------------
	public string Serialize()
	{
		List<string> list = new List<string>();
		for( int i = 0; i < m_actions.Count; ++i )
			list.Add( m_actions[i].Serialize() );
		return lwJSON.Serialize( list );
	}

	//------------------------------------------------------------------------
	public void Deserialize( string sData )
	{
		// Clearing first means empty or non-list input leaves an empty queue instead of the old
		// entries.
		m_actions.Clear();
		if( string.IsNullOrEmpty( sData ) )
			return;

		List<object> list = lwJSON.Deserialize( sData ) as List<object>;
		if( list == null )
			return;

		for( int i = 0; i < list.Count; ++i )
		{
			// Null entries and entries that fail to parse are dropped; the rest reload in their
			// saved order.
			OfflineAction action = list[i] != null ? OfflineAction.Deserialize( list[i].ToString() ) : null;
			if( action != null )
				m_actions.Add( action );
		}
	}
}
