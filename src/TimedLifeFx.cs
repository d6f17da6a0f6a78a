/*
 * Each frame, crops a tiled, scrolling raw image to the filled part of a slider. The image's right
 * edge follows the slider value, the UV width keeps each tile at m_fImageSize, and the UV x offset
 * grows with time.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimedLifeFx : MonoBehaviour 
{
    public float    m_fImageSize = 64f;
    public Slider   m_slider;
    public RawImage m_rawImage;

    float   m_fSizeX;
    Vector2 m_v2OffsetMax;
    Rect    m_uvRect;
    float   m_fUvOffsetX;

    //--------------------------------------------------
    void Awake()
    {
        m_fSizeX = m_slider.GetComponent<RectTransform>().sizeDelta.x;
        m_v2OffsetMax = m_rawImage.rectTransform.offsetMax;
        m_uvRect = new Rect( 0, 0, m_fSizeX / m_fImageSize, 1 );        
    }
        
    //--------------------------------------------------
    void Update()
    {
        float   fPCent=m_slider.value;
        // With a width of 256, an image size of 64 and a slider value of 0.5: the offset is -128,
        // the visible width 128 and the UV width 2, which shows two tiles.
        float   fOffSetX = -m_fSizeX * (1f - fPCent);
        float   fSizeX = m_fSizeX + fOffSetX;

        m_rawImage.rectTransform.offsetMax = new Vector2( fOffSetX, m_v2OffsetMax.y );
        m_uvRect.x = m_fUvOffsetX;
        m_uvRect.width = fSizeX / m_fImageSize;
        m_rawImage.uvRect = m_uvRect;
        // Adds the frame time to the UV x offset, so it grows by one texture width per second.
        m_fUvOffsetX += Time.deltaTime;
    }
}
