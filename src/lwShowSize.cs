using UnityEngine;

//----------------------------------------------------------------------------
// lwShowSize
// Debug overlay: the screen size in pixels.
//----------------------------------------------------------------------------
public class lwShowSize : MonoBehaviour
{
	public Rect m_rectGui = new Rect( 5f, 50f, 200f, 40f );

	void OnGUI()
	{
		GUI.Label( m_rectGui, Screen.width + " x " + Screen.height, GUI.skin.box );
	}
}
