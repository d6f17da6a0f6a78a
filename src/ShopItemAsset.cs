/*
 * Stores the name and description localization keys for one shop item.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new ShopItem", menuName = "Selrenia/Shop/ShopItem")]
public class ShopItemAsset : ScriptableObject {
	[SerializeField] private string m_nameLocalizedKey;
	[SerializeField] private string m_descriptionLocalizedKey;

	public string nameLocalizedKey {
		get {
			return m_nameLocalizedKey;
		}
	}

	public string descriptionLocalizedKey {
		get {
			return m_descriptionLocalizedKey;
		}
	}
}
