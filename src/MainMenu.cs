/*
 * Runs the title screen: after the curtains open it shows a loading bar, then the play button, and
 * a press closes the curtains and hands off to the meta-tutorial flow. Start calls ShowMainMenu,
 * which opens the curtains and starts LoadDataRoutine; that routine disables the play button while
 * asset bundles update and enables it when they finish. A play press pauses asset preloading and
 * either stops at a new-version popup or calls EnterMenu, whose curtain close ends in ExitMain. In
 * simulation the press is triggered automatically.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class MainMenu : GameMenu
{
    #region Fields

    /// <summary>
    /// Menu Root (mainly for Animation)
    /// </summary>
    public RectTransform m_root;

    /// <summary>
    /// buttons refs
    /// </summary>
    public Button[] m_btnArray;

    /// <summary>
    /// Count means no button chosen yet. The value also indexes m_btnArray, so the array order must
    /// follow ButtonType, with PLAY at 0.
    /// </summary>
    public ButtonType m_buttonType = ButtonType.Count;

    public GameObject m_goLoading;
    public Image m_loadingImage;
    public TextMeshProUGUI m_loadingText;

    public GameObject m_goClassicButtonRoot;

    public Sprite m_sprBkg;

    Coroutine m_blinkRoutine;
    /// <summary>
    /// Set once play is pressed, so the curtain callback does not resume the asset preloading that
    /// the press paused.
    /// </summary>
    bool m_bButtonPushed;

    #endregion

    #region EventHandling
    public void OnPlayButtonPushed()
    {
        m_buttonType = ButtonType.PLAY;
        OnButtonPushed();
    }

    void OnButtonPushed()
    {
        GetButton(m_buttonType).interactable = false;
        m_bButtonPushed = true;
        lwAssetHolder.bPausePreloadOfAssets = true;
        // When the new-version popup shows, the flow stops here, leaving the button disabled and
        // preloading paused.
        if(m_pGame.CheckShowNewVersionPopup())
        {
            return;
        }
        EnterMenu();
    }

    public void EnterMenu()
    {
        m_pGame.tracking.EventFunnel(TrackedEvents.Id.FUNL_MetaGame, "app_press_to_start");

        // ExitMain is the callback that runs when the curtains finish closing.
        m_pGame.curtains.Close(CurtainsTransition.TargetScene.Menu, ExitMain, false, 0, CurtainsTransition.AnimType.Swipe);
    }

    protected override void Awake()
    {
        base.Awake();
        m_goClassicButtonRoot.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();

        // Called with false, so the menu is not entered automatically and the screen waits for the
        // player.
        Init(false);

        ShowMainMenu();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_btnArray != null)
        {
            for (int i = 0; i < m_btnArray.Length; ++i)
            {
                m_btnArray[i] = null;
            }
        }

        m_root = null;
        m_btnArray = null;
        m_goLoading = null;
        m_loadingImage = null;
        m_loadingText = null;
        m_goClassicButtonRoot = null;
        m_sprBkg = null;
        m_blinkRoutine = null;
    }

    #endregion EventHandling

    #region Init
    public enum ButtonType
    {
        PLAY,

        Count,
    }

    void ShowMainMenu()
    {
        GameSave save = m_pGame.save;
        // The first-launch flag is cleared and saved at once, so only the very first start gets
        // the 3-second loading bar; later starts use 1 second.
        bool bFirst = save.m_bGameFirst;
        if (bFirst)
        {
            save.m_bGameFirst = false;
            m_pGame.Save(GameSave.Context.ShowMainMenu);
        }

        float fLoadDuration = bFirst ? 3f : 1f;

        bool bIsInFTUE = m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bFirstStepsDone;
        // Runs once the curtains have opened: preloading resumes unless play was already pressed,
        // the loading routine starts, and during the first-time tutorial the head menu is hidden.
        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu, .2f, () =>
        {
            if (!m_bButtonPushed)
            {
                lwAssetHolder.bPausePreloadOfAssets = false;
            }
            if (fLoadDuration > 0)
            {
                StartCoroutine(LoadDataRoutine(fLoadDuration));
            }
            if (bIsInFTUE)
            {
                m_pGame.headMenu.Enable(false);
                if (m_pGame.context.isInSimulation)
                    Invoke("OnPlayButtonPushed", 1.0f);
            }
            else
            {
                InitClassicsButtons();
            }
        });
        m_pGame.StopSample(WatchTimers.Context.MainMenu);
    }

    void InitClassicsButtons()
    {
        // In simulation, play is pressed one second later through Invoke, which looks the method
        // up by the name OnPlayButtonPushed.
        if (m_pGame.context.isInSimulation)
            Invoke("OnPlayButtonPushed", 1.0f);
    }

    Button GetButton(ButtonType type)
    {
        return m_btnArray[(int)type];
    }

    void ExitMain()
    {
        ButtonType type = m_buttonType;
        switch (type)
        {
            case ButtonType.PLAY: m_pGame.TestMetaTutoStep(MetaTutoStep.Context.ExitMainMenu, false, CurtainsTransition.AnimType.Swipe); break;
        }
    }
    #endregion

    #region Event
    IEnumerator LoadDataRoutine(float fDelay)
    {
        //set button unplayable
        m_goClassicButtonRoot.SetActive(false);
        SetButtonPlayable(false);

        if (!m_pGame.bUpdatingAssetBundle)
        {
           // With no bundle update running, the bar fills from 0 to 1 over fDelay first; an update
           // already in progress goes straight to the progress loop.
           yield return StartCoroutine(SelreniaTools.FillImageRoutine(m_loadingImage, fDelay, 0, 0, 1, false));
        }
        // Never exits. Each time an asset-bundle update runs, the button is disabled and the bar
        // follows bundle progress. When the update ends, the button returns and the new-version
        // check runs again, until the coroutine stops with the object.
        while (true)
        {
            while (m_pGame.bUpdatingAssetBundle)
            {
                m_loadingImage.fillAmount = lwAssetHolder.assetBundlesProgress;
                yield return null;
            }
            m_goClassicButtonRoot.SetActive(true);
            SetButtonPlayable(true);
            m_pGame.CheckShowNewVersionPopup();

            while (!m_pGame.bUpdatingAssetBundle)
            {
                yield return null;
            }

            m_goClassicButtonRoot.SetActive(false);
            SetButtonPlayable(false);
        }
    }

    void SetButtonPlayable(bool bPlayable)
    {
        // Input is only switched on here, never off, so disabling relies on the button's
        // interactable flag.
        if (bPlayable) m_pGame.SetEventSystemEnabled(true);
        GetButton(ButtonType.PLAY).interactable = bPlayable;
        m_goLoading.SetActive(!bPlayable);
        SetBlinkLoadingText(!bPlayable);
    }
    
    void SetBlinkLoadingText(bool bEnable)
    {
        // True stops the running blink coroutine and false starts one only if none is running, so
        // at most one blink routine exists at a time.
        if(bEnable)
        {
            if(m_blinkRoutine != null)
            {
                StopCoroutine(m_blinkRoutine);
                m_blinkRoutine = null;
            }
        }
        else if(m_blinkRoutine == null)
        {
            m_blinkRoutine = StartCoroutine(SelreniaTools.BlinkTextRoutine(m_loadingText, -1f, 1f));
        }
    }

    void SetAllButonsInteractable(bool bVisible)
    {
        int btnCount = m_btnArray.Length;
        for (int i = 0; i < btnCount; i++)
            m_btnArray[i].interactable = bVisible;
    }

    void Init(bool bEnterMenu = false)
    {
        if (bEnterMenu)
        {
            EnterMenu();
        }
    }

    #endregion
}
