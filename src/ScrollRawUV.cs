/*
 * Scrolls a RawImage's texture each frame by moving the UV rect origin at m_v2Speed per second,
 * keeping the UV size at one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRawUV : MonoBehaviour
{
	public RawImage m_rawImg;
	public Vector2 m_v2Speed = Vector2.zero;

	Vector2 m_v2Position = Vector2.zero;

	void Awake()
	{
	}

	void Update() {
		m_v2Position += m_v2Speed * Time.deltaTime;
		m_rawImg.uvRect = new Rect(m_v2Position, Vector2.one);
	}

}
