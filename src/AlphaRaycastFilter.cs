/*
 * Accepts a UI raycast only where the image's sprite texture has non-zero alpha at the touched
 * point, so clicks on transparent pixels are rejected.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
    private RectTransform rectTransform;
    private Image image;

    void Awake()
    {
        rectTransform = transform as RectTransform;
        image = GetComponent<Image>();
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector2 localPositionOfTouch;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out localPositionOfTouch);

        Rect pixelUvRect = rectTransform.rect;
        // Moves the origin to the rect's bottom-left corner, then divides by width and height to
        // get 0..1 coordinates; e.g. the centre of a 200x100 rect gives (0.5, 0.5).
        Vector2 normalizedPositionOfTouch = localPositionOfTouch - pixelUvRect.min;
        normalizedPositionOfTouch.x /= rectTransform.rect.width;
        normalizedPositionOfTouch.y /= rectTransform.rect.height;

        Texture2D texture = image.sprite.texture;
        Color pixel = texture.GetPixel((int)(normalizedPositionOfTouch.x * texture.width), (int)(normalizedPositionOfTouch.y * texture.height));

        return pixel.a > 0;
    }
}
