/*
 * Builds one shop section for a shop context: it filters the context's items, clones a template
 * row as often as needed, fills each clone with item views, and keeps the title in sync with the
 * current language. Init is the entry point and must run before anything else, because it sets the
 * context and menu that the virtual hooks read. Item views report their removal through
 * OnItemDestroyed, which empties rows and finally removes the whole group. Subclasses change which
 * items are shown and how each view is created by overriding GetDisplayableItems and CreateItem.
 */
using System.Collections.Generic;

using UnityEngine;

using TMPro;

public class ShopGroupView : MonoBehaviour
{
    public GameObject m_goShopItemPrefab;
    public GameObject m_goRow;

    /// <summary>
    /// Every row holds at most this many item views; both the row count and each item's row index
    /// are derived from it.
    /// </summary>
    public int m_nItemsPerRow = 3;

    public TextMeshProUGUI      m_txtTitle;

    public RectTransform m_rtContent;
    
    //  Ivars
    private Dictionary<GameObject, List<ShopItemView>> m_rowsDic = new Dictionary<GameObject, List<ShopItemView>>();
    /// <summary>
    /// Holds only the cloned rows, in creation order, so the position in the list is the row index
    /// used in InitItems; the hidden template row lives in m_rowsDic but not here.
    /// </summary>
    private List<GameObject> m_rows = new List<GameObject>();

    [SerializeField]
    [Header("Localization")]
    private ShopContextTextArray m_shopContextTexts;

    protected ShopManager.ShopContext m_shopContext = null;
    protected ShopMenu m_shopMenu;

    /// <summary>
    /// Maps each shop context type to the localization key used for the group title.
    /// </summary>
    [System.Serializable]
    class ShopContextTextArray : lwEnumArray<ShopManager.ContextType, string> { }

    public ShopManager.ShopContext shopContext { get { return m_shopContext; } }

    // Use this for initialization
    public void Init(ShopManager.ShopContext shopContext, ShopMenu shopMenu)
    {
        // The GameObject is renamed from the context id, e.g. an id "Gems" gives
        // "GemsShopGroupView".
        name = shopContext.sContextId + "ShopGroupView";

        m_shopContext = shopContext;
        m_shopMenu = shopMenu;

        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;

        // Subscribes so the title is rewritten whenever the language changes; OnDestroy removes
        // this handler again.
        lang.m_onLanguageChangedEvent += WriteLanguageDependentTexts;

        // Registers the template row with an empty list; OnItemDestroyed relies on this entry to
        // tell when only the template is left.
        m_rowsDic.Add(m_goRow, new List<ShopItemView>());

        InitItems(shopContext);

        WriteLanguageDependentTexts();
    }

    protected virtual void WriteLanguageDependentTexts()
    {
        if(m_txtTitle != null)
        {
            m_txtTitle.text = GetShopGroupLocalizedName(shopContext.sContextId);
        }
    }

    protected virtual void InitItems(ShopManager.ShopContext shopContext)
    {
        List<ShopManager.ShopInfo> displayableItems = GetDisplayableItems(shopContext);
        // Rounds up so a partial last row still gets a row, e.g. 7 items at 3 per row give
        // ceil(2.33) = 3 rows.
        int nRows = Mathf.CeilToInt(displayableItems.Count / (float)m_nItemsPerRow);
        for(int i = 0; i < nRows; i ++)
        {
            GameObject go = GameObject.Instantiate(m_goRow);

            // Each clone goes under the template's parent, so the clones line up in the same
            // layout as the template.
            lwTools.SetParent(go.transform, m_goRow.transform.parent, Vector2.zero, Vector3.one);

            m_rowsDic.Add(go, new List<ShopItemView>());

            m_rows.Add(go);
        }

        // The template itself is hidden; only the clones show items.
        m_goRow.SetActive(false);

        for (int i = 0; i < displayableItems.Count; i ++)
        {
            try
            {
                ShopManager.ShopInfo info = displayableItems[i];
                // Items fill rows in order, e.g. with 3 per row, item 6 goes to row floor(6 / 3) =
                // 2.
                int rowIndex = Mathf.FloorToInt(i / (float)m_nItemsPerRow);

                m_rowsDic[m_rows[rowIndex]].Add(CreateItem(info, m_rows[rowIndex].GetComponent<RectTransform>()));
            }
            catch(System.Exception ex)
            {
                // An error from one item is logged and the loop goes on, so the remaining items
                // are still built.
                Debug.LogError(ex);
            }
        }
    }

    protected virtual List<ShopManager.ShopInfo> GetDisplayableItems(ShopManager.ShopContext shopContext)
    {
        List<ShopManager.ShopInfo> items = new List<ShopManager.ShopInfo>();

        foreach (ShopManager.ShopInfo shopInfo in shopContext.shopInfos)
        {
            // An item is kept when it can be bought or is an in-app purchase, and it is either not
            // unique or its unique purchase has a count of zero in the inventory.
            if ((shopInfo.IsBuyable() || shopInfo.IsInApp()) && (shopInfo.eUnique == 0 || lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.GetItemValue(GameInventory.ItemType.UniquePurchase, (int)shopInfo.eUnique) == 0))
            {
                items.Add(shopInfo);
            }
        }

        if(items.Count == 0)
        {
            // With nothing to show, the group destroys itself; the empty list is still returned,
            // so InitItems builds no rows.
            Destroy(gameObject);
        }

        return items;
    }

    protected virtual void OnDestroy()
    {
        // The singleton is checked first so the handler is only removed when a game instance is
        // still valid.
        if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
        {
            GameSingleton gs = lwSingletonMonoBehaviour<GameSingleton>.instance;

            if (gs.langManager != null)
            {
                gs.langManager.m_onLanguageChangedEvent -= WriteLanguageDependentTexts;
            }
        }

        if (m_shopMenu != null)
        {
            m_shopMenu.OnGroupViewDestroyed(this);
        }
    }

    private string GetShopGroupLocalizedName(string sContextId)
    {
        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;

        // The context id is parsed to its enum type, which then selects the localization key.
        ShopManager.ContextType eType = ShopManager.ParseContext(sContextId);
        string loc_key = m_shopContextTexts[eType];

        if(lang.HasStringKey(loc_key))
        {
            return lang.GetString(loc_key);
        }

        // Fallback text when the language manager has no string for the key.
        return "undefined shop group name";
    }

    public virtual ShopItemView CreateItem(ShopManager.ShopInfo info, RectTransform container)
    {
        ShopItemView shopItem = GameObject.Instantiate(m_goShopItemPrefab).GetComponent<ShopItemView>();

        // The base view passes -1 as the item index; ShopGroupViewAds passes a running counter
        // instead.
        shopItem.Init(info, m_shopContext, this, -1);

        lwTools.SetParent(shopItem.transform, container, Vector3.zero, Vector3.one);

        return shopItem;
    }

    public virtual void OnItemDestroyed(ShopItemView shopItem)
    {
        foreach(KeyValuePair<GameObject, List<ShopItemView>> kvp in m_rowsDic)
        {
            if(kvp.Value.Contains(shopItem))
            {
                // After removing the item, an emptied row is destroyed and dropped from the
                // dictionary; otherwise ShopMenu is told about the removed view.
                kvp.Value.Remove(shopItem);

                if(kvp.Value.Count == 0)
                {
                    // A row emptied of items is removed; the group goes once only the hidden
                    // template entry remains.
                    Destroy(kvp.Key);

                    m_rowsDic.Remove(kvp.Key);

                    if(m_rowsDic.Count == 0 || (m_rowsDic.Count == 1 && m_rowsDic.ContainsKey(m_goRow)))
                    {
                        Destroy(gameObject);
                    }
                }
                else
                {
                    if(m_shopMenu != null)
                    {
                        m_shopMenu.OnItemViewDestroyed(this, shopItem);
                    }
                }

                // Leaves the loop at once: an item sits in one row only, and going on enumerating
                // after m_rowsDic.Remove would throw for a modified collection.
                break;
            }
        }
    }

    void OnEnable()
    {
        if(m_shopMenu != null)
        {
            // m_shopMenu is still null when this runs before Init, so the scroll position is only
            // recalculated once a menu is known.
            m_shopMenu.RecalculateScrollPosition();
        }
    }
}
