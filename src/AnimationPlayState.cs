using UnityEngine;

// This script can be used with an Animator that uses a float as parameter
//  to playback different states (int values 1...numLastState)
public class AnimationPlayState : MonoBehaviour
{
    public Animator m_animator = null;
    public string[] m_sAnimArray = null;
    public float m_fNumAnim = 0.0f;
    private float m_fOldNumAnim = 0.0f;

    private void Play(string sAnim)
    {
        if (m_animator != null)
            m_animator.Play(sAnim);
    }

	private void PlayBricksSound()
	{
		if (m_animator.isInitialized)
			GameSingleton.instance.sound.PlayBricksSound();
    }

    /// <summary>
    /// Runs after the Animator writes its properties and reacts only when the value changes. Values
    /// below 1 play nothing but are still stored.
    /// </summary>
    private void OnDidApplyAnimationProperties()
	{
		if (m_fNumAnim != m_fOldNumAnim)
        {
			if( m_fNumAnim >= 1.0f )
			{
				// Play animation state specified by the animation parameter
				int nStateIdx = Mathf.FloorToInt(m_fNumAnim) - 1;
				if (m_sAnimArray != null && nStateIdx >= 0 && nStateIdx < m_sAnimArray.Length)
				{
					Play(m_sAnimArray[nStateIdx]);
				}
			}

			m_fOldNumAnim = m_fNumAnim;
		}
	}

	/// <summary>
	/// Clearing the last value lets the same state play again when the object is re-enabled.
	/// </summary>
	private void OnDisable()
	{
        m_fOldNumAnim = 0.0f;
	}
}
