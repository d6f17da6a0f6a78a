/*
 * Keeps the pending daily reward items and the Unix time at which the next daily reward becomes
 * available, both filled from server data in Deserialize. ClaimDailyRewards sends a claim request
 * and stores a one-shot callback. The network result handler then recomputes the next reward time
 * from the reply and passes the request's error to that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardManager
{
    private List<GameInventory.GameItem> m_dailyItems = new List<GameInventory.GameItem>();
    private uint m_nNextDailyRewardTime;
    private GameSingleton m_pGame;
    private Action<NetworkManager.RequestError> m_onRewardClaimedCbk;

    public DailyRewardManager()
    {
        // Needs the game singleton and its network manager to exist when constructed, and
        // subscribes to network results here.
        m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
        m_pGame.network.AddResultCallback(OnNetworkEvent);
    }

    public uint nNextDailyRewardTime
    {
        get { return m_nNextDailyRewardTime; }
    }

    public void Reset()
    {
        // A time of 0 means unset, so after Reset IsNewDailyRewardAvailable returns false.
        m_nNextDailyRewardTime = 0;
        m_dailyItems.Clear();
    }

    public void Deserialize(uint nTimeLeft, List<object> oItems)
    {
        // The remaining duration is turned into an absolute timestamp, and 0 stays 0; with now at
        // 1000 and nTimeLeft 60, the stored time is 1060.
        m_nNextDailyRewardTime = nTimeLeft > 0 ? lwTools.GetTimeSinceUnixEpoch() + nTimeLeft : 0;

        m_dailyItems.Clear();
        if (oItems != null)
        {
            for (int i = 0; i < oItems.Count; i++)
            {
                m_dailyItems.Add(new GameInventory.GameItem(oItems[i] as Dictionary<string, object>));
            }

            // The foot menu is refreshed only when at least one item arrived and the menu exists.
            if (m_dailyItems.Count > 0 && m_pGame.footMenu != null)
            {
                m_pGame.footMenu.UpdateMultiNotification();
            }
        }
    }

    public bool IsNewDailyRewardAvailable()
    {
        // True only once a timestamp is set and the current time has passed it.
        return m_nNextDailyRewardTime > 0 && lwTools.GetTimeSinceUnixEpoch() > m_nNextDailyRewardTime;
    }

    public bool HasDailyRewards()
    {
        return m_dailyItems.Count > 0;
    }

    public List<GameInventory.GameItem> GetAndClearDailyItems()
    {
        // A copy is returned so the caller keeps the items after the internal list is cleared.
        List<GameInventory.GameItem> items = new List<GameInventory.GameItem>(m_dailyItems);
        m_dailyItems.Clear();

        return items;
    }

    public void ClaimDailyRewards(Action<NetworkManager.RequestError> onRewardClaimed)
    {
        // Only one pending callback is kept, so a second claim before the reply replaces the first
        // one.
        m_onRewardClaimedCbk = onRewardClaimed;
        m_pGame.network.UserClaimDailyRewards();
    }

    private void OnNetworkEvent(NetworkManager.NetMessage msg)
    {
        switch(msg.eMethod)
        {
            case NetworkManager.RequestMethod.UserClaimDailyRewards:
            {
                if(msg.HasError() == false)
                {
                    uint nNextDailyRewardTimeLeft = msg.GetParamUInt32("nDailyRewardTimeLeft");
                    m_nNextDailyRewardTime = nNextDailyRewardTimeLeft > 0 ?
                        lwTools.GetTimeSinceUnixEpoch() + nNextDailyRewardTimeLeft : 0;
                }

                // Runs on success and on error, then is cleared so it fires only once per claim.
                if (m_onRewardClaimedCbk != null)
                {
                    m_onRewardClaimedCbk(msg.eError);
                    m_onRewardClaimedCbk = null;
                }
            } break;
        }
    }
}
