using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The menu in charge of displaying the various tabs (Stats, Perks) of the player profile management
/// </summary>
[AddComponentMenu("UI/Menus/Profile Menu/Root")]
public class ProfileMenu : GameMenu
{
    /// <summary>
    /// enumeration of the various tabs available
    /// </summary>
    public enum Tab
    {
        Stats,
        Perks,
    }

    [Serializable]
    private struct TabData
    {
        [SerializeField]
        public Toggle toggleButton;

        [SerializeField]
        public ProfileMenuChild component;
    }

    [Serializable]
    private class TabDataArray : lwEnumArray<Tab, TabData> { }
    /// <summary>
    /// array containing all tabs children indexed by their type
    /// </summary>
    [SerializeField]
    private TabDataArray m_tabDataArray;
    [SerializeField]
    private GameObject m_goNotAvailableRoot;
    private Tab m_currentTab;

    #region ACCESSORS

    #endregion ACCESSORS

    #region PUBLIC_METHODS

    /// <summary>
    /// Initializes the menu
    /// </summary>
    /// <param name="param">Initial parameters to pass</param>
    public override void Init(object param)
    {
        // Only skill-rank animation data opens the Perks tab. Any other param is ignored and the
        // Stats tab is opened by default.
        if (param is SkillRankMenu.StartAnimationData)
        {
            Init(Tab.Perks, param );
        }
        else
        {
            Init(Tab.Stats);
        }
    }

    public void Init(Tab defaultTab = Tab.Stats, object userdata = null)
    {
        base.Init();
        m_currentTab = defaultTab;
        // User data goes only to the default tab's component.
        m_tabDataArray[defaultTab].component.SetUserData(userdata);
        m_tabDataArray[defaultTab].toggleButton.isOn = true;
    }
    #endregion PUBLIC_METHODS

    #region UNITY_CALLBACKS

    protected override void Awake()
    {
        base.Awake();
        TutoManager tutoManager = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager;
        if (!tutoManager.bStatsUnlocked)
        {
            // Indices 0 and 1 follow the Tab order (Stats, Perks). While a tab is locked,
            // selecting it shows the placeholder and hides every tab's content.
            m_tabDataArray[0].toggleButton.onValueChanged.AddListener(ShowNotAvailableContent);
        }
        if (!tutoManager.bPerksUnlocked)
        {
            m_tabDataArray[1].toggleButton.onValueChanged.AddListener(ShowNotAvailableContent);
        }
    }

    public void OnSelectTab(int nIndex)
    {
        // Plays the click only when the tab actually changes.
        if (m_currentTab != (Tab)nIndex)
        {
            m_currentTab = (Tab)nIndex;

            lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
        }
    }

    protected override void Start()
    {
        // The foot menu is hidden during the core loop and is decided before base.Start runs.
        m_bShowFootMenu = !m_pGame.state.IsInState(GameState.StateType.CORELOOP);
        base.Start();
    }


    void ShowNotAvailableContent(bool bOn)
    {
        // Turning off only hides the placeholder. Tab contents are not reactivated here.
        m_goNotAvailableRoot.SetActive(bOn);
        if (bOn)
        {
            for (int i = 0; i < m_tabDataArray.nLength; ++i)
            {
                m_tabDataArray[i].component.gameObject.SetActive(false);
            }
        }
    }
    #endregion UNITY_CALLBACKS
}
