/*
 * Draws an immediate-mode box label showing a compatibility level, using m_skin when one is set;
 * for example, SetInfo(7) shows "COMPAT_07".
 */
using UnityEngine;

public class ShwoCompatInfo : MonoBehaviour
{
	public GUISkin m_skin;
	string m_sInfo;
	public Rect m_rectGui = new Rect( 5.0f , Screen.height - 45 , 200.0f , 40.0f );

	public void SetInfo(int nNumLevel) {
		m_sInfo = "COMPAT_" + nNumLevel.ToString("00");
	}

	void OnGUI() {
		if ( m_skin != null ) {
			GUI.skin = m_skin;
		}
		GUI.Label( m_rectGui , m_sInfo , GUI.skin.box );
	}
}
