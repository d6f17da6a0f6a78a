/*
 * Loads the shop's sprite arrays once, at construction, and maps shop items to a sprite and a
 * display name. GetShopItemSprite chooses an array by item type and index.
 * GetShopItemLocalizedName builds a localization key from the item's first granted item.
 * GetClosestCurrencyPackIndex looks up currency packs through the game's shop.
 */
using UnityEngine;

public class ShopItemManager
{
    private SpriteArray m_gemsSpriteArray;
    private SpriteArray m_coinsSpriteArray;
    private SpriteArray m_chestsSpriteArray;
    private SpriteArray m_shufflesSpriteArray;
    private SpriteArray m_multiplayerTicketSpriteArray;

    public ShopItemManager()
    {
        // Each array comes from the same asset group under its own path; the chest and ticket
        // arrays have no getter and are used only inside this class.
        m_gemsSpriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Shop_Sprites", "Menus/Sprites/GemsSprites");
        m_coinsSpriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Shop_Sprites", "Menus/Sprites/CoinsSprites");
        m_chestsSpriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Shop_Sprites", "Menus/Sprites/ChestSprites");
        m_shufflesSpriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Shop_Sprites", "Menus/Sprites/ShufflesSprites");
        m_multiplayerTicketSpriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Shop_Sprites", "Menus/Sprites/MultiplayerTicketsSprites");
    }

    public SpriteArray gemsSpriteArray { get { return m_gemsSpriteArray; } }
    public SpriteArray coinsSpriteArray { get { return m_coinsSpriteArray; } }
    public SpriteArray shufflesSpriteArray { get { return m_shufflesSpriteArray; } }


    public int GetClosestCurrencyPackIndex(ShopManager.ContextType eCurrency, int nQuantity)
    {
        // The currency enum's name is the context key, and only the first returned context is
        // used.
        ShopManager.ShopContext pCurrencyContext = lwSingletonMonoBehaviour<GameSingleton>.instance.shop.GetLocalItems(new string[] { eCurrency.ToString() })[0];
        int nClosestIndex = 0;

        // Returns the last pack in list order whose first granted amount is below nQuantity, or 0
        // when none is. Example: packs of 100, 500 and 1200 with a quantity of 600 give index 1.
        for (int i = 0; i < pCurrencyContext.shopInfos.Count; ++i)
        {
            if (pCurrencyContext.shopInfos[i].itemsGet[0].nValue < nQuantity)
            {
                nClosestIndex = i;
            };
        }

        return nClosestIndex;
    }

    public Sprite GetShopItemSprite(GameInventory.GameItem item, int nIndex)
    {
        switch (item.eType)
        {
            case GameInventory.ItemType.Currency:
                switch (item.nIndex)
                {
                    case (int)GameInventory.Currency.Real:
                        return m_gemsSpriteArray[nIndex];
                    case (int)GameInventory.Currency.Virtual:
                        return m_coinsSpriteArray[nIndex];
                }
                break;
            case GameInventory.ItemType.Chest:
                // Chests pick their sprite by the item's own index minus one, so chest index 1
                // takes sprite 0, and nIndex is not used.
                return m_chestsSpriteArray[item.nIndex - 1];
            case GameInventory.ItemType.Shuffle:
                return m_shufflesSpriteArray[nIndex];
            case GameInventory.ItemType.Ticket:
                switch (item.nIndex)
                {
                    case (int)GameInventory.Ticket.Multiplayer:
                        return m_multiplayerTicketSpriteArray[nIndex];
                }
                break;
        }
        // Other types, and currency or ticket indices without a matching case, give null.
        return null;
    }

    public string GetShopItemLocalizedName(ShopItemModel itemModel)
    {
        lwLanguageManager langManager = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;

        // An explicit text id on the shop item takes precedence over any derived key.
        if (!string.IsNullOrEmpty(itemModel.shopItemInfo.sTextId))
            return langManager.GetString(itemModel.shopItemInfo.sTextId);

        GameInventory.GameItem item = itemModel.shopItemInfo.itemsGet[0];

        // Fallback key naming the item type and index, kept when no branch below sets one.
        string sTextKey = "undefined shop item name " + item.eType + " " + item.nIndex;

        if (item.eType == GameInventory.ItemType.Chest)
        {
            sTextKey = GameParams.localizationKeys.GetChestRarityLocalizedKey((GameInventory.Chest)item.nIndex);
        }
        else if (item.eType == GameInventory.ItemType.Currency)
        {
            switch (item.nIndex)
            {
                case (int)GameInventory.Currency.Real:
                    // Gem and coin names are chosen by the item's first image index, so each pack
                    // image has its own name key.
                    sTextKey = GameParams.localizationKeys.GetShopGemsLocalizedKey(itemModel.GetItemImageIndex(0));
                    break;
                case (int)GameInventory.Currency.Virtual:
                    sTextKey = GameParams.localizationKeys.GetShopCoinsLocalizedKey(itemModel.GetItemImageIndex(0));
                    break;
                case (int)GameInventory.Currency.VirtualDoubler:
                    sTextKey = GameParams.localizationKeys.shopCoinsDoubler;
                    break;
            }
        }
        else if (item.eType == GameInventory.ItemType.Shuffle)
        {
            switch (item.nIndex)
            {
                case (int)GameInventory.Shuffle.Premium:
                    sTextKey = GameParams.localizationKeys.shopPremiumShuffle;
                    break;
            }
        }
        else if (item.eType == GameInventory.ItemType.Ticket)
        {
            sTextKey = GameParams.localizationKeys.GetShopTicketsLocalizedKey(itemModel.GetItemImageIndex(0));
        }

        // When the key has no entry, the key text itself is returned, so unmapped items show their
        // raw key.
        return langManager.HasStringKey(sTextKey) ? langManager.GetString(sTextKey) : sTextKey;
    }
}
