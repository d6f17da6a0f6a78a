/*
 * Each frame the animatable float is truncated to an index and, when that index changes and falls
 * inside the array, its text id goes to the localized text.
 */
using UnityEngine;

public class AnimationChangeTextId : MonoBehaviour
{
	[SerializeField] private lwLocalizedTextMP m_textTranslation = null;
    [SerializeField] private string[] m_sTextIdArray = null;

	public float value = 0.0f;
	/// <summary>
	/// -1 ensures the first in-range index always applies its text id.
	/// </summary>
	private int m_nNumTextIdIdx = -1;

	private void Update()
	{
		if (m_textTranslation != null)
		{
			int idx = (int)value;
			if( idx != m_nNumTextIdIdx && idx >= 0 && idx < m_sTextIdArray.Length )
			{
				m_textTranslation.SetTextId(m_sTextIdArray[idx]);
				m_nNumTextIdIdx = idx;
			}
		}
	}
}
