/*
 * Chest popup: on top of the base title and price, it reads the chest type from the first reward
 * and asks the chest reward manager for value ranges of coins, cards by index and tickets. The
 * texts show the coin range, the upper bound of the total card count, the ticket range or no
 * ticket row at all, and one guarantee line per card index whose lower bound is above zero. The
 * chest picture comes from a sprite array chosen by the model's image index.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopItemPopupChest : ShopItemPopup
{
    public TextMeshProUGUI m_txtCoins;
    public TextMeshProUGUI m_txtCards;
    public TextMeshProUGUI m_txtTickets;
    public TextMeshProUGUI m_txtCardsGuarantee;
    public Image m_imgItem;

    [Header("Sprites references")]
    public Sprite[] m_spriteChests;

    [Header("Localization")]
    [SerializeField]
    private string m_guaranteedMessage;

    public override void Init(ShopItemModel itemModel, ShopManager.ShopInfo itemInfo, ShopManager.ShopContext shopContext, Action onPurchaseCbk)
    {
        base.Init(itemModel, itemInfo, shopContext, onPurchaseCbk);

        GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;

        // The index of the first reward is taken as the chest type for every lookup below.
        GameInventory.Chest chestType = (GameInventory.Chest)itemInfo.itemsGet[0].nIndex;

        Vec2i vCoinsAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Currency, 1);

        Vec2i vCommonCardAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Card, 0);
        Vec2i vRareCardAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Card, 1);
        Vec2i vEpicCardAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Card, 2);
        Vec2i vLegandaryCardAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Card, 3);
        Vec2i vTotalCardAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Card, 4);

        Vec2i vTicketsAmount = gs.chestRewardManager.GetItemValueRange(chestType, GameInventory.ItemType.Ticket, 0);

        // Combines the ranges of indexes 0 to 3 onto the range of index 4; only its y is shown,
        // e.g. y values 1, 1, 1, 0 and 2 give "5".
        vTotalCardAmount = vTotalCardAmount + vCommonCardAmount + vRareCardAmount + vEpicCardAmount + vLegandaryCardAmount;

        m_txtCoins.text = SelreniaTools.GetRangeString(vCoinsAmount);
        m_txtCards.text = vTotalCardAmount.y.ToString();

        // Tickets with an upper bound of 0 remove the whole parent object of the ticket text, not
        // just the text.
        if (vTicketsAmount.y > 0)
        {
            m_txtTickets.text = SelreniaTools.GetRangeString(vTicketsAmount);
        }
        else
        {
            Destroy(m_txtTickets.transform.parent.gameObject);
        }

        // Each card index with a lower bound x above zero adds a line "x name message", with a
        // newline only between lines, e.g. x = 2 for Common and 1 for Rare give two lines starting
        // "2" and "1".
        string guaranteeCards = string.Empty;

        if (vCommonCardAmount.x > 0)
        {
            if (!string.IsNullOrEmpty(guaranteeCards))
                guaranteeCards += "\n";

            guaranteeCards += vCommonCardAmount.x;

            // The second argument asks for the plural rarity name when more than one card is
            // guaranteed.
            guaranteeCards += string.Empty + " " + SelreniaTools.GetCardRarityName(GameInventory.Card.Common, vCommonCardAmount.x > 1) + " " + lang.GetString(m_guaranteedMessage);
        }


        if (vRareCardAmount.x > 0)
        {
            if (!string.IsNullOrEmpty(guaranteeCards))
                guaranteeCards += "\n";

            guaranteeCards += vRareCardAmount.x;

            guaranteeCards += string.Empty + " " + SelreniaTools.GetCardRarityName(GameInventory.Card.Rare, vRareCardAmount.x > 1) + " " + lang.GetString(m_guaranteedMessage);
        }

        if (vEpicCardAmount.x > 0)
        {

            if (!string.IsNullOrEmpty(guaranteeCards))
                guaranteeCards += "\n";

            guaranteeCards += vEpicCardAmount.x;

            guaranteeCards += string.Empty + " " + SelreniaTools.GetCardRarityName(GameInventory.Card.Epic, vEpicCardAmount.x > 1) + " " + lang.GetString(m_guaranteedMessage);
        }

        if (vLegandaryCardAmount.x > 0)
        {

            if (!string.IsNullOrEmpty(guaranteeCards))
                guaranteeCards += "\n";

            guaranteeCards += vLegandaryCardAmount.x;

            guaranteeCards += string.Empty + " " + SelreniaTools.GetCardRarityName(GameInventory.Card.Legendary, vLegandaryCardAmount.x > 1) + " " + lang.GetString(m_guaranteedMessage);
        }

        m_txtCardsGuarantee.text = guaranteeCards;

        // The sprite index comes from the model's image index 0 and must be within m_spriteChests.
        m_imgItem.sprite = m_spriteChests[m_itemModel.GetItemImageIndex(0)];

        m_txtTitle.gameObject.SetActive(true);
    }
}
