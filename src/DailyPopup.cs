/*
 * Displays the daily ticket count and claims the daily rewards through the reward manager. The
 * items are granted locally only after the claim succeeds.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;

public class DailyPopup : GameMenu
{
    [SerializeField] TextMeshProUGUI    m_txtTitle = null;
    List<GameInventory.GameItem>        m_dailyItems = null;

    public void Init(List<GameInventory.GameItem> dailyItems)
    {
        m_dailyItems = dailyItems;
        // The title uses the first item's value, so the list must hold at least one item.
        int nDailyTicketCount = dailyItems[0].nValue;
        string sPopupTitle = m_pGame.langManager.GetString("str_notif_dailyTicket_desc");
        // Swaps the %VALUE% placeholder for the count wrapped in a colour tag.
        m_txtTitle.text = sPopupTitle.Replace("%VALUE%", "<color #0fffa6>" + nDailyTicketCount + "</color>");
    }

    public void OnClaim()
    {
        // Adding the daily tickets to the user's inventory should be done as a post-action to avoid possible issues caused by multiple asynchronous requests
        m_pGame.dailyRewardManager.ClaimDailyRewards(OnRewardClaimed);
    }

    void OnRewardClaimed(NetworkManager.RequestError eError)
    {
        if (eError == NetworkManager.RequestError.None)
        {
            if (m_dailyItems != null)
            {
                GameInventory.GameItem[] dailyItemsArray = m_dailyItems.ToArray();
                m_pGame.GiveRewards(ref dailyItemsArray, "Daily", "DailyTickets", "Daily", false, false);
            }
            ClosePopup(true);
        }
        else if (eError == NetworkManager.RequestError.OperationDenied)
        {
            m_pGame.context.currentMenu.OpenPopup<GenericInfoPopup>(GameEnums.MenuPrefab.GenericInfoPopup, (GenericInfoPopup menu) =>
            {
                string title = lwSingleton<lwLanguageManager>.instance.GetString("str_th_alreadyClaimed");
                menu.SetTitle(title);
                ClosePopup(true);
            }, "Popup");
        }
    }
}
