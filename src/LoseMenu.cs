/*
 * Sets up the lose screen on top of the shared win/lose base. Solo mode may show the player alone
 * in the ranking, every other mode hides the level background, and both paths hide the menu and
 * retry buttons. In simulation it retries automatically, and it stops the win/lose timing sample.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoseMenu : WinLoseMenu
{
    public TextMeshProUGUI m_infoText;

    public void Init(ClassicHUD hud, LevelModel level)
    {
        base.Init(hud);

        GameContext context = m_pGame.context;
        switch (context.eGameLevelType)
        {
            case GameContext.GameLevelType.Solo:
                {
                    // With no friends playing, the ranking holds only the player at score 0, so
                    // the list still has an entry.
                    if (m_pGame.social.friendsPlaying.Count == 0)
                    {
                        m_ranking.Add(m_pGame.social.meAsFriend, 0);
                        m_ranking.ShowItems(m_friendsRt, m_friendsRt);
                    }
                    m_btnMenu.gameObject.SetActive(false);
                    m_btnRetry.gameObject.SetActive(false);

                    break;
                }
            default:
                {
                    m_imgLevelBkg.gameObject.SetActive(false);
                    m_btnMenu.gameObject.SetActive(false);
                    m_btnRetry.gameObject.SetActive(false);

                    break;
                }
        }

        if (m_pGame.context.isInSimulation)
        {
            // Invoke finds the method by name, so renaming OnRetry stops this call without a
            // compile error.
            Invoke("OnRetry", 0.5f);
        }

        m_pGame.StopSample(WatchTimers.Context.WinLose);
    }

    /// <summary>
    /// Picks a random tip for the current level-completion count, excluding the last one shown;
    /// e.g. ids {3,7,9} with last tip 7 draw from {3,9}. Returns 0 when nothing is left.
    /// </summary>
    int GetTipId()
    {
        GameSave gameSave = m_pGame.save;
        List<int> idList = GameParams.GetTipsId(gameSave.m_nLevelCompleteCount);
        if (gameSave.m_nLastTipId >= 0)
        {
            int nIndex = idList.IndexOf(gameSave.m_nLastTipId);
            if (nIndex >= 0)
            {
                idList.RemoveAt(nIndex);
            }
        }
        if (idList.Count > 0)
        {
            return idList[Random.Range(0, idList.Count)];
        }
        return 0;
    }
}
