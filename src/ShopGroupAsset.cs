/*
 * Groups shop items under a localized name key and a ShopMenuItemType, exposing the item count and
 * index-based access.
 */
using UnityEngine;
using static GameEnums;

[CreateAssetMenu(fileName = "new ShopItemGroup", menuName = "Selrenia/Shop/Group")]
public class ShopGroupAsset : ScriptableObject {
	[SerializeField] private string m_nameLocalizedKey;
	[SerializeField] private ShopItemAsset[] m_shopItems = null;
	[SerializeField] private ShopMenuItemType m_groupType;

    public string nameLocalizationKey {
		get {
			return m_nameLocalizedKey;
		}
	}

	public int shopItemsCount {
		get {
			// A null item array counts as zero items, so callers can loop to shopItemsCount
			// safely.
			return m_shopItems == null ? 0 : m_shopItems.Length;
		}
	}

	public ShopMenuItemType getGroupType{
		get{
			return m_groupType;
		}
	}

	/// <summary>
	/// Valid indices run from 0 to shopItemsCount - 1, and only the array's own range check
	/// applies.
	/// </summary>
	public ShopItemAsset GetShopItem(int index) {
		return m_shopItems[index];
	}
}
