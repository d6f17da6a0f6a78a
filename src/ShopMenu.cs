/*
 * Builds the scrolling shop from grouped shop contexts. Start registers OnGetItems with the shop
 * manager and requests the locally known items, and WakeUpMenu also asks the network for the same
 * categories. OnGetItems compares each incoming context with the last stored one, decides which
 * groups need rebuilding, and RefreshContext (or its coroutine form) replaces that group's model
 * and view under m_rtContent. Three dictionaries keyed by context id string hold the latest
 * contexts, models and views. ReorderShop then puts the views in SHOP_GROUPS order, and ScrollTo
 * animates the content to a group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ShopMenu handle shop purchases buttons.
/// </summary>
public class ShopMenu : GameMenu
{
	public delegate void HasBoughtCallback (bool bBought);

	/// <summary>
	/// When true, groups are rebuilt by CoroutineRefreshContext, which waits a frame after each
	/// destroy. Otherwise all rebuilds happen within the same call.
	/// </summary>
	public bool bUseCoroutine = false;

	// Constants
	public static List<ShopManager.ContextType> SHOP_GROUPS = new List<ShopManager.ContextType> (new ShopManager.ContextType [] 
	                                                                                             { ShopManager.ContextType.Bundles
		, ShopManager.ContextType.Cards
		, ShopManager.ContextType.ChestPacks
		, ShopManager.ContextType.RealPacks
		, ShopManager.ContextType.SoftPacks
		, ShopManager.ContextType.Permanent
		, ShopManager.ContextType.MultiplayerTicket
		, ShopManager.ContextType.RareAdsShop
		, ShopManager.ContextType.AdsShop
	});

	// Properties
	[Header("Shop Menu")]
	public RectTransform m_rtContent;
	public lwScrollRect m_scrollRect;

	[Header ("AutoScroll")]
	[lwAnimationCurve]
	public AnimationCurve m_curveScroll;

	[Header("Prefabs")]
	public GameObject m_goShopGroup;
	public GameObject m_goShopGroupCounter;
	public GameObject m_goShopGroupBundles;
	public GameObject m_goShopGroupShuffles;
	public GameObject m_goShopGroupAds;
	public GameObject m_goShopGroupCards;

	/// <summary>
	/// The contexts dictionary is replaced as a whole on each accepted OnGetItems call. The model
	/// and view dictionaries are edited per id by RefreshContext.
	/// </summary>
	private Dictionary <string, ShopManager.ShopContext> m_currentShopContextsDic = new Dictionary<string, ShopManager.ShopContext> ();
	private Dictionary <string, ShopGroupModel> m_currentShopGroupModelsDic = new Dictionary<string, ShopGroupModel> ();
	private Dictionary <string, ShopGroupView> m_currentShopGroupViewsDic = new Dictionary<string, ShopGroupView> ();

	public float fAnimatedScrollDuration = 1f;
	/// <summary>
	/// Holds "TierBundle" followed by the index last chosen, or null when no tier bundle is
	/// recorded.
	/// </summary>
	private string m_sCurrentTierBundleDisplayed = null;
	private bool m_bIsDisplayingStarterBundle = false;

	/// <summary>
	/// True after an update in which bIsTuto was false, so that the next update with bIsTuto true
	/// rebuilds every group.
	/// </summary>
	private bool m_bIsTutoShop = false;

	/// <summary>
	/// Make sure to have a controller component on your game object instead of 
	/// having your UI elements calling methods of an Init.
	/// Then assign action to each button in the inspector.
	/// This way, doing any menu layout change should not make you rewrite code for your buttons
	/// </summary>
	public override void Init ()
	{
		base.Init ();
	}

	public string DecorateQuantityString (int nQuantity)
	{
		// Wraps the number in rich-text font and white color tags.
		return "<font=\"CATNorthNum\"><color=white>" + nQuantity + "</color></font>";
	}

	/// <summary>
	/// Use Start to add your game listeners
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		// The callback is registered before UpdateLocalShop, so a result delivered during that
		// request reaches OnGetItems.
		m_pGame.shopMenu = this;

		m_pGame.shop.AddGetItemsCallback (OnGetItems);

		// Refresh UI
		UpdateLocalShop ();

		if (bNeedWakeUp)
		{
			WakeUpMenu ();
		}
	}

	protected override void Awake ()
	{
		// Init base stuff
		base.Awake ();
	}

	/// <summary>
	/// Called when game menu wakes up
	/// Usefull when
	/// - Menu is shared among other parts of the app
	/// - MenuManager add/remove never removes it because it's too expensive
	/// - UI state need to be updated before showing the menu
	/// </summary>
	public override void WakeUpMenu ()
	{
		base.WakeUpMenu ();
		m_pGame.payment.CheckPriceInfos ();
		m_pGame.headMenu.ticketCounter.ShowCounter(true, true);
		UpdateShopOnline ();

        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu, 0f, null);
		m_pGame.StopSample (WatchTimers.Context.ShopMenu);

		// A special offer showing in the foot menu sends the view to the Bundles group first.
		// After that, all three offer indicators are switched off.
		if (m_pGame.footMenu.bShowsSpecialOffer) {
			ScrollTo (ShopManager.ContextType.Bundles);
		}
		m_pGame.footMenu.EnableSpecialOffer (ShopManager.SpecialOfferType.Bundle, false);
		m_pGame.footMenu.EnableSpecialOffer (ShopManager.SpecialOfferType.Sale, false);
		m_pGame.footMenu.EnableSpecialOffer (ShopManager.SpecialOfferType.ShopAd, false);


		m_pGame.save.m_bSawShop = true;

		if (!m_pGame.tutoManager.bShuffleUnlocked)
			ShowTutoHomeFinger (5f);
	}

	private void UpdateLocalShop()
	{
		m_pGame.shop.GetItems (SHOP_GROUPS.ToArray ());
	}

	private void UpdateShopOnline()
	{
		// Each group is sent as its enum name, in SHOP_GROUPS order.
		string [] sCategories = new string[SHOP_GROUPS.Count];

		for (int i = 0; i < SHOP_GROUPS.Count; i++)
		{
			sCategories [i] = SHOP_GROUPS [i].ToString ();
		}
		m_pGame.network.ShopGetItems (sCategories);
	}

	/// <summary>
	/// Called when game menu sleeps.
	/// </summary>
	public override void SleepMenu ()
	{
		base.SleepMenu ();
		m_pGame.headMenu.ticketCounter.ShowCounter(false, false);
		StopTutoHomeFinger ();
	}

	//-------------------------------------------------------------
	// Refresh methods
	//-------------------------------------------------------------
	private void RefreshContext(string sContextId, ShopManager.ShopContext shopContext)
	{
		// Nothing is rebuilt for a null or empty context, for RareAdsShop, or for an id that does
		// not parse to a SHOP_GROUPS member, since such ids become Count.
		if (shopContext == null)
			return;

		ShopManager.ContextType eContextType = lwParseTools.ParseEnumSafe (sContextId, ShopManager.ContextType.Count);

		if (!SHOP_GROUPS.Contains (eContextType) || eContextType == ShopManager.ContextType.RareAdsShop)
			return;

		if (shopContext.shopInfos.Count == 0)
			return;

		ShopGroupModel shopGroupModel = null;
		// A found model is destroyed and its key is removed. If the id is missing, a null entry is
		// added. Either way, the indexer assignment below stores the new model.
		if (m_currentShopGroupModelsDic.TryGetValue (sContextId, out shopGroupModel)) {
			if (shopGroupModel != null) {
				shopGroupModel.Destroy ();
				m_currentShopGroupModelsDic.Remove (sContextId);
			}
		} else {
			m_currentShopGroupModelsDic.Add (sContextId, null);
		}

		if (shopContext != null && shopContext.shopInfos != null) {
			m_currentShopGroupModelsDic [sContextId] = new ShopGroupModel (sContextId, shopContext.shopInfos);
		}

		ShopGroupView shopGroupView = null;
		// Any previous view object is destroyed and its key is removed before a new view is added,
		// so Add below cannot hit a duplicate key.
		if (m_currentShopGroupViewsDic.TryGetValue (sContextId, out shopGroupView)) {
			if (shopGroupView != null)
				Destroy (shopGroupView.gameObject);
			m_currentShopGroupViewsDic.Remove (sContextId);
		}

		if (shopContext != null && shopContext.shopInfos != null) {
			GameObject go;
			go = InstantiateGroup (shopContext);
			// The new group is placed with zero position and unit scale. Its sibling order is set
			// later by ReorderShop.
			lwTools.SetParent (go.transform, m_rtContent, Vector3.zero, Vector3.one);
			ShopGroupView view = go.GetComponent<ShopGroupView>();
			m_currentShopGroupViewsDic.Add (sContextId, view);
			view.Init (shopContext, this);
		}
	}

	/// <summary>
	/// Follows the same steps as RefreshContext, but yields a frame after destroying an old model
	/// or view. Unity defers object destruction to the end of the frame, so the old group is gone
	/// before the replacement is added.
	/// </summary>
	private IEnumerator CoroutineRefreshContext(string sContextId, ShopManager.ShopContext shopContext)
	{
        if (shopContext == null)
            yield break;

        ShopManager.ContextType eContextType = lwParseTools.ParseEnumSafe(sContextId, ShopManager.ContextType.Count);

        if (!SHOP_GROUPS.Contains(eContextType) || eContextType == ShopManager.ContextType.RareAdsShop)
            yield break;

        if (shopContext.shopInfos.Count == 0)
            yield break;

        ShopGroupModel shopGroupModel = null;
        if (m_currentShopGroupModelsDic.TryGetValue(sContextId, out shopGroupModel))
        {
            if (shopGroupModel != null)
            {
                shopGroupModel.Destroy();
                m_currentShopGroupModelsDic.Remove(sContextId);
                yield return null;
            }
        }
        else
        {
            m_currentShopGroupModelsDic.Add(sContextId, null);
        }

        if (shopContext != null && shopContext.shopInfos != null)
        {
            m_currentShopGroupModelsDic[sContextId] = new ShopGroupModel(sContextId, shopContext.shopInfos);
        }

        ShopGroupView shopGroupView = null;
        if (m_currentShopGroupViewsDic.TryGetValue(sContextId, out shopGroupView))
        {
            if (shopGroupView != null)
            {
                Destroy(shopGroupView.gameObject);
                yield return null;
            }
            m_currentShopGroupViewsDic.Remove(sContextId);
        }

        if (shopContext != null && shopContext.shopInfos != null)
        {
            GameObject go;
            go = InstantiateGroup(shopContext);
            lwTools.SetParent(go.transform, m_rtContent, Vector3.zero, Vector3.one);
            ShopGroupView view = go.GetComponent<ShopGroupView>();
            m_currentShopGroupViewsDic.Add(sContextId, view);
            view.Init(shopContext, this);
        }
    }

    /// <summary>
    /// Bundles, Shuffle, AdsShop and Cards each get their own prefab, and ChestPacks and Permanent
    /// share m_goShopGroup. Every other type, for example RealPacks or SoftPacks, gets the counter
    /// group.
    /// </summary>
    private GameObject InstantiateGroup(ShopManager.ShopContext shopContext)
	{
		ShopManager.ContextType eContextType = ShopManager.ParseContext (shopContext.sContextId);
		if (eContextType == ShopManager.ContextType.Bundles)
			return Instantiate (m_goShopGroupBundles);
		else if (eContextType == ShopManager.ContextType.Shuffle)
			return Instantiate (m_goShopGroupShuffles);
		else if (eContextType == ShopManager.ContextType.AdsShop)
			return Instantiate (m_goShopGroupAds);
		else if (eContextType == ShopManager.ContextType.Cards)
			return Instantiate (m_goShopGroupCards);
		else if (eContextType == ShopManager.ContextType.ChestPacks || eContextType == ShopManager.ContextType.Permanent)
			return Instantiate (m_goShopGroup);
		else
			return Instantiate (m_goShopGroupCounter);
	}

	private void OnGetItems( string [] sContextIds, ShopManager.ShopContext [] shopContexts)
	{
		// sContextIds and shopContexts are parallel arrays. A reply of any length other than
		// SHOP_GROUPS.Count is ignored completely.
		if (sContextIds.Length == SHOP_GROUPS.Count)
        {
            // bIsTuto is true when the tutorial is off or shuffle is unlocked. When it is false,
            // only the RealPacks and SoftPacks groups are rebuilt below.
            bool bIsTuto = !m_pGame.tutoManager.bTutoOn || m_pGame.tutoManager.bShuffleUnlocked;

			bool [] bRefresh = new bool[sContextIds.Length];
			for (int i = 0; i < sContextIds.Length; i++)
			{
				bRefresh [i] = true;
			}

            for(int i = 0; i < sContextIds.Length; i++)
			{
				string sContextId = sContextIds [i];
				bRefresh [i] = false;

				// An id not seen before always refreshes. A known id refreshes when either context
				// is null, including when both are null.
				if(!m_currentShopContextsDic.ContainsKey(sContextId))
				{
					bRefresh[i] = true;
				}
				else
				{
					ShopManager.ShopContext shopContextNew = shopContexts [i];
					ShopManager.ShopContext shopContextCurrent = m_currentShopContextsDic [sContextId];

					if ((shopContextNew == null && shopContextCurrent != null)
						|| (shopContextCurrent == null && shopContextNew != null)
						|| (shopContextNew == null && shopContextCurrent == null))
					{
						bRefresh [i] = true;
					}

					// CompareTo is only reached with both contexts non-null, because each null
					// case has already set the flag.
					if (!bRefresh [i] && shopContextNew.CompareTo (shopContextCurrent) != 0) {
						bRefresh [i] = true;
					}

					// The Bundles group also depends on tier locks and starter bundle state, so it
					// can refresh even when its context is unchanged.
					if (shopContextNew != null && shopContextNew.sContextId == ShopManager.ContextType.Bundles.ToString ()) {
						if (m_pGame != null && m_pGame.shop.CanDisplayTierBundle ()) {
							int nTierBundleId = 0;
							// Finds the first locked tier. iTier runs from 1 to nTierCount and
							// checks index iTier-1, so with tiers 0 and 1 unlocked and tier 2
							// locked, nTierBundleId is 2. If no tier is locked, it stays 0.
							for (int iTier = 1; iTier <= m_pGame.cardManager.nTierCount; iTier++)
							{
								if (m_pGame.cardManager.IsTierLocked (iTier - 1))
								{
									nTierBundleId = iTier - 1;
									break;
								}
							}

							if ( m_sCurrentTierBundleDisplayed != "TierBundle" + nTierBundleId)
							{
								bRefresh [i] = true;
								m_sCurrentTierBundleDisplayed = "TierBundle" + nTierBundleId;
							}
						}

						// Becoming displayable forces a refresh. The flag only latches when
						// bIsTuto is true, so with bIsTuto false every update refreshes Bundles
						// again.
						if (m_pGame.shop.CanDisplayStarterBundle ()) {
							if (!m_bIsDisplayingStarterBundle) {
                                m_bIsDisplayingStarterBundle = bIsTuto;
								bRefresh [i] = true;
							}
						} else {
							if (m_bIsDisplayingStarterBundle)
							{
								bRefresh [i] = true;
							}
							m_bIsDisplayingStarterBundle = false;
						}

						// A tier bundle that was recorded but can no longer be displayed forces
						// one refresh and clears the record.
						if (!bRefresh[i] && !string.IsNullOrEmpty (m_sCurrentTierBundleDisplayed) && !m_pGame.shop.CanDisplayTierBundle ()) {
							bRefresh [i] = true;
							m_sCurrentTierBundleDisplayed = null;
						}
					}
				}
			}

			// Stored contexts are replaced only after the comparison, so the next call compares
			// against this reply. A duplicate id in the reply makes Add throw.
			Dictionary <string, ShopManager.ShopContext> newDic = new Dictionary<string, ShopManager.ShopContext> ();
			for (int i = 0; i < sContextIds.Length; i++) {
				newDic.Add (sContextIds [i], shopContexts [i]);
			}
			m_currentShopContextsDic = newDic;

			bool bNewSale = false;
			// The previous update had bIsTuto false and this one has it true, so every group is
			// rebuilt.
			if (bIsTuto && m_bIsTutoShop) {
				for (int i = 0; i < sContextIds.Length; i++)
				{
					bRefresh [i] = true;
				}
			}
			m_bIsTutoShop = !bIsTuto;

			for (int i = 0; i < sContextIds.Length; i++)
            {
				if (bRefresh [i])
                {
                    if (!bIsTuto) {
						ShopManager.ContextType eContext = lwParseTools.ParseEnumSafe<ShopManager.ContextType> (sContextIds [i], ShopManager.ContextType.Count);
						if (eContext == ShopManager.ContextType.RealPacks || eContext == ShopManager.ContextType.SoftPacks) {
							if (!bUseCoroutine)
								RefreshContext (sContextIds [i], shopContexts [i]);
							else
								StartCoroutine (CoroutineRefreshContext (sContextIds [i], shopContexts [i]));
						}
					} else {
						if (!bUseCoroutine)
							RefreshContext(sContextIds[i], shopContexts[i]);
						else
							StartCoroutine(CoroutineRefreshContext(sContextIds[i], shopContexts[i]));
					}
					// bNewSale is set for every flagged entry, including those skipped while
					// bIsTuto is false. A flagged context with a special offer turns on the Sale
					// indicator.
					bNewSale = true;
                    if (shopContexts[i] != null && shopContexts[i].HasSpecialOffer())
                    {
                        m_pGame.footMenu.EnableSpecialOffer(ShopManager.SpecialOfferType.Sale, true);
                    }
				}
			}

			if (bNewSale) {
				ReorderShop ();
			}

			RecalculateScrollPosition ();
		}
	}

	/// <summary>
	/// Moving each existing view to the last sibling in SHOP_GROUPS order leaves the children in
	/// that order. Entries whose view was destroyed compare equal to null in Unity and are pruned.
	/// </summary>
	private void ReorderShop()
	{
		foreach (ShopManager.ContextType eType in SHOP_GROUPS) {
			string sType = eType.ToString ();
			if (m_currentShopGroupViewsDic.ContainsKey (sType)) {
				if (m_currentShopGroupViewsDic [sType] != null)
					m_currentShopGroupViewsDic [sType].transform.SetAsLastSibling ();
				else
					m_currentShopGroupViewsDic.Remove (sType);
			}
		}
	}

	/// <summary>
	/// Called when item view is destroyed
	/// </summary>
	/// <param name="itemView">Item view for item.</param>
	public void OnItemViewDestroyed(ShopGroupView groupView, ShopItemView itemView)
	{
		RecalculateScrollPosition ();
	}

	/// <summary>
	/// Called when group view is destroyed
	/// </summary>
	/// <param name="groupView">Destroyed group view.</param>
	public void OnGroupViewDestroyed(ShopGroupView groupView)
	{
		RecalculateScrollPosition ();
	}

	/// <summary>
	/// Sets an upward velocity of 5 on the scroll rect, so the scroll rect moves on its next
	/// update.
	/// </summary>
	public void RecalculateScrollPosition()
	{
		m_scrollRect.velocity = Vector2.up * 5f;
	}

	/// <summary>
	/// Returns false when there is no view for the context. Otherwise the group's anchored y,
	/// negated, becomes the content offset to scroll to. If the type is not in SHOP_GROUPS, the
	/// offset stays 0.
	/// </summary>
	public bool ScrollTo(ShopManager.ContextType eContext)
	{
		if (m_currentShopContextsDic == null)
			return false;
		
		ShopGroupView groupView = null;
		m_currentShopGroupViewsDic.TryGetValue (eContext.ToString (), out groupView);
		float fHeight = 0f;

		if (groupView == null)
			return false;

		for (int i = 0; i < SHOP_GROUPS.Count; i++) {
			if (SHOP_GROUPS [i] == eContext) {
				RectTransform rtGroup = groupView.GetComponent<RectTransform> ();
				fHeight = -rtGroup.anchoredPosition.y;
				break;
			}
		}

		StartCoroutine (AnimatedScroll (fHeight));

		return true;
	}

	public bool HasSpecialOffer()
	{
		return m_currentShopGroupViewsDic.ContainsKey(ShopManager.ContextType.Bundles.ToString());
	}

	/// <summary>
	/// The target is the group offset minus 150, capped at content height minus viewport height.
	/// For example, content 3000, viewport 1000 and a group at y -2800 give 2650, which is capped
	/// to 2000. The scroll rect is disabled while the curve drives the position, then re-enabled
	/// after the exact end position is set.
	/// </summary>
	private IEnumerator AnimatedScroll(float fHeight)
	{
		fHeight -= 150f;
		float fStartPos = m_scrollRect.content.localPosition.y;
		fHeight = Mathf.Min (fHeight, -(m_scrollRect.viewport.rect.height - m_scrollRect.content.sizeDelta.y));
		m_scrollRect.enabled = false;

		float fStartTime = Time.time;
		float fEndTime = Time.time + fAnimatedScrollDuration;
		while (fEndTime > Time.time) {
			m_scrollRect.content.localPosition = new Vector3 (m_scrollRect.content.localPosition.x, m_curveScroll.AnimatedLerpUnclamped (fStartPos, fHeight, fStartTime, fEndTime, Time.time), m_scrollRect.content.localPosition.z);
			m_scrollRect.UpdateChildrenDeactivation ();
			yield return null;
		}
		m_scrollRect.content.localPosition = new Vector3 (m_scrollRect.content.localPosition.x, fHeight, m_scrollRect.content.localPosition.z);
		m_scrollRect.UpdateChildrenDeactivation ();
		m_scrollRect.enabled = true;
	}

	/// <summary>
	/// Called when game menu destroys
	/// </summary>
	protected override void OnDestroy ()
	{
		// Only unregisters the get-items callback, and checks first that the game and its shop
		// still exist.
		if (m_pGame != null && m_pGame.shop != null)
		{
			m_pGame.shop.RemoveGetItemsCallback (OnGetItems);
		}
	}

	/// <summary>
	/// Rebuilds the Bundles group from its stored context. The indexer throws KeyNotFoundException
	/// if no Bundles reply has been stored yet.
	/// </summary>
	public void OnTierUnlocked()
	{
		string sContextId = ShopManager.ContextType.Bundles.ToString ();
		RefreshContext (sContextId, m_currentShopContextsDic [sContextId]);
		ReorderShop ();
	}

	public void UnlockStarterPack()
	{
		// Stores the current unbiased Unix time as the starter bundle start, then replays the
		// stored contexts so the Bundles checks run again.
		m_pGame.save.m_nStarterBundleStartTimestamp = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime ();
		ForceRefresh ();
		m_pGame.footMenu.EnableSpecialOffer (ShopManager.SpecialOfferType.Bundle, true);
	}

	/// <summary>
	/// Replays the stored contexts through OnGetItems. This only has an effect when the stored
	/// count equals SHOP_GROUPS.Count.
	/// </summary>
	public void ForceRefresh()
	{
		List <string> sContextIds = new List<string> ();
		List <ShopManager.ShopContext> shopContexts = new List<ShopManager.ShopContext> ();

		foreach (KeyValuePair <string, ShopManager.ShopContext> kvPair in m_currentShopContextsDic)
		{
			sContextIds.Add (kvPair.Key);
			shopContexts.Add (kvPair.Value);
		}

		OnGetItems (sContextIds.ToArray (), shopContexts.ToArray ());
	}

	public void OnMidnightStrikes()
	{
		m_pGame.shop.CheckCardShop ();
	}
}
