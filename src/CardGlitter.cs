/*
 * Only holds inspector references to an effect image and a trail image.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CardGlitter : MonoBehaviour
{
	[SerializeField] public Image m_imgFx = null;
	[SerializeField] public Image m_imgTrail = null;
}
