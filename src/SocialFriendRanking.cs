using System.Collections.Generic;
using UnityEngine;
using TMPro;

//----------------------------------------------------------------------------
// SocialFriendRanking
// Friends' ranking on a level, shown on the win / lose menus: entries are sorted by score, the
// best one goes under the first parent, the others under the second. A line is the "Social" asset
// array's element 1, with its rank, name and score texts in that order and a profile picture.
//----------------------------------------------------------------------------
public class SocialFriendRanking
{
	private const int LINE_PREFAB_INDEX = 1;

	private class Entry
	{
		public SocialManager.Friend		friend;
		public int						nScore;
	}

	private List<Entry>			m_entries		= new List<Entry>();
	private List<GameObject>	m_goItems		= new List<GameObject>();

	//------------------------------------------------
	public void Add( SocialManager.Friend friend, int nScore )
	{
		Entry entry = new Entry();
		entry.friend = friend;
		entry.nScore = nScore;
		m_entries.Add( entry );
	}

	//------------------------------------------------
	// Ranking of the level just played. Friends' scores come from no service here, so it holds the
	// player with the score of this game.
	public void RequestLevel( string sLevelName, RectTransform rtFirst, RectTransform rtOthers )
	{
		GameSingleton game = GameSingleton.instance;
		DestroyItems();
		m_entries.Clear();
		Add( game.social.meAsFriend, game.stats.nScore );
		ShowItems( rtFirst, rtOthers );
	}

	//------------------------------------------------
	public void ShowItems( RectTransform rtFirst, RectTransform rtOthers )
	{
		DestroyItems();

		// Best score first; equal scores keep their order of arrival
		List<Entry> sorted = new List<Entry>( m_entries );
		for( int i = 1; i < sorted.Count; ++i )
		{
			Entry entry = sorted[i];
			int j = i - 1;
			while( j >= 0 && sorted[j].nScore < entry.nScore )
			{
				sorted[j + 1] = sorted[j];
				--j;
			}
			sorted[j + 1] = entry;
		}

		GameObject goPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>( "Social", LINE_PREFAB_INDEX );
		for( int i = 0; i < sorted.Count; ++i )
		{
			GameObject go = Object.Instantiate( goPrefab );
			go.transform.SetParent( i == 0 ? rtFirst : rtOthers, false );
			go.transform.localScale = Vector3.one;

			TextMeshProUGUI[] texts = go.GetComponentsInChildren<TextMeshProUGUI>( true );
			string[] sValues = { ( i + 1 ).ToString(), sorted[i].friend != null ? sorted[i].friend.sName : string.Empty, sorted[i].nScore.ToString() };
			for( int t = 0; t < texts.Length && t < sValues.Length; ++t )
				texts[t].text = sValues[t];

			ProfilePictureLoader picture = go.GetComponentInChildren<ProfilePictureLoader>( true );
			if( picture != null )
				picture.friend = sorted[i].friend;

			m_goItems.Add( go );
		}
	}

	//------------------------------------------------
	public void DestroyItems()
	{
		for( int i = 0; i < m_goItems.Count; ++i )
		{
			if( m_goItems[i] != null )
				Object.Destroy( m_goItems[i] );
		}
		m_goItems.Clear();
	}
}
