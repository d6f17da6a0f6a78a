/*
 * Moves and colours a UI particle effect, and starts or stops emission only when its playing state
 * actually changes.
 */
using UnityEngine;

public class DrawEffect : MonoBehaviour
{
	private RectTransform		m_rectTr;
	private ParticleSystem		m_particles;

	public void SetPosition(Vector2 v2Pos)
	{
		m_rectTr.anchoredPosition = v2Pos;
	}

	public void SetColor(Color color)
	{
		m_particles.startColor = color;
	}

	public void SetVisible(bool bVisible)
	{
		if (bVisible)
		{
			// Play is called only from the stopped state, so repeated visible calls do not restart
			// a system that is already playing.
			if (m_particles.isStopped)
			{
				m_particles.Play();
			}
		}
		else{
			if (m_particles.isPlaying)
			{
				m_particles.Stop();
			}
		}
	}

	private void Awake()
	{
		m_rectTr = GetComponent<RectTransform>();
		m_particles = GetComponent<ParticleSystem>();
	}
}
