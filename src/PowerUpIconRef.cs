/*
 * Exposes a serialized icon Image to other code through a read-only property.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpIconRef : MonoBehaviour
{
	[SerializeField] private Image m_imgIcon;

	public Image imgIcon
	{
		get
		{
			return m_imgIcon;
		}
	}
}
