/*
 * Schedules local notifications for when each timed reward becomes available again: a chest, a
 * free shuffle, the next objective and the daily reward. Setup reads each system's target time and
 * subtracts the current time from UnbiasedTime. It passes the remaining seconds as milliseconds to
 * Send, which forwards them to LocalNotif. Each kind uses its NotifType value as the notification
 * id, which lets CancelAll, called from Init, clear them all by counting up to Count.
 */
using UnityEngine;

public class NotifManager
{
    public enum NotifType
    {
        Chest,
        Shuffle,
        Objective,
        Daily,

        /// <summary>
        /// Count must stay last, because CancelAll cancels ids 0 up to Count minus one; new kinds
        /// go above it.
        /// </summary>
        Count
    }

    public void Init(bool bRegister)
    {
        CancelAll();
    }

    public void Register()
    {
    }

    public void Setup()
    {
        GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;

        // CHEST
        uint nChestNotif = game.chestSlotManager.GetWaitingTimeLeft();
        // The chest value is already a remaining time, so it is scaled straight to milliseconds;
        // zero means nothing is waiting and nothing is sent.
        if (nChestNotif > 0)
        {
            string sChestTitle = game.langManager.GetString(GameParams.localizationKeys.notifChestAvailableTitle);
            string sChestDesc = game.langManager.GetString(GameParams.localizationKeys.notifChestAvailableDesc);
            Send((int)NotifType.Chest, sChestTitle, sChestDesc, (int)nChestNotif * 1000);
        }

        uint nActualTime = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();

        // SHUFFLE
        int nTmpFreeShuffleCount;
        uint nNextFreeShuffleTime = game.shuffleManager.GetNextFreeTimer(out nTmpFreeShuffleCount);
        bool bShuffleUnlocked = game.tutoManager.bShuffleUnlocked;
        // Zero stands for no pending timer, and a time already reached is skipped. Example: next
        // free shuffle at 1000 with now at 940 gives 60 seconds, sent as 60000 ms.
        if (bShuffleUnlocked && nNextFreeShuffleTime != 0 && nActualTime < nNextFreeShuffleTime)
        {
            int nFS = (int)(nNextFreeShuffleTime - nActualTime);
            string sShuffleTitle = game.langManager.GetString(GameParams.localizationKeys.notifShuffleAvailableTitle);
            string sShuffleDesc = game.langManager.GetString(GameParams.localizationKeys.notifShuffleAvailableDesc);
            Send((int)NotifType.Shuffle, sShuffleTitle, sShuffleDesc, nFS * 1000);
        }

        // Objectives
        if (game.save.m_nNextObjectiveTime != 0 && nActualTime < game.save.m_nNextObjectiveTime)
        {
            int nQ = (int)(game.save.m_nNextObjectiveTime - nActualTime);

            // The wording depends on whether a quest is still in progress or a new one will
            // arrive.
            bool bHasQuest = game.objectives.HasUncompletedProgress(ObjectiveManager.ObjectiveCategory.Quest);

            string sQuestTitle = game.langManager.GetString(bHasQuest ? GameParams.localizationKeys.notifHasQuestTitle : GameParams.localizationKeys.notifNewQuestTitle);
            string sQuestDesc = game.langManager.GetString(bHasQuest ? GameParams.localizationKeys.notifHasQuestDesc : GameParams.localizationKeys.notifNewQuestDesc);
            Send((int)NotifType.Objective, sQuestTitle, sQuestDesc, nQ * 1000);
        }

        // Daily reward
        if (game.tutoManager.IsMultiUnlocked())
        {
            uint nDailyRewTime = game.dailyRewardManager.nNextDailyRewardTime;
            if (nDailyRewTime > 0 && nActualTime < nDailyRewTime)
            {
                int nS = (int)(nDailyRewTime - nActualTime);

                string sQuestTitle = game.langManager.GetString(GameParams.localizationKeys.notifDailyAvailableTitle);
                string sQuestDesc = game.langManager.GetString(GameParams.localizationKeys.notifDailyAvailableDesc);
                Send((int)NotifType.Daily, sQuestTitle, sQuestDesc, nS * 1000);
            }
        }
    }

    public void CancelAll()
    {
        for (int i = 0; i < (int)NotifType.Count; ++i)
        {
            LocalNotif.CancelNotification(i);
        }
    }

    private void Send(int nId, string sTitle, string sDescription, int nTimeMs)
    {
        // A null or empty title drops the notification instead of scheduling it.
        if (string.IsNullOrEmpty(sTitle))
        {
            return;
        }

        LocalNotif.SendNotification(nId, sTitle, sDescription, nTimeMs);
    }

    private void ClearBadgeNumber()
    {
    }
}
