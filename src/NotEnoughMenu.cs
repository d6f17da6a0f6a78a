/*
 * Shows the not-enough popup for gems, coins or multiplayer tickets and wires its confirm button
 * to the matching action. Init picks the title, image and listener from the item type and subtype.
 * Gems and tickets lead to their shops, while coins offer to cover the shortfall with gems.
 * ConvertSoftCurrency buys the pending item when the player has enough gems; otherwise it opens a
 * not-enough popup for gems, passing along the same additional data.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NotEnoughMenu : GameMenu
{
    [Header("Not Enough Menu")]
    /// <summary>
    /// Popup title "You don't have enough currency!"
    /// </summary>
    [SerializeField]
    private lwLocalizedTextMP m_textPopupTitle;

    /// <summary>
    /// Conversion button
    /// </summary>
    [SerializeField]
    private Button m_buttonYes;

    /// <summary>
    /// Gems value
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_txtButton;

    /// <summary>
    /// Needed result
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_txtMainText;

    [SerializeField]
    private Image m_imgMain;

    [Header("Sprite References")]
    [SerializeField]
    private Sprite m_spriteCoins;

    [SerializeField]
    private Sprite m_spriteGems;

    [SerializeField]
    private Sprite m_spriteTickets;

    /// <summary>
    /// TextID
    /// </summary>
    [Header("Localization")]
    [SerializeField]
    private string m_notEnoughGemsTitle;

    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_notEnoughCoinsTitle;

    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_notEnoughTicketsTitle;

    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_sTextIdCompensation;

    /// <summary>
    /// Set only in the coin case; its first spend item is the price that the gem conversion must
    /// cover.
    /// </summary>
    ShopManager.ShopInfo m_itemInfo;

    /// <summary>
    /// Coin shortfall computed once in Init and reused for both the gem price label and the
    /// purchase, so the shown price and the charged conversion match.
    /// </summary>
    int m_nMissingCoins;

    /// <summary>
    /// Passed unchanged to the shop purchase and to any follow-up gems popup.
    /// </summary>
    string m_sAdditionalData = string.Empty;

    public void Init(GameInventory.ItemType itemType, int nSubType, ShopManager.ShopInfo itemInfo, string sAdditionalData = "")
    {
        m_sAdditionalData = sAdditionalData;
        // Type and subtype pairs not listed here keep the default title and image and add no
        // listener to the confirm button.
        if (itemType == GameInventory.ItemType.Currency)
        {
            switch ((GameInventory.Currency)nSubType)
            {
                case GameInventory.Currency.Real:
                    {
                        m_textPopupTitle.SetTextId(m_notEnoughGemsTitle);
                        m_buttonYes.onClick.AddListener(OpenHardCurrency);
                        m_imgMain.sprite = m_spriteGems;
                        break;
                    }
                case GameInventory.Currency.Virtual:
                    {
                        m_textPopupTitle.SetTextId(m_notEnoughCoinsTitle);
                        m_itemInfo = itemInfo;
                        m_buttonYes.onClick.AddListener(ConvertSoftCurrency);

                        // Only the first spend item is checked, so for an item priced in several
                        // currencies only the first one counts.
                        m_nMissingCoins = m_pGame.inventory.GetItemsDelta(m_itemInfo.itemsSpend[0]);

                        // The label is the gem cost of the shortfall followed by an inline gem
                        // sprite tag; if the conversion gives 4, it reads 4 and then the icon.
                        m_txtButton.text = GameParams.ConvertCoinsToGems(m_nMissingCoins) + "<sprite name=RealCurrency>";
						m_txtMainText.text = m_pGame.langManager.GetString(m_sTextIdCompensation);
                        m_imgMain.sprite = m_spriteCoins;
                        break;
                    }
            }
        }
        else if (itemType == GameInventory.ItemType.Ticket)
        {
            switch ((GameInventory.Ticket)nSubType)
            {
                case GameInventory.Ticket.Multiplayer:
                    {
                        m_textPopupTitle.SetTextId(m_notEnoughTicketsTitle);
                        m_buttonYes.onClick.AddListener(OpenTickets);
                        m_imgMain.sprite = m_spriteTickets;
                        break;
                    }
            }
        }

        // Places the popup on the Popup sorting layer at order 500.
        SelreniaTools.SetSorting(gameObject, "Popup", 500, true);
    }

    public void ClosePopup()
    {
        ClosePopup(true);
    }

    void OpenHardCurrency()
    {
        // Each confirm handler closes the popup first, then plays the accept sound and opens its
        // target.
        ClosePopup(true);

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.GeneralAccept, false, true);
        lwSingletonMonoBehaviour<GameSingleton>.instance.OpenGemsShop();
    }

    void OpenTickets()
    {
        ClosePopup(true);

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.GeneralAccept, false, true);
        lwSingletonMonoBehaviour<GameSingleton>.instance.OpenTicketShop();
        //need to show the player his tickets
        lwSingletonMonoBehaviour<GameSingleton>.instance.headMenu.PlayState(HeadMenu.AnimState.Show);
    }

    void ConvertSoftCurrency()
    {
        ClosePopup(true);

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.GeneralAccept, false, true);

        GameInventory.GameItem gemItem = new GameInventory.GameItem(GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, GameParams.ConvertCoinsToGems(m_nMissingCoins), GameInventory.ItemSource.InApp);
        // The gem cost uses the same conversion as the label. With enough gems the item is bought,
        // with the coin shortfall passed as an unsigned amount; otherwise the gems popup opens
        // with no item info.
        if (m_pGame.inventory.HasItems(gemItem))
        {
            m_pGame.shop.BuyItem(m_itemInfo.sItemId, string.Empty, m_sAdditionalData, (uint)m_nMissingCoins);
        }
        else
        {
            m_pGame.OpenNotEnoughMenu(GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, null, m_sAdditionalData);
        }
    }
}
