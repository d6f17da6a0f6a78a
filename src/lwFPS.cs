using UnityEngine;

//----------------------------------------------------------------------------
// lwFPS
// Debug overlay: frames per second, measured over half-second windows of real
// time, shown in m_rectGui with m_skin.
//----------------------------------------------------------------------------
public class lwFPS : MonoBehaviour
{
	private const float UPDATE_INTERVAL = 0.5f;

	public GUISkin m_skin = null;
	public Rect m_rectGui = new Rect( 5f, 5f, 200f, 40f );

	private int m_nFrameCount = 0;
	private float m_fWindowStart = -1f;
	private string m_sText = "FPS: -";

	//------------------------------------------------
	void Update()
	{
		float fNow = Time.realtimeSinceStartup;
		if( m_fWindowStart < 0f )
		{
			m_fWindowStart = fNow;
		}
		++m_nFrameCount;

		float fElapsed = fNow - m_fWindowStart;
		if( fElapsed >= UPDATE_INTERVAL )
		{
			m_sText = "FPS: " + ( m_nFrameCount / fElapsed ).ToString( "0.0" );
			m_nFrameCount = 0;
			m_fWindowStart = fNow;
		}
	}

	void OnGUI()
	{
		if( m_skin != null )
		{
			GUI.skin = m_skin;
		}
		GUI.Label( m_rectGui, m_sText, GUI.skin.box );
	}
}
