using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/**
 * @file AnimatedSprites.cs
 * @brief Uses and manages frame by frame animation based on a sprites array
*/

/**
 * @class AnimatedSprites
 * @brief Main class for frame by frame animation of sprites in a UI.Image
*/
public class AnimatedSprites : MonoBehaviour
{
    /**
     * @class Frame
     * @brief Defined a frame with its sprite and its size
     * @detail The size can be keeped, used from the sprite or defined
    */
    [System.Serializable]
    public class Frame
    {
        public Sprite sprite;
        public enum SizeType
        {
            KEEP,
            NATIVE,
            DEFINED,

            Count
        }
        public SizeType sizeType;                              ///< Specified the size as not defind, defined by the sprite or a custom size
        public Vector2 v2CustomSize = Vector2.zero;            ///< Size of the frame if specified
    }

    public delegate void OnAnimEvent(AnimatedSprites spr);

    ///@cond UNITY_DOCUMENTATION
    public Image m_image;                                      ///< UI.image to display the frame
    public Frame[] m_frames;                                           ///< Array of frames for the animation

    public bool m_bLoop;                                    ///< Should we loop or not the animation
    public float m_fSpeed = 1f;                             ///< Animation speed
    public int m_nFrameBySecond = 10;

    private float m_fDuration;                              ///< Duration of the animation
    private int m_nFrameCount;                              ///< Number of frame
    private int m_nCurrentFrame;                            ///< Index of the current frame
    private bool m_bIsPlaying;                                ///< Check if the animation is running

    private OnAnimEvent m_endAnimEvent;

    private Coroutine m_playRoutine;

    public bool         m_bLaunchAtStart    = true;
    ///@endcond

    /**
     * @fn Play()
     * @brief Launch the playing of the animation, defining a delegate if we need one
     */
    public void Play(OnAnimEvent dlg = null)
    {
        m_endAnimEvent = dlg;
        if (m_bIsPlaying == false)
        {
            m_playRoutine = StartCoroutine(PlayRoutine());
        }
    }

    /**
     * @fn SetDuration()
     * @brief Setup the duration of the animation
     */
    public void SetDuration(float fDuration)
    {
        m_fDuration = fDuration;
    }

    /**
     * @fn PlayRoutine()
     * @brief Calculate the closest frame for the duration requested and display it 
     */
    IEnumerator PlayRoutine()
    {
        m_bIsPlaying = true;

        float fTime = Time.time;
        // Starting at -1 makes ApplyFrame treat frame 0 as a change and draw it.
        m_nCurrentFrame = -1;

        do
        {
            while (Time.time - fTime < m_fDuration)
            {
                float fRatio = (Time.time - fTime) / m_fDuration;
                // Rounding can reach m_nFrameCount near the end of the duration, so the index is
                // clamped to the last frame.
                int nNumFrame = Mathf.Min(Mathf.RoundToInt(fRatio * m_nFrameCount), m_nFrameCount - 1);

                ApplyFrame(nNumFrame);

                yield return null;
            }

            // An extra frame lets the last sprite show before the loop restarts or the end
            // callback runs.
            yield return null;

            // The clock restarts per loop, so each cycle again takes m_fDuration.
            fTime = Time.time;

        } while (m_bLoop);

        // Reached only when m_bLoop is false, so looping animations never raise the end event.
        if (m_endAnimEvent != null)
        {
            m_endAnimEvent(this);
        }

        m_bIsPlaying = false;
    }

    /**
     * @fn ApplyFrame()
     * @brief Display the desired frame, checking for size of the frame
     */
    private void ApplyFrame(int nNumFrame)
    {
        if (nNumFrame != m_nCurrentFrame)
        {
            m_nCurrentFrame = nNumFrame;

            // Out-of-range indices clear the sprite instead of throwing.
            if (nNumFrame >= 0 && (nNumFrame < m_nFrameCount))
            {
                Frame currentFrame = m_frames[nNumFrame];
                m_image.sprite = currentFrame.sprite;

                switch (currentFrame.sizeType)
                {
                    case Frame.SizeType.KEEP:
                        break;
                    case Frame.SizeType.NATIVE:
                        m_image.SetNativeSize();
                        break;
                    case Frame.SizeType.DEFINED:
                        m_image.rectTransform.sizeDelta = currentFrame.v2CustomSize;
                        break;
                }
            }
            else
            {
                m_image.sprite = null;
            }
        }
    }

    /**
     * @fn Awake()
     * @brief Calculate the duration of the animation
     */
    private void Awake()
    {
        m_nFrameCount = m_frames.Length;
        // Duration is frames divided by rate: 20 frames at 10 per second last 2 seconds. A rate of
        // zero gives an infinite duration.
        m_fDuration = m_nFrameCount / (float)m_nFrameBySecond;
    }

    /**
     * @fn OnEnable()
     * @brief if m_bLaunchAtStart, launch the animation
     */
    private void OnEnable()
    {
        if (m_bLaunchAtStart)
        {
            Play();
        }
    }

    /**
     * @fn OnDisable()
     * @brief if the animation is still playing, stop it to disable
     */
    private void OnDisable()
    {
        if (m_bIsPlaying)
        {
            if (m_playRoutine != null)
            {
                StopCoroutine(m_playRoutine);
            }

            // Cleared here because a stopped coroutine never reaches its own reset, and Play would
            // otherwise refuse to start.
            m_bIsPlaying = false;
        }
    }

    private void OnDestroy()
    {
        
    }
}
