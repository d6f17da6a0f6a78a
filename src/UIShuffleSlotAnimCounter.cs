/*
 * Counts slot animation events, passing the running count to the callback given to Init, and
 * records when a slot reports ready. Init resets both the count and the ready flag.
 */
using UnityEngine;




public class UIShuffleSlotAnimCounter : MonoBehaviour
{

	public delegate void OnSlotAnimationDelegate( int nAnimationCount );
	
	
	private int m_nDisplayedSlotCount;
	private OnSlotAnimationDelegate m_callback;
	bool m_bIsReady;

	public bool bIsReady { get { return m_bIsReady; } }
	

	public void Init(OnSlotAnimationDelegate cbk)
	{
		m_nDisplayedSlotCount = 0;
		m_callback = cbk;
		m_bIsReady = false;
	}

	public void OnSlotAnimation()
	{
		m_nDisplayedSlotCount++;
		if (m_callback != null)
		{
			m_callback(m_nDisplayedSlotCount);
		}		
	}

	public void OnSlotReady()
	{
		m_bIsReady = true;
	}

}
