/*
 * Shows a single shop context in a popup. Init registers get-items and buy callbacks and requests
 * one context; the first reply creates one group view, and a successful purchase closes the popup.
 * Replies after the group exists are ignored, and OnDestroy removes both callbacks.
 */
using UnityEngine;

public class ShopPopupMenu : GameMenu
{
	public RectTransform m_rtContent;
	public GameObject m_goShopGroup;

	public RectTransform m_rtPanel;

	private GameObject m_goInstanceGroup;

	public void Init(ShopManager.ContextType context)
	{
		base.Init ();
		m_pGame.shop.AddGetItemsCallback (OnGetItems);
		m_pGame.shop.AddBuyItemCallback (OnBuyItems);
		m_pGame.shop.GetItems (context);

		// For MultiplayerTicket, only the panel height changes, to 1080; the width is kept.
		if (context == ShopManager.ContextType.MultiplayerTicket)
			m_rtPanel.sizeDelta = new Vector2 (m_rtPanel.sizeDelta.x, 1080f);
	}

	protected override void OnDestroy ()
	{
		m_pGame.shop.RemoveGetItemsCallback (OnGetItems);
		m_pGame.shop.RemoveBuyItemCallback (OnBuyItems);

		base.OnDestroy ();
	}

	private void OnGetItems(string [] sContextIds, ShopManager.ShopContext[] shopContexts)
	{
		if (m_goInstanceGroup != null)
			return;

		GameObject go;
		go = Instantiate (m_goShopGroup);
		lwTools.SetParent (go.transform, m_rtContent, Vector3.zero, Vector3.one);
		ShopGroupView view = go.GetComponent<ShopGroupView>();
		// Only the first context in the reply is shown, and the view gets no owning ShopMenu.
		view.Init (shopContexts [0], null);
		m_goInstanceGroup = go;
	}

	private void OnBuyItems(ShopManager.ShopInfo shopInfo, bool bBought)
	{
		if (bBought) {
			ClosePopup (true);
		}
	}
}
