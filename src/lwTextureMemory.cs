/*
 * Update rebuilds two cached strings from every loaded Texture once per real-time second, and
 * OnGUI only draws them, so the scan never runs per GUI event.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

//----------------------------------------------------------------------------
// lwTextureMemory
// Debug overlay: the loaded textures with their size and an estimate of their
// memory (4 bytes per pixel), largest first, in m_rectTextGui; the total in
// m_rectButtonGui. The list is measured again every REFRESH_INTERVAL seconds.
//----------------------------------------------------------------------------
public class lwTextureMemory : MonoBehaviour
{
	private const float REFRESH_INTERVAL = 1f;

	public GUISkin m_skin = null;
	public Rect m_rectTextGui = new Rect( 0f, 0f, 400f, 400f );
	public Rect m_rectButtonGui = new Rect( 0f, 400f, 400f, 40f );

	private string m_sList = string.Empty;
	private string m_sTotal = string.Empty;
	/// <summary>
	/// Starting below zero makes the first Update measure at once.
	/// </summary>
	private float m_fNextRefresh = -1f;

	//------------------------------------------------
	void Update()
	{
		// realtimeSinceStartup ignores Time.timeScale, so the list keeps refreshing while the game
		// is paused.
		if( Time.realtimeSinceStartup >= m_fNextRefresh )
		{
			Measure();
			m_fNextRefresh = Time.realtimeSinceStartup + REFRESH_INTERVAL;
		}
	}

	private void Measure()
	{
		Texture[] textures = FindObjectsOfType<Texture>();
		List<KeyValuePair<long, string>> entries = new List<KeyValuePair<long, string>>( textures.Length );
		long nTotalBytes = 0;
		for( int i = 0; i < textures.Length; ++i )
		{
			Texture texture = textures[i];
			// The long cast comes before the multiplication so large sizes cannot overflow int; a
			// 1024x512 texture gives 2,097,152 bytes, listed as 2048 KB.
			long nBytes = (long)texture.width * texture.height * 4;
			nTotalBytes += nBytes;
			entries.Add( new KeyValuePair<long, string>( nBytes, texture.name + " " + texture.width + "x" + texture.height + " " + ( nBytes / 1024 ) + " KB" ) );
		}
		// Comparing b to a sorts by bytes descending, largest texture first.
		entries.Sort( ( a, b ) => b.Key.CompareTo( a.Key ) );

		StringBuilder builder = new StringBuilder();
		for( int i = 0; i < entries.Count; ++i )
		{
			builder.AppendLine( entries[i].Value );
		}
		m_sList = builder.ToString();
		// Integer division truncates, so a total under 1 MB reads 0 MB.
		m_sTotal = textures.Length + " textures, " + ( nTotalBytes / ( 1024 * 1024 ) ) + " MB";
	}

	void OnGUI()
	{
		if( m_skin != null )
		{
			GUI.skin = m_skin;
		}
		GUI.Label( m_rectTextGui, m_sList, GUI.skin.box );
		GUI.Label( m_rectButtonGui, m_sTotal, GUI.skin.box );
	}
}
