/*
 * Drives the full-screen transition shown between menus and between the menu and the game: Close
 * covers the screen and Open reveals the next one, each starting a coroutine for the chosen
 * animation (a fade with a loading bar, a tiled wipe, a screenshot swipe, or fade-out then
 * fade-in). Close stores the animation type in m_eAnimType and Open reuses it, so calls are meant
 * to come in Close-then-Open pairs. Shared flags such as m_bIsFading and m_bIsSwiping let a newly
 * started routine wait for, or cut short, one still running, while m_state rejects a repeated
 * Close or Open. Listeners get START and END events at each phase, and Awake begins in the INTRO
 * state with a fake loading bar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CurtainsTransition : MonoBehaviour {

    [UnityEngine.Header("Fade")]
    public float m_fFadeTransitionTime = 0.25f;

    /// <summary>
    /// Scale of each screenshot render texture against the screen size, and also the upper limit
    /// the loading bar fill reaches while the screen stays covered.
    /// </summary>
    const float CURTAINS_SCREENSHOT_RATIO = 0.8f;
    /// <summary>
    /// White with zero alpha, used to hide loading images while keeping their tint white.
    /// </summary>
    Color m_colTransparent = new Color(1f, 1f, 1f, 0f);
    Color m_colVisible = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Per-tile data for the wipe grid: when the tile starts relative to the others, its Animator,
    /// and which trigger it last got.
    /// </summary>
    class WipeData
    {
        public enum State
        {
            /// <summary>
            /// Hidden is the zero value, so a new WipeData starts hidden and the first closing wipe
            /// triggers every tile.
            /// </summary>
            Hidden,
            Idle
        }
        /// <summary>
        /// The member names are passed to Animator.SetTrigger through ToString, so the tile
        /// prefab's Animator needs trigger parameters with exactly these names.
        /// </summary>
        public enum Trigger
        {
            TransitionIn,
            TransitionOut
        }

        /// <summary>
        /// Normalised start time, roughly 0 to 1, scaled by fDelayMax in WipeObjectsRoutine.
        /// </summary>
        public float m_fDelay;
        public Animator m_anim;
        public State m_eState;
    }

    public enum AnimEvent
    {
        START_OPEN,
        END_OPEN,
        START_CLOSE,
        END_CLOSE,
        /// <summary>
        /// Raised only by the fade-in branch of FadeOutThenFadeIn, after the menu has faded in and
        /// before END_OPEN.
        /// </summary>
        END_OPEN_ANIMATION,
        Count
    }

    public enum AnimState
    {
        OPEN,
        CLOSE,
        IDLE,
        INTRO,
        FADE_IN,
        FADE_OUT,

        Count
    }

    public enum TargetScene
    {
        Menu,
        Game,
        Count
    }

    /// <summary>
    /// Set through PrepareSwipe; it is also the fade-out length used by FadeOutThenFadeIn.
    /// </summary>
    float m_fSwipeDelay = 0.5f;

    #region Common
    /// <summary>
    /// Close uses Swipe as its default type, but Open replaces Swipe with Wipe when the target is
    /// the game.
    /// </summary>
    public const AnimType defaultAnimType = AnimType.Swipe;
    public enum AnimType
    {
        Wipe,
        Capture,
        Fade,
        Swipe,
        FadeOutThenFadeIn,
        Count
    };
    public enum CaptureState
    {
        Start,
        Captured,
        Count
    };
    public CanvasGroup m_canvasGroup = null;
    public GameObject m_goVisibleRoot = null;

    public CanvasScaler m_canvasScaler = null;


    [Header("Splash")]
    public GameObject m_goSplashScreen = null;
    public CanvasGroup m_cgFadeToGame;
    public CanvasGroup m_cgFadeToMenu;


    [UnityEngine.Header("Wipe")]
    // Wipe animations
    public GameObject m_goWipePrefab = null;


    [UnityEngine.Header("Swipe")]
    public RawImage m_imgScreenshotNextScreen = null;
    public RawImage m_imgScreenshotPreviousScreen = null;
    /// <summary>
    /// Snapshot of the screen taken when a swipe closes; it is released and set to null when the
    /// swipe opens, so each close creates a new one.
    /// </summary>
    RenderTexture m_rtScreenshotPreviousScreen = null;
    RenderTexture m_rtScreenshotPreviousScreenNoBkg = null;
    RenderTexture m_rtScreenshotNextScreen = null;
    public AnimationCurve m_SwipeAnimation = null;
    public AnimationCurve m_SwipeFade = null;

    /// <summary>
    /// Read by the swipe opening: true slides the new screen in from the right, false from the
    /// left.
    /// </summary>
    bool m_bSwipeDirectionIsRight = false;
    /// <summary>
    /// When true, the opening swipe moves a rendered snapshot of the new menu instead of the live
    /// menu.
    /// </summary>
    bool m_bScreenshotNextScreen = false;
    public Color m_colSwipeFadeColor = Color.gray;
    public Material m_matOpaque = null;
    public Material m_matNormal = null;


    [UnityEngine.Header("Fade Out & Fade In")]
    [SerializeField]
    AnimationCurve m_fadeOutCurve;
    [SerializeField]
    AnimationCurve m_fadeInCurve;

    [UnityEngine.Header("Loading")]
    #region Loading
    public Image m_imgLoadingFill = null;
    public Image m_imgLoadingBackground = null;
    public Transform m_loadingTextObject = null;
    #endregion

    [UnityEngine.Header("Rendering")]
    #region Rendering
    public Canvas m_canvas = null;
    #endregion
    #endregion

    #region Split

    /// <summary>
    /// Count is the "no state yet" value; Awake sets INTRO, and later only OPEN or CLOSE are set.
    /// </summary>
    AnimState m_state = AnimState.Count;
    /// <summary>
    /// Written by every accepted Close and read by the next Open, which links the two calls of one
    /// transition.
    /// </summary>
    AnimType m_eAnimType = AnimType.Fade;

    /// <summary>
    /// Count means no capture is pending; StartScreenCapture sets Start and OnPostRender moves it
    /// to Captured.
    /// </summary>
    CaptureState m_eCaptureState = CaptureState.Count;
    bool m_bShowHeader = true;
    /// <summary>
    /// True until the first opening fade ends; while true, fades keep the loading images white and
    /// use the splash fill range.
    /// </summary>
    bool m_bIsSplashScreen = true;
    bool m_bIsEnabled = true;
    OnCurtainsEvent m_onCurtainsEventCbk = null;

    /// <summary>
    /// Handle of the running transition coroutine, so a later Open or Close can stop it; each
    /// routine sets it back to null when it finishes.
    /// </summary>
    Coroutine m_routine = null;

    Texture2D m_texCapture = null;

    WipeData[] m_wipeDataArray = null;

    bool m_bIsFakeLoading = false;
    /// <summary>
    /// Set when a closing fade has covered the screen; the covered-screen loop runs until a new
    /// FadeRoutine clears it.
    /// </summary>
    bool m_bIsWaitingToClose = false;
    bool m_bIsSwiping = false;
    bool m_bIsFading = false;
    /// <summary>
    /// Set by a swipe that has to wait for a running swipe; the running opening swipe sees it and
    /// skips the rest of its slide.
    /// </summary>
    bool m_bIsInterrupted = false;

    // Fade out then fade in
    private CanvasGroup m_canvasGroupToDelete = null;
    #endregion

    GameSingleton m_pGame = null;

    public bool isFakeLoading { get { return m_bIsFakeLoading; } }

    /// <summary>
    /// True only after an opening transition has set OPEN; INTRO and CLOSE both count as not open.
    /// </summary>
    public bool isOpened { get { return m_state == AnimState.OPEN; } }

    public AnimType eAnimType { get { return m_eAnimType; } }

    public CaptureState eCaptureState { get { return m_eCaptureState; } }

    public Texture2D texCapture { get { return m_texCapture; } }

    /// <summary>
    /// Shows or hides the whole curtain and the loading text together; routines hide it when an
    /// opening ends.
    /// </summary>
    public void SetVisible(bool bVisible)
    {
        m_goVisibleRoot.SetActive(bVisible);
        m_loadingTextObject.gameObject.SetActive(bVisible);
    }

    /// <summary>
    /// While disabled, Open and Close skip every animation and call their action straight away.
    /// </summary>
    public void SetEnable(bool bIsEnabled)
    {
        m_bIsEnabled = bIsEnabled;
    }

    #region Manage splash screen
    /**
     * Make the splash screen image fade and remove it from the scene
     **/
    public void RemoveSplashScreen(float fDuration, float fDelay = 0f)
    {
        // Once the splash fade ends, DestroySplashScreen runs as the callback and removes the
        // object.
        if (m_goSplashScreen != null)
        {
            Image imgSplash = m_goSplashScreen.GetComponent<Image>();

            StartCoroutine(SelreniaTools.FadeImageRoutine(imgSplash, fDuration, fDelay, 1f, 0f, DestroySplashScreen));
        }
    }

    public void DestroySplashScreen()
    {
        if (m_goSplashScreen != null)
        {
            Destroy(m_goSplashScreen);
            m_goSplashScreen = null;
        }
    }
    #endregion
    /// <summary>
    /// The capture happens in the next OnPostRender call, not here; poll eCaptureState for
    /// Captured.
    /// </summary>
    public void StartScreenCapture()
    {
        m_eCaptureState = CaptureState.Start;
    }

    public void StopScreenCapture()
    {
        m_eCaptureState = CaptureState.Count;
    }

    /// <summary>
    /// Plays the opening for the type the last Close chose; fDelay postpones the start, and action
    /// runs once the screen is revealed.
    /// </summary>
    public void Open(TargetScene eTarget, float fDelay = 0, System.Action action = null)
    {
        // This writes m_eAnimType itself, so the Wipe swap remains in force for later Close and
        // Open pairs until Close sets a new type.
        if (m_eAnimType == AnimType.Swipe && eTarget == TargetScene.Game)
        {
            m_eAnimType = AnimType.Wipe;
        }
        AnimType eType = m_eAnimType;

        // Already open or disabled means nothing is covering the screen, so the call is rejected.
        bool bOpenAnimationPossible = m_bIsEnabled && (m_state != AnimState.OPEN);
        if (bOpenAnimationPossible)
        {
            SetVisible(true);

            // Only a swipe stops the running routine here; a fade Open leaves the closing fade
            // running, clears m_bIsWaitingToClose at its start and waits on m_bIsFading, which
            // ends the closing routine's covered-screen loop.
            if (m_routine != null && eType == AnimType.Swipe)
            {
                StopCoroutine(m_routine);
            }
            switch (eType)
            {
                case AnimType.Fade:
                    m_routine = StartCoroutine(FadeRoutine(eTarget, m_bIsSplashScreen, false, action, fDelay));
                    break;
                case AnimType.Wipe:
                    m_routine = StartCoroutine(WipeRoutine(false, action, fDelay));
                    break;
                case AnimType.Swipe:
                    m_routine = StartCoroutine(SwipeRoutine(false, action, fDelay));
                    break;
                case AnimType.FadeOutThenFadeIn:
                    m_routine = StartCoroutine(FadeOutThenFadeIn(false, action, fDelay));
                    break;
            }
        }
        else
        {
            // On rejection the curtain is hidden and the action is still called, so callers that
            // chain work on it carry on.
            Debug.Log("Open rejected " + eType + " m_state " + m_state);
            SetVisible(false);
            if (action != null)
            {
                action.Invoke();
            }
        }
    }

    /// <summary>
    /// Covers the screen with eType, forced to Fade while still in the INTRO state, and records the
    /// type for the next Open; action runs once the screen is covered.
    /// </summary>
    public void Close(TargetScene eTarget, System.Action action = null, bool bShowLoading = false, float fDelay = 0f, AnimType eType = AnimType.Swipe)
    {
        bool bCloseTransitionPossible = m_bIsEnabled && (m_state != AnimState.CLOSE);
        if (bCloseTransitionPossible)
        {
            if (m_state == AnimState.INTRO)
            {
                eType = AnimType.Fade;
            }
            m_eAnimType = eType;

            // Swipes are not stopped because SwipeRoutine waits for, or interrupts, a running
            // swipe on its own.
            if (m_routine != null && eType != AnimType.Swipe)
            {
                StopCoroutine(m_routine);
            }
            SetVisible(true);
            switch (eType)
            {
                case AnimType.Fade:
                    m_routine = StartCoroutine(FadeRoutine(eTarget, bShowLoading, true, action, fDelay));
                    break;
                case AnimType.Wipe:
                    m_routine = StartCoroutine(WipeRoutine(true, action, fDelay));
                    break;
                case AnimType.Swipe:
                    m_routine = StartCoroutine(SwipeRoutine(true, action, fDelay));
                    break;
                case AnimType.FadeOutThenFadeIn:
                    m_routine = StartCoroutine(FadeOutThenFadeIn(true, action, fDelay));
                    break;
            }
        }
        else
        {
            // Close rejected
            Debug.Log("Close rejected " + eType + " m_state " + m_state);
            SetVisible(false);
            if (action != null)
            {
                action.Invoke();
            }
        }
    }

    #region Fade animation

    /// <summary>
    /// Closing (bShow true) fades the target scene's canvas group and the loading bar in and then
    /// loops until the next Open; opening fades them out and ends the loading bar. Open passes
    /// m_bIsSplashScreen as bShowLoading, so the loading bar is shown while opening only in the
    /// splash case.
    /// </summary>
    IEnumerator FadeRoutine(TargetScene eTarget, bool bShowLoading /* For close only. True to show Loading (Splash, End Game and Ingame to Menu) else not (Intro, Menu to Game)*/,
                            bool bShow, System.Action action = null, float fDelay = 0)
    {
        m_bIsWaitingToClose = false;

        // Waits for a fade that is still running, such as a closing fade in its covered-screen
        // loop, which ends because m_bIsWaitingToClose was just cleared.
        while (m_bIsFading)
        {
            yield return null;
        }

        m_bIsFading = true;

        ChangeState(bShow ? AnimState.CLOSE : AnimState.OPEN);

        if (bShow)
        {
            EnableInputs(false);
        }

        // If not splash screen: update location of loading
        if (!m_bIsSplashScreen)
        {
            // With loading shown the canvas goes on top of everything (Overlay, order 1000);
            // without it, it goes behind, on Footer at order -1.
            if (bShowLoading)
            {
                m_canvas.sortingLayerName = "Overlay";
                m_canvas.sortingOrder = 1000;
            }
            else
            {
                m_canvas.sortingLayerName = "Footer";
                m_canvas.sortingOrder = -1;
            }
        }

        // Raised only after the state and canvas setup, so a fade started during the delay can
        // still stop this one's later loop.
        m_bIsWaitingToClose = bShow;

        if (fDelay > 0)
        {
            yield return new WaitForSeconds(fDelay);
        }

        TriggerCurtainEvent(bShow ? AnimEvent.START_CLOSE : AnimEvent.START_OPEN);

        if (bShow)
        {
            m_imgLoadingBackground.enabled = true;
            m_imgLoadingFill.enabled = true;
            if (m_bIsSplashScreen)
            {
                m_imgLoadingFill.fillAmount = 0.33f; // Don't know why but in splash screen case it's default 33%...
            }
            else
            {
                m_imgLoadingFill.fillAmount = 0f;
            }
        }
        else
        {
            ShowHeader();
        }
        // Setup targets to animate
        CanvasGroup cgFade = null;
        // Any other target leaves cgFade null, and only the loading images are animated.
        switch(eTarget)
        {
            case TargetScene.Game:
            {
                cgFade = m_cgFadeToGame;
            }break;
            case TargetScene.Menu:
            {
                cgFade = m_cgFadeToMenu;
            }break;
        }
        if (bShow && cgFade != null)
            cgFade.gameObject.SetActive(true);
        AnimationCurve animEase = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        float fStartTime = Time.time;
        float fEndTime = Time.time + m_fFadeTransitionTime;
        // Closing goes from transparent to opaque white and opening the reverse; in the splash
        // case both ends are opaque white, so the splash stays fully covered while only the fill
        // moves.
        Color colTarget = bShow ? m_colVisible : m_colTransparent;
        Color colStart = bShow ? Color.clear : Color.white;
        Color colBkg = m_imgLoadingBackground.color;

        if(m_bIsSplashScreen)
        {
            colTarget = m_colVisible;
            colStart = Color.white;
        }

        float fImgFill = m_imgLoadingFill.fillAmount;

        // For example, with the default 0.25 s fade, a frame 0.125 s in gives fProgress 0.5, and
        // the eased alpha is also 0.5 because the ease-in-out curve is symmetric.
        while (Time.time < fEndTime)
        {
            float fProgress = Mathf.InverseLerp(fStartTime, fEndTime, Time.time);
            Color col = Color.Lerp(colStart, colTarget, animEase.Evaluate(fProgress));

            if (cgFade != null)
                cgFade.alpha = col.a;
            // When loading is not shown, both loading images stay fully transparent during the
            // fade.
            m_imgLoadingFill.color = bShowLoading ? col : m_colTransparent;
            m_imgLoadingBackground.color = bShowLoading ? colBkg : m_colTransparent;

            if (bShow)
            {
                if (!m_bIsSplashScreen)
                {
                    // Fill loading bar animation
                    m_imgLoadingFill.fillAmount = Mathf.Lerp(0f, 0.5f, fProgress);
                }
                else
                {
                    // Fill splash screen bar animation
                    m_imgLoadingFill.fillAmount = Mathf.Lerp(0.33f, CURTAINS_SCREENSHOT_RATIO, fProgress);
                }
            }
            else
            {
                // Open so fill loading bar end of loading
                m_imgLoadingFill.fillAmount = Mathf.Lerp(fImgFill, 1f, fProgress);
            }
            yield return null;
        }


        // ----- END OF ANIMATION -----
        if (cgFade != null)
            cgFade.alpha = colTarget.a;
        m_imgLoadingFill.color = bShowLoading ? colTarget : m_colTransparent;
        m_imgLoadingBackground.color = bShowLoading? colBkg : m_colTransparent;

        if (bShow) // Closing
        {
            TriggerCurtainEvent(AnimEvent.END_CLOSE);
            if (action != null)
            {
                action.Invoke();
            }

            // Loop waiting to open
            while (m_bIsWaitingToClose)
            {
                // Do some stuff during loading time (add progressively a few %)
                m_imgLoadingFill.fillAmount += UnityEngine.Random.Range(0.01f, 0.02f) * Time.deltaTime;
                // The bar grows by 1 to 2 percent per second, e.g. about 0.00025 per frame at 60
                // fps, and never passes 0.8, so it never looks finished until Open.
                m_imgLoadingFill.fillAmount = Mathf.Clamp(m_imgLoadingFill.fillAmount, 0f, CURTAINS_SCREENSHOT_RATIO);
                yield return null;
            }
        }
        else // Opening transition (-->menu or -->game) (+ or - splashscreen)
        {
            // Fill end of loading bar if not yet and play next animation sequence
            m_imgLoadingFill.fillAmount = 1f;

            // Both fade canvas groups are deactivated whatever the target, so the next closing
            // fade has to activate its own again.
            m_cgFadeToGame.gameObject.SetActive(false);
            m_cgFadeToMenu.gameObject.SetActive(false);
            m_imgLoadingBackground.enabled = false;
            m_loadingTextObject.gameObject.SetActive(false);
            m_loadingTextObject.GetComponent<CanvasGroup>().alpha = 0f;

            if (m_bIsSplashScreen)
            {
                // Remove splash screen
                RemoveSplashScreen(0.5f, 0f);
                // Waits for the fill image to fade out over 0.5 s; the splash image fades in
                // parallel in its own coroutine.
                yield return SelreniaTools.FadeImageRoutine(m_imgLoadingFill, 0.5f, 0f, 1f, 0f);
                EnableInputs(true);
            }
            SetVisible(false);
            m_imgLoadingFill.enabled = false;
            // From here on, fades use the normal loading range and the sorting-layer switch.
            m_bIsSplashScreen = false;
            EnableInputs(true);

            TriggerCurtainEvent(AnimEvent.END_OPEN);
            if (action != null)
            {
                action.Invoke();
            }
        }

        ///////////////////////////////////////////////////////////////////

        m_bIsFading = false;
        m_routine = null;
    }

    #endregion

    #region Wipe animation
    /// <summary>
    /// A grid of tiles animates in one after another to cover the screen (bShow true) or out to
    /// reveal it, with sounds and header animation around it.
    /// </summary>
    IEnumerator WipeRoutine(bool bShow, System.Action action = null, float fDelay = 0)
    {
        // Hides the fade canvas groups so only the tiles show during a wipe.
        m_cgFadeToGame.alpha = 0f;
        m_cgFadeToMenu.alpha = 0f;

        if (fDelay > 0f)
        {
            yield return new WaitForSeconds(fDelay);
        }

        TriggerCurtainEvent(bShow ? AnimEvent.START_CLOSE : AnimEvent.START_OPEN);

        if (bShow)
        {
            m_pGame.headMenu.PlayState(HeadMenu.AnimState.Hide);
        }

        m_pGame.sound.PlayMenuUI(bShow ? SoundManager.Menu.CloseWindow : SoundManager.Menu.OpenWindow, false, true);

        if (bShow)
        {
            // On closing, the state and input change before the tiles animate; on opening they
            // wait until every tile has left.
            ChangeState(AnimState.CLOSE);
            EnableInputs(false);
        }

        float fDelayMax = 1f;
        float fAnimDuration = 0.1f;
        yield return WipeObjectsRoutine(bShow, fDelayMax, fAnimDuration);

        if (!bShow)
        {
            ChangeState(AnimState.OPEN);
            EnableInputs(true);
            m_pGame.headMenu.PlayState(HeadMenu.AnimState.Show);
        }

        TriggerCurtainEvent(bShow ? AnimEvent.END_CLOSE : AnimEvent.END_OPEN);

        if (action != null)
        {
            action.Invoke();
        }

        // The curtain stays visible after a close and is hidden after an open.
        SetVisible(bShow);

        m_routine = null;
    }

    /// <summary>
    /// Builds the 5 by 9 tile grid once, sized to cover a screen of the default height and the
    /// game's width ratio; nothing is built without a prefab, and the wipe routine then only waits.
    /// </summary>
    void InitWipeObjects()
    {
        if (m_wipeDataArray == null && m_goWipePrefab != null)
        {
            int nColumns = 5;
            int nRows = 9;
            int nTotal = nColumns * nRows;

            m_wipeDataArray = new WipeData[nTotal];

            float fScreenHeight = GameConstants.SCREEN_DEFAULT_HEIGHT;
            float fScreenWidth = fScreenHeight * m_pGame.fScreenRatio;

            float fObjWidth = fScreenWidth / nColumns;
            float fObjHeight = fScreenHeight / nRows;

            // Centres the grid: with 5 columns the tile centres sit at -2, -1, 0, 1 and 2 tile
            // widths, and with 9 rows from -4 to 4 tile heights.
            float fPosXOrigin = -fObjWidth * ((nColumns * 0.5f) - 0.5f);
            float fPosYOrigin = -fObjHeight * ((nRows * 0.5f) - 0.5f);

            float fInvertRatio = 1f / m_pGame.fScreenRatio;

            int nIdx = 0;
            for (int i = 0; i < nColumns; i++)
            {
                // Columns
                for (int j = 0; j < nRows; j++)
                {
                    // Rows
                    GameObject goObj = Instantiate(m_goWipePrefab);

                    goObj.transform.SetParent(m_canvasGroup.transform);
                    goObj.transform.localPosition = new Vector3(fPosXOrigin + (i * fObjWidth), fPosYOrigin + (j * fObjHeight), 0f);
                    goObj.transform.localScale = Vector3.one;
                    goObj.GetComponent<RectTransform>().sizeDelta = new Vector2(fObjWidth, fObjHeight);

                    m_wipeDataArray[nIdx] = new WipeData();
                    // Delay grows to the right with i and downward as j falls, so the wipe runs
                    // diagonally from the top-left tile. For example, with a screen ratio of 2
                    // (fInvertRatio 0.5) the divisor is 2.5 + 9 - 2 = 9.5: tile (0, 8) gets 0 and
                    // tile (4, 0) gets (2 + 8) / 9.5, about 1.05.
                    m_wipeDataArray[nIdx].m_fDelay = (((i * fInvertRatio)) + ((nRows - j) - 1)) / ((nColumns * fInvertRatio) + nRows - 2f);
                    m_wipeDataArray[nIdx].m_anim = goObj.GetComponent<Animator>();

                    nIdx++;
                }
            }
        }
    }

    /// <summary>
    /// Fires each tile's trigger once its delay times fDelayMax has passed, then waits
    /// fAnimDuration so the last tile's animation can play.
    /// </summary>
    IEnumerator WipeObjectsRoutine(bool bShow, float fDelayMax, float fAnimDuration)
    {
        if (m_wipeDataArray != null)
        {
            // All tiles already in the target state are counted before the loop begins.
            int nCount = m_wipeDataArray.Length;
            int nWipedObjectCount = 0;
            WipeData.State eTargetState = bShow ? WipeData.State.Idle : WipeData.State.Hidden;
            for (int i = 0; i < nCount; i++)
            {
                if (m_wipeDataArray[i].m_eState == eTargetState)
                    nWipedObjectCount++;
            }

            float fTime = Time.time;

            // Each tile is counted once, when its state first flips, so the loop ends only after
            // every tile has passed its delay; tiles already in the target state are counted
            // up front, so a repeat call with no state change ends at once.
            while (nWipedObjectCount < nCount)
            {
                float fElapsedTime = Time.time - fTime;

                for (int i = 0; i < nCount; i++)
                {
                    WipeData wipe = m_wipeDataArray[i];

                    float fDelay = wipe.m_fDelay * fDelayMax;

                    if (fElapsedTime > fDelay)
                    {

                        if (bShow)
                        {
                            if (wipe.m_eState != WipeData.State.Idle)
                            {
                                wipe.m_anim.SetTrigger(WipeData.Trigger.TransitionIn.ToString());
                                wipe.m_eState = WipeData.State.Idle;
                                nWipedObjectCount++;
                            }
                        }
                        else
                        {
                            if (wipe.m_eState != WipeData.State.Hidden)
                            {
                                wipe.m_anim.SetTrigger(WipeData.Trigger.TransitionOut.ToString());
                                wipe.m_eState = WipeData.State.Hidden;
                                nWipedObjectCount++;
                            }
                        }
                    }
                }

                yield return null;
            }
        }

        // This wait also runs when no grid exists, so a wipe without tiles still takes
        // fAnimDuration.
        yield return new WaitForSeconds(fAnimDuration);
    }

    #endregion

    #region Swipe animation

    /// <summary>
    /// Closing renders the current screen into a texture and shows it full-screen as a cover;
    /// opening slides that snapshot out while the new menu, or its snapshot, slides in. The third
    /// argument receives the delay from Open and Close.
    /// </summary>
    IEnumerator SwipeRoutine(bool bShow, System.Action action, float fDuration)
    {
        // Only one swipe runs at a time: a newer one marks the running one as interrupted and
        // waits for it to end.
        if (m_bIsSwiping)
        {
            m_bIsInterrupted = true;
        }
        while (m_bIsSwiping)
        {
            yield return null;
        }
        m_bIsSwiping = true;
        m_bIsInterrupted = false;

        m_imgScreenshotPreviousScreen.gameObject.SetActive(false);
        m_imgScreenshotNextScreen.gameObject.SetActive(false);

        if (bShow)
        {
            // Don't allow it to touch header and footer when closing
            m_pGame.SetHeaderFooterInteractable(false);
        }

        Camera renderCamera = m_pGame.mainCamera;
        bool bFadePreviousScreen = false,
             bOnlyOpaque = true;

        if (bShow)
        {
            TriggerCurtainEvent(AnimEvent.START_CLOSE);

            ChangeState(AnimState.CLOSE);

            if (m_rtScreenshotPreviousScreen == null)
            {
                m_rtScreenshotPreviousScreen = GenerateRenderTexture();

                // Screenshot of menu with no background
                if (!bOnlyOpaque)
                {
                    m_rtScreenshotPreviousScreenNoBkg = GenerateRenderTexture();
                }
            }

            m_imgScreenshotPreviousScreen.gameObject.SetActive(false);
            // Renders the main camera once into the texture with header and footer graphics
            // disabled, so the snapshot holds only the screen content.
            renderCamera.targetTexture = m_rtScreenshotPreviousScreen;
            SetRendering(m_pGame.headMenu.transform, false);
            SetRendering(m_pGame.footMenu.transform, false);
            renderCamera.Render();

            if (!bOnlyOpaque)
            {
                renderCamera.targetTexture = m_rtScreenshotPreviousScreenNoBkg;
                SetRendering(m_pGame.canvasNeuronBkg.transform, false);
                renderCamera.Render();
            }

            // Rendering returns to the screen and the header and footer graphics are enabled again
            // right after the snapshot.
            renderCamera.targetTexture = null;
            SetRendering(m_pGame.headMenu.transform, true);
            SetRendering(m_pGame.footMenu.transform, true);

            m_imgScreenshotPreviousScreen.texture = m_rtScreenshotPreviousScreen;
            m_imgScreenshotPreviousScreen.material = m_matOpaque;
            m_imgScreenshotPreviousScreen.color = Color.white;
            m_imgScreenshotPreviousScreen.gameObject.SetActive(true);

            RectTransform rtImage = m_imgScreenshotPreviousScreen.GetComponent<RectTransform>();
            rtImage.anchorMin = new Vector2(0f, 0f);
            rtImage.anchorMax = new Vector2(1f, 1f);

            if (bFadePreviousScreen)
            {
                float fStartTime = Time.time,
                      fEndTime = Time.time + m_fSwipeDelay;

                while (Time.time < fEndTime)
                {
                    m_imgScreenshotPreviousScreen.color = Color.LerpUnclamped(Color.white, m_colSwipeFadeColor, m_SwipeFade.Evaluate(Mathf.InverseLerp(fStartTime, fEndTime, Time.time)));
                    yield return null;
                }

                m_imgScreenshotPreviousScreen.color = m_colSwipeFadeColor;
            }

            TriggerCurtainEvent(AnimEvent.END_CLOSE);
        }
        else
        {
            TriggerCurtainEvent(AnimEvent.START_OPEN);

            Vector2 v2Zero = Vector2.zero;

            RectTransform rtImage = m_imgScreenshotPreviousScreen.GetComponent<RectTransform>();
            // End of animation
            float fStartTime = Time.time,
                        fAnimDuration = m_SwipeAnimation.keys[m_SwipeAnimation.keys.Length - 1].time,
                        fEndTime = fStartTime + fAnimDuration,
                        fValue = 0f;

            // Take screenshot of next menu or move menu
            GameMenu currentMenu = m_pGame.context.currentMenu;
            RectTransform rtNextMenu = currentMenu.m_rtPopupRoot;

            // Put screenshot of new screen within the screen
            if (m_bScreenshotNextScreen && rtNextMenu != null)
            {
                if (m_rtScreenshotNextScreen == null)
                {
                    m_rtScreenshotNextScreen = GenerateRenderTexture();
                }

                renderCamera.targetTexture = m_rtScreenshotNextScreen;
                SetRendering(m_pGame.headMenu.transform, false);
                SetRendering(m_pGame.footMenu.transform, false);
                SetRendering(m_pGame.canvasNeuronBkg.transform, false);

                m_imgScreenshotPreviousScreen.gameObject.SetActive(false);
                // The previous-screen cover is hidden for this render so it doesn't show in the
                // snapshot of the new menu.
                renderCamera.Render();

                renderCamera.targetTexture = null;
                m_imgScreenshotPreviousScreen.gameObject.SetActive(true);

                SetRendering(m_pGame.headMenu.transform, true);
                SetRendering(m_pGame.footMenu.transform, true);
                SetRendering(m_pGame.canvasNeuronBkg.transform, true);

                m_imgScreenshotNextScreen.texture = m_rtScreenshotNextScreen;
                m_imgScreenshotNextScreen.material = m_matNormal;
                m_imgScreenshotNextScreen.gameObject.SetActive(true);

                RectTransform rtImageNext = m_imgScreenshotNextScreen.GetComponent<RectTransform>();
                rtImageNext.anchorMin = new Vector2(0f, 0f);
                rtImageNext.anchorMax = new Vector2(1f, 1f);

                // From here the snapshot image, not the live menu, is what slides; the live menu
                // root is hidden meanwhile.
                rtNextMenu = rtImageNext;

                // Only show Screenshot
                currentMenu.m_rtPopupRoot.gameObject.SetActive(false);
            }

            m_imgScreenshotPreviousScreen.gameObject.SetActive(true);
            m_imgScreenshotPreviousScreen.texture = bOnlyOpaque ? m_rtScreenshotPreviousScreen : m_rtScreenshotPreviousScreenNoBkg;
            m_imgScreenshotPreviousScreen.material = bOnlyOpaque ? m_matOpaque : m_matNormal;

            ChangeState(AnimState.OPEN);
            if (!bShow)
            {
                // Reput header and footer interactable
                m_pGame.SetHeaderFooterInteractable(true);
            }

            while (Time.time < fEndTime && rtNextMenu != null && !m_bIsInterrupted)
            {
                // The curve is evaluated in seconds since the start, and LerpUnclamped lets values
                // outside 0 to 1 overshoot the screen edges.
                fValue = m_SwipeAnimation.Evaluate(Time.time - fStartTime);

                if (m_bSwipeDirectionIsRight)
                {
                    // Anchors in screen widths: the new screen goes from 1 to 2 into 0 to 1, while
                    // the old one goes from 0 to 1 out to -1 to 0, so both move left together.
                    rtNextMenu.anchorMin = new Vector2(Mathf.LerpUnclamped(1f, 0f, fValue), 0f);
                    rtNextMenu.anchorMax = new Vector2(Mathf.LerpUnclamped(2f, 1f, fValue), 1f);

                    rtImage.anchorMin = new Vector2(Mathf.LerpUnclamped(0f, -1f, fValue), 0f);
                    rtImage.anchorMax = new Vector2(Mathf.LerpUnclamped(1f, 0f, fValue), 1f);
                }
                else
                {
                    // Mirror of the right-hand case: the new screen enters from -1 to 0 and the
                    // old one leaves to 1 to 2.
                    rtNextMenu.anchorMin = new Vector2(Mathf.LerpUnclamped(-1f, 0f, fValue), 0f);
                    rtNextMenu.anchorMax = new Vector2(Mathf.LerpUnclamped(0f, 1f, fValue), 1f);

                    rtImage.anchorMin = new Vector2(Mathf.LerpUnclamped(0f, 1f, fValue), 0f);
                    rtImage.anchorMax = new Vector2(Mathf.LerpUnclamped(1f, 2f, fValue), 1f);
                }
                rtNextMenu.anchoredPosition = v2Zero;
                rtImage.anchoredPosition = v2Zero;
                yield return null;
            }

            // Restore some properties
            if (rtNextMenu != null)
            {
                rtNextMenu.anchorMin = new Vector2(0f, 0f);
                rtNextMenu.anchorMax = new Vector2(1f, 1f);
                rtNextMenu.anchoredPosition = v2Zero;
            }
            // The snapshot image is left parked just off the right edge of the screen.
            rtImage.anchorMin = new Vector2(1f, 0f);
            rtImage.anchorMax = new Vector2(2f, 1f);
            rtImage.anchoredPosition = v2Zero;

            if (m_bScreenshotNextScreen)
            {
                if (rtNextMenu != null)
                {
                    rtNextMenu.gameObject.SetActive(false);
                }
                m_pGame.context.currentMenu.m_rtPopupRoot.gameObject.SetActive(true);
            }

            SetVisible(false);
            m_imgScreenshotPreviousScreen.gameObject.SetActive(false);
            m_imgScreenshotNextScreen.gameObject.SetActive(false);

            TriggerCurtainEvent(AnimEvent.END_OPEN);

            // Release render textures
            if (m_rtScreenshotPreviousScreen != null)
            {
                // All snapshot textures are released after each opening, so the next close creates
                // new ones.
                m_rtScreenshotPreviousScreen.Release();
            }
            m_rtScreenshotPreviousScreen = null;

            if (m_rtScreenshotNextScreen != null)
            {
                m_rtScreenshotNextScreen.Release();
            }
            m_rtScreenshotNextScreen = null;

            if (m_rtScreenshotPreviousScreenNoBkg != null)
            {
                m_rtScreenshotPreviousScreenNoBkg.Release();
            }
            m_rtScreenshotPreviousScreenNoBkg = null;
        }

        // Cleared before the action runs, so a swipe that the action starts doesn't have to wait.
        m_bIsSwiping = false;
        m_routine = null;

        if (action != null)
        {
            action.Invoke();
        }
    }

    /// <summary>
    /// Snapshot size is 80% of the screen in each direction, e.g. 1080 by 1920 becomes 864 by 1536,
    /// with no depth buffer.
    /// </summary>
    RenderTexture GenerateRenderTexture()
    {
        int nWidth = (int)(Screen.width * CURTAINS_SCREENSHOT_RATIO);
        int nHeight = (int)(Screen.height * CURTAINS_SCREENSHOT_RATIO);

        RenderTexture rt = new RenderTexture(nWidth, nHeight, 0, GetBestRenderTextureFormat());
        rt.Create();

        return rt;
    }

    /// <summary>
    /// Returns the first format in this list that the device supports, with Default as the
    /// fallback.
    /// </summary>
    RenderTextureFormat GetBestRenderTextureFormat()
    {
        RenderTextureFormat[] formats = {
                RenderTextureFormat.Default,
                RenderTextureFormat.ARGB32,
                RenderTextureFormat.ARGB4444,
                RenderTextureFormat.ARGBFloat,
                RenderTextureFormat.ARGBHalf,
                RenderTextureFormat.ARGBInt,
                RenderTextureFormat.ARGB2101010
                };
        foreach (RenderTextureFormat format in formats)
        {
            if (SystemInfo.SupportsRenderTextureFormat(format) == true)
            {
                return format;
            }
        }
        return RenderTextureFormat.Default;
    }
    #endregion

    #region Fade Out Then Fade In animation

    /// <summary>
    /// Closing fades the screen-cover image to transparent black over m_fSwipeDelay and then waits
    /// for the menu change; opening fades the new menu's CanvasGroup in along m_fadeInCurve and
    /// restores input.
    /// </summary>
    IEnumerator FadeOutThenFadeIn(bool bClosing, System.Action action, float fDuration)
    {
        if (bClosing) // Close screen
        {
            EnableInputs(false);
            m_pGame.SetHeaderFooterInteractable(false);
            TriggerCurtainEvent(AnimEvent.START_CLOSE);

            ChangeState(AnimState.CLOSE);

            m_pGame.canvasNeuronBkg.gameObject.SetActive(true);

            RectTransform rtImage = m_imgScreenshotPreviousScreen.GetComponent<RectTransform>();
            rtImage.anchorMin = new Vector2(0f, 0f);
            rtImage.anchorMax = new Vector2(1f, 1f);

            Color blackNoAlpha = Color.black;
            blackNoAlpha.a = 0f;

            float startTime = Time.time,
                  endTime = Time.time + m_fSwipeDelay;

            while (Time.time < endTime)
            {
                // The fade-out curve is sampled in seconds since the start, so its useful range is
                // 0 to m_fSwipeDelay.
                m_imgScreenshotPreviousScreen.color = Color.LerpUnclamped(Color.white, blackNoAlpha, m_fadeOutCurve.Evaluate(Time.time - startTime));
                yield return null;
            }

            m_imgScreenshotPreviousScreen.color = blackNoAlpha;

            if (m_rtScreenshotPreviousScreen != null)
            {
                m_rtScreenshotPreviousScreen.Release();
            }
            m_rtScreenshotPreviousScreen = null;

            // The handler gives the next menu a CanvasGroup at the fade-in start alpha as soon as
            // it appears, so it doesn't flash before the fade in; the opening branch unsubscribes
            // it.
            m_pGame.context.onMenuChanged += OnMenuChangedWhenFadeInRequested;

            TriggerCurtainEvent(AnimEvent.END_CLOSE);
        }
        else // Open screen
        {
            TriggerCurtainEvent(AnimEvent.START_OPEN);

            m_pGame.context.onMenuChanged -= OnMenuChangedWhenFadeInRequested;

            // The fade-in lasts as long as the time of m_fadeInCurve's last key.
            float fStartTime = Time.time,
                  fAnimDuration = m_fadeInCurve.keys[m_fadeInCurve.keys.Length - 1].time,
                  fEndTime = fStartTime + fAnimDuration,
                  fValue = 0f;

            RectTransform rtNextMenu = m_pGame.context.currentMenu.m_rtPopupRoot;

            if (rtNextMenu != null)
            {
                CanvasGroup canvasGroup = rtNextMenu.GetComponent<CanvasGroup>();
                canvasGroup.alpha = m_fadeInCurve.Evaluate(0);

                Color blackNoAlpha = Color.black;
                blackNoAlpha.a = 0f;

                while (Time.time < fEndTime)
                {
                    fValue = m_fadeInCurve.Evaluate(Time.time - fStartTime);
                    canvasGroup.alpha = fValue;

                    yield return null;
                }

                // Sets the curve's end value exactly, since the last frame of the loop may stop
                // just short of it.
                canvasGroup.alpha = m_fadeInCurve.Evaluate(fEndTime - fStartTime);

                if (m_canvasGroupToDelete != null)
                {
                    // Only removes a CanvasGroup this class added; a menu's own CanvasGroup is
                    // kept.
                    Destroy(m_canvasGroupToDelete);
                    m_canvasGroupToDelete = null;
                }
            }

            TriggerCurtainEvent(AnimEvent.END_OPEN_ANIMATION);

            SetVisible(false);
            ChangeState(AnimState.OPEN);
            EnableInputs(true);
            m_pGame.SetHeaderFooterInteractable(true);
            m_pGame.headMenu.PlayState(HeadMenu.AnimState.Show);

            TriggerCurtainEvent(AnimEvent.END_OPEN);
        }


        // Cleared before the action runs, so the action can start a new transition.
        m_routine = null;

        if (action != null)
        {
            action.Invoke();
        }
    }
    #endregion
    #region Tools for transition
    /// <summary>
    /// Enables or disables every Graphic under the transform; the swipe uses it to keep the header
    /// and footer out of its snapshots and then to restore them.
    /// </summary>
    public void SetRendering(Transform rtToDisable, bool bRender)
    {
        Graphic[] arrImages = rtToDisable.GetComponentsInChildren<Graphic>();

        for (int i = 0; i < arrImages.Length; i++)
        {
            arrImages[i].enabled = bRender;
        }
    }
    /// <summary>
    /// Settings for the next swipe (or fade-out, for the delay); they stay in effect until changed,
    /// so call it before the Close that should use them.
    /// </summary>
    public void PrepareSwipe(bool bSwipeRight, bool bShowRealMenu, float fDelay)
    {
        m_bSwipeDirectionIsRight = bSwipeRight;
        m_bScreenshotNextScreen = !bShowRealMenu;
        m_fSwipeDelay = fDelay;
    }
    #endregion

    /// <summary>
    /// When m_bShowHeader is false, this call skips showing the header once and resets the flag, so
    /// the next call shows it.
    /// </summary>
    internal void ShowHeader()
    {
        if (m_bShowHeader)
        {
            m_pGame.headMenu.PlayState(HeadMenu.AnimState.Show);
        }
        else
        {
            m_bShowHeader = true;
        }
    }

    public delegate void OnCurtainsEvent(AnimEvent evt);
    public void AddOnCurtainsEventCbk(OnCurtainsEvent cbk)
    {
        m_onCurtainsEventCbk += cbk;
    }

    public void RemoveOnCurtainsEventCbk(OnCurtainsEvent cbk)
    {
        m_onCurtainsEventCbk -= cbk;
    }

    /// <summary>
    /// The delegate may hold several listeners or none, so it is checked for null before the call.
    /// </summary>
    void TriggerCurtainEvent(AnimEvent eAnimEvent)
    {
        if (m_onCurtainsEventCbk != null)
        {
            m_onCurtainsEventCbk.Invoke(eAnimEvent);
        }
    }

    #region Unity Callbacks
    /// <summary>
    /// Starts with inputs off and the INTRO state, so the first fade Open re-enables inputs; a
    /// Close made while in INTRO becomes a fade.
    /// </summary>
    private void Awake()
    {
        m_pGame = GameSingleton.instance;
        // Inputs disabled
        EnableInputs(false);

        // Set SPLASH state
        ChangeState(AnimState.INTRO);

        // Fills the loading bar to 33% over 1.15 s, which is the fill the splash fades then start
        // from.
        StartCoroutine(FakeLoading(1.15f));

        m_canvas.worldCamera = Camera.main;
        m_canvas.sortingLayerName = "Overlay";
        m_canvas.sortingOrder = 1000;

        InitWipeObjects();
    }

    void ChangeState(AnimState state)
    {
        m_state = state;
    }
    void EnableInputs(bool bEnable)
    {
        m_pGame.SetEventSystemEnabled(bEnable);
    }

    /// <summary>
    /// Unity calls OnPostRender only on a script that sits on a camera; ReadPixels then copies the
    /// finished frame into a texture that is created once at screen size and reused.
    /// </summary>
    private void OnPostRender()
    {
        if (m_eCaptureState == CaptureState.Start)
        {
            if (m_texCapture == null)
            {
                m_texCapture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            }
            m_texCapture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            m_texCapture.Apply();

            // Set to Captured so the capture runs once per StartScreenCapture; texCapture then
            // holds the frame.
            m_eCaptureState = CaptureState.Captured;
        }
    }

    /// <summary>
    /// Drops the game and capture references when the object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        m_pGame = null;
        m_texCapture = null;
    }
    #endregion
    #region Fake Loading

    IEnumerator FakeLoading(float fDuration)
    {
        m_bIsFakeLoading = true;
        float fStartTime = Time.time;

        m_imgLoadingFill.fillAmount = 0f;

        while (Time.time < fStartTime + fDuration)
        {
            // Linear fill from 0 to 0.33, e.g. 0.165 at 0.575 s, halfway through the default 1.15
            // s.
            m_imgLoadingFill.fillAmount = 0.33f * (Time.time - fStartTime) / fDuration;
            yield return null;
        }
        m_imgLoadingFill.fillAmount = 0.33f;
        m_bIsFakeLoading = false;
    }
    #endregion
    #region Fade Out Then In
    /// <summary>
    /// Called on each menu change between a fade-out close and the next open; it resets the
    /// added-group record, then makes sure the new menu has a CanvasGroup at the fade-in start
    /// alpha.
    /// </summary>
    private void OnMenuChangedWhenFadeInRequested()
    {
        if (m_pGame.context.currentMenu != null)
        {
            m_canvasGroupToDelete = null;

            RectTransform rtNextMenu = m_pGame.context.currentMenu.m_rtPopupRoot;
            if (rtNextMenu != null)
            {
                CanvasGroup canvasGroup = rtNextMenu.GetComponent<CanvasGroup>();

                // A CanvasGroup added here is remembered so the fade-in can destroy it afterwards.
                if (canvasGroup == null)
                {
                    canvasGroup = rtNextMenu.gameObject.AddComponent<CanvasGroup>();
                    m_canvasGroupToDelete = canvasGroup;
                }

                canvasGroup.alpha = m_fadeInCurve.Evaluate(0);
            }
        }
    }
    #endregion
}
