/*
 * Holds a serialized Image and swaps its sprite, doing nothing when no Image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileController : MonoBehaviour
{
    [SerializeField]
    private Image m_image;

    public void SetSprite(Sprite sprite)
    {
        if (m_image != null)
        {
            m_image.sprite = sprite;
        }
    }
}
