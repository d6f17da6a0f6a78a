/*
 * Keeps a queue of popups waiting to be shown, ordered by priority, and opens them on the current
 * menu when the game state allows. Entries are identified by an asset array name plus a prefab
 * number, and a second request for a queued popup is ignored. DisplayNextPopup picks the first
 * entry whose allowed states include the current state while no popup is open.
 * DisplaySpecificPopup opens a named entry whatever the state. An entry leaves the queue when its
 * popup's open callback runs, or through RemoveSpecificPopup or Reset.
 */
using System.Collections.Generic;

public class PopupManager
{
    public int nPopupToShowCount { get { return this.m_popupToShow.Count; } }

    public struct ShowConditions
    {
        public GameState.StateMask m_xAllowedStates;
        public int m_nPriority;

        public ShowConditions(GameState.StateMask xMask, int nPriority = 0)
        {
            this.m_xAllowedStates   = xMask;
            this.m_nPriority        = nPriority;
        }
    }


    private struct PopupDefinition
    {
        public string m_sArrayName;
        public int m_nMenuPrefab;
        public object m_param;
        public ShowConditions m_conditions;

        public int nPriority { get { return m_conditions.m_nPriority; } }

        public bool IsSamePopup(string sArrayName, int nNumPrefab)
        {
            return this.m_sArrayName == sArrayName && this.m_nMenuPrefab == nNumPrefab;
        }
    }

    private List<PopupDefinition> m_popupToShow = new List<PopupDefinition>();


    public void Init(GameSingleton pGame)
    {
        if (pGame.tutoManager.bQuestsUnlocked)
        {
            // Queued with priority 0, allowed only in the Launch state.
            this.AddPopupToQueue(GameEnums.MenuPrefab.QuestsPopup, null, new ShowConditions(GameState.StateMask.Launch));
        }
    }


    public void Reset()
    {
        this.m_popupToShow.Clear();
    }

    public void AddPopupToQueue(GameEnums.MenuPrefab eMenuPrefab, object param, ShowConditions conditions)
    {
        this.AddPopupToQueue("Menus", (int)eMenuPrefab, param, conditions);
    }

    public void AddPopupToQueue(GameEnums.Leaderboard ePrefab, object param, ShowConditions conditions)
    {
        this.AddPopupToQueue("Leaderboard", (int)ePrefab, param, conditions);
    }

    /// <summary>
    /// Uses the same state and popup-count test as DisplayNextPopup, but DisplayNextPopup can still
    /// show nothing when there is no current menu or it already holds a popup.
    /// </summary>
    public bool WillDisplayNextPopup()
    {
        PopupDefinition popupDef;
        return (GetNextPopupDef(out popupDef));
    }

    public void DisplayNextPopup()
    {
        PopupDefinition popupDef;
        if (GetNextPopupDef(out popupDef))
        {
            DisplayPopupInternal(popupDef, false);
        }
    }

    #region Specific popup
    private bool GetNextPopupDef(out PopupDefinition popupDef)
    {
        int nPopups = this.m_popupToShow.Count;

        if (nPopups > 0)
        {
            for (int i = 0; i < nPopups; ++i)
            {
                popupDef = this.m_popupToShow[i];

                // The popup-count part of the test is the same for every entry, so while any popup
                // is open no entry qualifies.
                if (this.CanLaunchPopup(popupDef))
                {
                    return true;
                }
            }
        }

        popupDef = new PopupDefinition();
        return false;
    }

    public bool DisplaySpecificPopup(GameEnums.MenuPrefab eMenuPrefab)
    {
        return this.DisplaySpecificPopup("Menus", (int)eMenuPrefab);
    }

    public bool DisplaySpecificPopup(string sArrayName, int nMenuPrefab)
    {
        int nPopups = this.m_popupToShow.Count;

        for (int i = 0; i < nPopups; ++i)
        {
            PopupDefinition popupDef = this.m_popupToShow[i];

            if (!popupDef.IsSamePopup(sArrayName, nMenuPrefab))
            {
                continue;
            }

            // Forced display skips the state check and the open-popup check; true is returned once
            // a matching entry is found, even if no current menu lets it open.
            this.DisplayPopupInternal(popupDef, true);
            return true;
        }

        return false;
    }

    public bool RemoveSpecificPopup(GameEnums.MenuPrefab eMenuPrefab, out object popupDefParam)
    {
        return this.RemoveSpecificPopup("Menus", (int)eMenuPrefab, out popupDefParam);
    }

    public bool RemoveSpecificPopup(string sArrayName, int nMenuPrefab, out object popupDefParam)
    {
        popupDefParam = null;

        int nPopups = this.m_popupToShow.Count;

        for (int i = 0; i < nPopups; ++i)
        {
            PopupDefinition popupDef = this.m_popupToShow[i];

            if (!popupDef.IsSamePopup(sArrayName, nMenuPrefab))
            {
                continue;
            }

            popupDefParam = popupDef.m_param;
            // Remove compares the struct by value, matching the entry just read.
            this.m_popupToShow.Remove(popupDef);

            return true;
        }

        return false;
    }
    #endregion


    private void DisplayPopupInternal(PopupDefinition popupDef, bool bForce)
    {
        GameMenu pCurMenu = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu;

        if (pCurMenu == null || (!bForce && pCurMenu.nPopupCount > 0))
        {
            return;
        }

        // The callback initialises the new menu with the stored parameter and only then removes
        // the entry; until it runs, the entry stays queued and can be picked again.
        pCurMenu.OpenPopup(popupDef.m_sArrayName, popupDef.m_nMenuPrefab, delegate (GameMenu menu)
        {
            menu.Init(popupDef.m_param);

            this.m_popupToShow.Remove(popupDef);
        }, "Popup");
    }

    private void AddPopupToQueue(string sArrayName, int nMenuPrefab, object param, ShowConditions conditions)
    {
        int nPopups = this.m_popupToShow.Count;
        // A popup already queued is not re-added, so the first request's parameter and conditions
        // are kept.
        for (int i = 0; i < nPopups; ++i)
        {
            PopupDefinition popupDef = this.m_popupToShow[i];
            if (popupDef.IsSamePopup(sArrayName, nMenuPrefab))
            {
                return;
            }
        }

        PopupDefinition p;
        p.m_sArrayName = sArrayName;
        p.m_nMenuPrefab = nMenuPrefab;
        p.m_param = param;
        p.m_conditions = conditions;

        this.InsertPopupInList(p);
    }

    private void InsertPopupInList(PopupDefinition popupDef)
    {
        int nPriority = popupDef.nPriority;
        int nPopups = this.m_popupToShow.Count;
        
        // Scanning from the end inserts after the last entry of equal or higher priority, keeping
        // the list highest first and first come first served within a priority. Example:
        // priorities 5, 3, 3, 1 plus a new 3 give 5, 3, 3, new 3, 1; a new 6 finds no such entry
        // and goes to index 0.
        for (int i = nPopups - 1; i >= 0; i--)
        {
            if (this.m_popupToShow[i].nPriority >= nPriority)
            {
                this.m_popupToShow.Insert(i + 1, popupDef);
                return;
            }
        }

        this.m_popupToShow.Insert(0, popupDef);
    }

    private bool CanLaunchPopup(PopupDefinition popupDef)
    {
        GameSingleton pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

        return pGame.state.IsCurrentStateInMask(popupDef.m_conditions.m_xAllowedStates) && pGame.GetPopupCount() == 0;
    }
}
