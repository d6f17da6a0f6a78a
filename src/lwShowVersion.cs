using UnityEngine;

//----------------------------------------------------------------------------
// lwShowVersion
// Debug overlay: the application version (lwVersion) shown in m_rectGui with
// m_skin.
//----------------------------------------------------------------------------
public class lwShowVersion : MonoBehaviour
{
	public GUISkin m_skin = null;
	public Rect m_rectGui = new Rect( 5f, 5f, 300f, 40f );

	void OnGUI()
	{
		if( m_skin != null )
		{
			GUI.skin = m_skin;
		}
		GUI.Label( m_rectGui, "v" + lwVersion.GetVersionNumber(), GUI.skin.box );
	}
}
