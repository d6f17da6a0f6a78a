/*
 * Holds the store's offers in two context maps: one filled from the ShopList document and one from
 * server answers. Lookups check the server map first, so a server context hides the document's
 * context of the same id. A purchase enters through TryToBuyItem; in-app and ad offers wait in a
 * pending field until OnPurchase or OnEndVideoAd. Every path ends in BuyItem, which recomputes the
 * price, spends it, grants, records and saves. Two daily or timed states are kept beside the
 * offers: the ad roll (one ShopAdData per AdsShop offer) and the card shop (one card per quality
 * per UTC day). Both are saved as strings, and a saved ad roll is held until the AdsShop offers
 * are known.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

//----------------------------------------------------------------------------
// ShopManager
// The in-game store. Its offers (ShopInfo) are grouped in contexts
// (ShopContext, one per ContextType); the ShopList level-design document
// gives the local list and the server's shop.getItems answers replace whole
// contexts. Buying checks and spends the price through the inventory and
// grants through GameSingleton.GiveRewards; in-app offers go through the
// PaymentManager, ad offers through the AdsManager, and every purchase is
// sent with NetworkManager.ShopBuyItem. Listeners get the item lists
// (GetItemsCallback) and the result of each purchase (BuyItemCallback).
//
// ShopList document:
//	<SHOPLIST>
//		<CONTEXT sId="SoftPacks">
//			<ITEM sItemId="SoftPack_0" sTextId="" sInAppId="" eUnique="None"
//			      bMostPopular="false" bBestDeal="false" fSaleRatio="1" sSalePercentage="">
//				<SPEND eType="Currency" eIndex="Real" nValue="10"/>
//				<GET eType="Currency" eIndex="Virtual" nValue="100"/>
//			</ITEM>
//		</CONTEXT>
//	</SHOPLIST>
// SPEND/GET are GameInventory.GameItem (eIndex or nIndex, nValue, sFormula,
// nNonSaleValue for a sale price, eSource); they belong to the ITEM above.
//----------------------------------------------------------------------------
public class ShopManager : ILoadLevelDesignFile
{
	/// <summary>
	/// sContextIds and shopContexts are parallel arrays: entry i of one matches entry i of the
	/// other.
	/// </summary>
	public delegate void GetItemsCallback( string[] sContextIds, ShopContext[] shopContexts );
	public delegate void BuyItemCallback( ShopInfo shopInfo, bool bBought );
	public delegate void ChangedCardShopCallback();

	/// <summary>
	/// Context ids are these names as strings (ToString and ParseContext); Count is the result for
	/// unknown ids and the loop bound in FindItem.
	/// </summary>
	public enum ContextType
	{
		SoftPacks = 0,
		RealPacks,
		ChestPacks,
		Bundles,
		Permanent,
		Shuffle,
		Chest,
		Cards,
		CardUpgrade,
		CardPractice,
		GameOver,
		Objective,
		MultiplayerTicket,
		MultiplayerGame,
		AdsShop,
		RareAdsShop,
		Register,
		Count
	}

	public enum SpecialOfferType
	{
		Bundle = 0,
		Sale,
		ShopAd,
	}

	/// <summary>
	/// Joined with a tier index, for example "TierBundle3" for tier 3.
	/// </summary>
	private const string TIER_BUNDLE_PREFIX		= "TierBundle";
	private const string STARTER_BUNDLE_ID		= "StarterPackBundle";
	private const uint   SECONDS_PER_HOUR		= 3600;
	private const uint   SECONDS_PER_DAY		= 86400;
	/// <summary>
	/// The order gives each quality's slot in m_cardShop and in Serialize's string; Epic, the last
	/// slot, is also the fallback of GetCardShopSlot.
	/// </summary>
	private static readonly CardAsset.Quality[] CARD_SHOP_QUALITIES = new CardAsset.Quality[] { CardAsset.Quality.Common, CardAsset.Quality.Rare, CardAsset.Quality.Epic };

	//------------------------------------------------------------------------
	// ShopInfo: one offer
	//------------------------------------------------------------------------
	public class ShopInfo
	{
		public string					sItemId			= string.Empty;
		public string					sInAppId		= string.Empty;
		public string					sTextId			= string.Empty;
		public GameInventory.UniquePurchase			eUnique			= GameInventory.UniquePurchase.None;
		public bool						bMostPopular	= false;
		public bool						bBestDeal		= false;
		/// <summary>
		/// Only IsOnSale's in-app branch reads this ratio; a value strictly between 0 and 1 means
		/// on sale.
		/// </summary>
		public float					fSaleRatio		= 1.0f;
		public string					sSalePercentage	= string.Empty;
		public GameInventory.GameItem[]	itemsSpend		= new GameInventory.GameItem[0];
		public GameInventory.GameItem[]	itemsGet		= new GameInventory.GameItem[0];

		/// <summary>
		/// Set only by the constructors, so an offer stays tied to the context that created it;
		/// BuyItem uses it to choose the pricing and reward rules.
		/// </summary>
		private string m_sContextId = string.Empty;
		public string sContextId { get { return m_sContextId; } }

		//--------------------------------------------------------------------
		public ShopInfo( string sContextId )
		{
			m_sContextId = sContextId;
		}

		//--------------------------------------------------------------------
		public ShopInfo( lwXmlReader xr, string sContextId )
		{
			m_sContextId	= sContextId;
			sItemId			= xr.GetAttribute( "sItemId", string.Empty );
			sInAppId		= xr.GetAttribute( "sInAppId", string.Empty );
			sTextId			= xr.GetAttribute( "sTextId", string.Empty );
			// The document gives eUnique by name; the server dictionary gives it as a number, and
			// ToDictionary writes a number.
			eUnique			= lwParseTools.ParseEnumSafe<GameInventory.UniquePurchase>( xr.GetAttribute( "eUnique", "None" ), GameInventory.UniquePurchase.None );
			bMostPopular	= xr.GetAttributeBool( "bMostPopular", false );
			bBestDeal		= xr.GetAttributeBool( "bBestDeal", false );
			fSaleRatio		= xr.GetAttributeFloat( "fSaleRatio", 1.0f );
			sSalePercentage	= xr.GetAttribute( "sSalePercentage", string.Empty );
		}

		//--------------------------------------------------------------------
		public ShopInfo( Dictionary<string, object> dic, string sContextId )
		{
			m_sContextId	= sContextId;
			sItemId			= lwDicTools.GetValueString( dic, "sItemId" ) ?? string.Empty;
			sInAppId		= lwDicTools.GetValueString( dic, "sInAppId" ) ?? string.Empty;
			sTextId			= lwDicTools.GetValueString( dic, "sTextId" ) ?? string.Empty;
			eUnique			= (GameInventory.UniquePurchase)lwDicTools.GetValueInt32( dic, "eUnique", 0 );
			bMostPopular	= lwDicTools.GetValueBool( dic, "bMostPopular", false );
			bBestDeal		= lwDicTools.GetValueBool( dic, "bBestDeal", false );
			fSaleRatio		= lwDicTools.GetValueFloat( dic, "fSaleRatio", 1.0f );
			sSalePercentage	= lwDicTools.GetValueString( dic, "sSalePercentage" ) ?? string.Empty;
			// A missing list becomes an empty array, so both item arrays are non-null after this
			// constructor.
			itemsSpend		= GameInventory.GameItem.FromDictionaryList( lwDicTools.GetValueList( dic, "aItemsSpend" ) ) ?? new GameInventory.GameItem[0];
			itemsGet		= GameInventory.GameItem.FromDictionaryList( lwDicTools.GetValueList( dic, "aItemsGet" ) ) ?? new GameInventory.GameItem[0];
		}

		//--------------------------------------------------------------------
		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "sItemId", sItemId );
			dic.Add( "sInAppId", sInAppId );
			dic.Add( "sTextId", sTextId );
			dic.Add( "eUnique", (int)eUnique );
			dic.Add( "bMostPopular", bMostPopular );
			dic.Add( "bBestDeal", bBestDeal );
			dic.Add( "fSaleRatio", fSaleRatio );
			dic.Add( "sSalePercentage", sSalePercentage );
			// The keys match the dictionary constructor, so SerializeShopList output can be read
			// back by ReadServerContexts.
			dic.Add( "aItemsSpend", ItemsToList( itemsSpend ) );
			dic.Add( "aItemsGet", ItemsToList( itemsGet ) );
			return dic;
		}

		//--------------------------------------------------------------------
		public bool IsInApp()
		{
			return !string.IsNullOrEmpty( sInAppId );
		}

		// Bought with game items (currency, tickets...).
		public bool IsBuyable()
		{
			// In-app offers are excluded even when they carry spend items.
			return !IsInApp() && itemsSpend != null && itemsSpend.Length > 0;
		}

		// In-app offers are on sale through their price ratio, the others when
		// their price is below the non-sale one.
		public bool IsOnSale()
		{
			if( IsInApp() )
				return fSaleRatio > 0.0f && fSaleRatio < 1.0f;

			// Only the first price item counts. Example: nValue 80 against nNonSaleValue 100 is on
			// sale; 100 against 100 is not.
			return itemsSpend != null && itemsSpend.Length > 0 && itemsSpend[0].nValue < itemsSpend[0].nNonSaleValue;
		}

		//--------------------------------------------------------------------
		// Number ending the item id ("SoftPack_3" -> 3), 0 when there is none.
		//--------------------------------------------------------------------
		public int GetIndexFromItemId()
		{
			if( string.IsNullOrEmpty( sItemId ) )
				return 0;

			// Walks back over trailing digits. Example: "SoftPack_3" moves nStart from 10 to 9 and
			// parses "3"; "Pack" leaves an empty suffix, which gives the fallback 0.
			int nStart = sItemId.Length;
			while( nStart > 0 && char.IsDigit( sItemId[ nStart - 1 ] ) )
				--nStart;

			return lwParseTools.ParseIntSafe( sItemId.Substring( nStart ), 0 );
		}

		//--------------------------------------------------------------------
		// Cards per CardAsset.Quality, gems and coins of a bundle.
		//--------------------------------------------------------------------
		public void GetBundleContents( out int[] nCards, out int nGems, out int nCoins )
		{
			// Sized to Legendary + 1 so any quality value up to Legendary indexes the array
			// directly.
			nCards = new int[ (int)CardAsset.Quality.Legendary + 1 ];
			nGems = 0;
			nCoins = 0;

			CardManager cardManager = GameSingleton.IsInstanceValid() ? GameSingleton.instance.cardManager : null;
			for( int i = 0; i < itemsGet.Length; ++i )
			{
				GameInventory.GameItem item = itemsGet[i];
				switch( item.eType )
				{
					case GameInventory.ItemType.Currency:
						if( item.nIndex == (int)GameInventory.Currency.Real )
							nGems += item.nValue;
						else if( item.nIndex == (int)GameInventory.Currency.Virtual )
							nCoins += item.nValue;
						break;

					case GameInventory.ItemType.Card:
						CardModel card = cardManager != null ? cardManager.GetCardModel( (uint)item.nIndex ) : null;
						// A card missing from the card manager, or no card manager at all, is
						// counted under quality 0.
						int nQuality = card != null ? (int)card.eQuality : 0;
						if( nQuality >= 0 && nQuality < nCards.Length )
							nCards[ nQuality ] += item.nValue;
						break;
				}
			}
		}

		//--------------------------------------------------------------------
		public bool IsSameAs( ShopInfo other )
		{
			// Compares every field, including the item arrays; CompareTo uses it to detect changed
			// offers.
			return other != null
				&& sItemId == other.sItemId && sInAppId == other.sInAppId && sTextId == other.sTextId
				&& eUnique == other.eUnique && bMostPopular == other.bMostPopular && bBestDeal == other.bBestDeal
				&& fSaleRatio == other.fSaleRatio && sSalePercentage == other.sSalePercentage
				&& SameItems( itemsSpend, other.itemsSpend ) && SameItems( itemsGet, other.itemsGet );
		}

		//--------------------------------------------------------------------
		private static bool SameItems( GameInventory.GameItem[] a, GameInventory.GameItem[] b )
		{
			// Two null arrays are equal; only one null means different.
			if( a == null || b == null )
				return a == b;
			if( a.Length != b.Length )
				return false;
			for( int i = 0; i < a.Length; ++i )
			{
				// nNonSaleValue and sFormula are compared as well as GameItem.Equals, so a changed
				// sale price or formula counts as a difference.
				if( !GameInventory.GameItem.Equals( a[i], b[i] ) || a[i].nNonSaleValue != b[i].nNonSaleValue || a[i].sFormula != b[i].sFormula )
					return false;
			}
			return true;
		}

		//--------------------------------------------------------------------
		private static List<object> ItemsToList( GameInventory.GameItem[] items )
		{
			List<object> list = new List<object>();
			if( items != null )
			{
				for( int i = 0; i < items.Length; ++i )
					list.Add( items[i].ToDictionary( true ) );
			}
			return list;
		}
	}

	//------------------------------------------------------------------------
	// ShopContext: the offers of one context
	//------------------------------------------------------------------------
	public class ShopContext
	{
		public string			sContextId	= string.Empty;
		public List<ShopInfo>	shopInfos	= new List<ShopInfo>();

		//--------------------------------------------------------------------
		public ShopContext( string sId )
		{
			sContextId = sId;
		}

		//--------------------------------------------------------------------
		public ShopInfo SearchByItemId( string sItemId )
		{
			for( int i = 0; i < shopInfos.Count; ++i )
			{
				if( shopInfos[i].sItemId == sItemId )
					return shopInfos[i];
			}
			return null;
		}

		//--------------------------------------------------------------------
		public ShopInfo GetFirstBuyable()
		{
			for( int i = 0; i < shopInfos.Count; ++i )
			{
				if( shopInfos[i].IsBuyable() )
					return shopInfos[i];
			}
			return null;
		}

		//--------------------------------------------------------------------
		public bool HasSpecialOffer()
		{
			for( int i = 0; i < shopInfos.Count; ++i )
			{
				if( shopInfos[i].IsOnSale() )
					return true;
			}
			return false;
		}

		//--------------------------------------------------------------------
		// 0 when both hold the same offers in the same order; otherwise the
		// context ids, then the counts decide, and 1 for any other difference.
		//--------------------------------------------------------------------
		public int CompareTo( ShopContext other )
		{
			if( other == null )
				return 1;

			// Ordinal comparison, so case and culture do not change the order.
			int nCompare = string.CompareOrdinal( sContextId, other.sContextId );
			if( nCompare != 0 )
				return nCompare;

			nCompare = shopInfos.Count.CompareTo( other.shopInfos.Count );
			if( nCompare != 0 )
				return nCompare;

			for( int i = 0; i < shopInfos.Count; ++i )
			{
				// A differing offer gives 1 whichever side it is on, so past this point the result
				// only separates equal from different.
				if( !shopInfos[i].IsSameAs( other.shopInfos[i] ) )
					return 1;
			}
			return 0;
		}
	}

	//------------------------------------------------------------------------
	// Card shop: one card per quality a day, its price rising with purchases
	//------------------------------------------------------------------------
	private class CardShopData
	{
		/// <summary>
		/// 0 means no card was drawn for this quality.
		/// </summary>
		public uint nCardId		= 0;
		public int  nPurchases	= 0;
	}

	//------------------------------------------------------------------------
	// Members
	//------------------------------------------------------------------------
	private NetworkManager		m_network			= null;
	private PaymentManager		m_payment			= null;
	private TrackingManager		m_tracking			= null;

	/// <summary>
	/// The document's contexts, keyed by CONTEXT sId; rebuilt on every LoadDefinitions.
	/// </summary>
	private Dictionary<string, ShopContext>	m_localContexts		= new Dictionary<string, ShopContext>();
	/// <summary>
	/// Server contexts keyed by sContextId; each one replaces the whole matching document context
	/// in GetContext.
	/// </summary>
	private Dictionary<string, ShopContext>	m_serverContexts	= new Dictionary<string, ShopContext>();

	/// <summary>
	/// Slot i shows a roll of AdsShop offer i; RollAds keeps the count equal to the number of
	/// AdsShop offers.
	/// </summary>
	private List<ShopAdData>	m_adsRoll			= new List<ShopAdData>();
	/// <summary>
	/// Non-null means a saved roll is waiting; null means none.
	/// </summary>
	private string				m_sAdsRollData		= null;	// saved roll waiting for the offers to load
	/// <summary>
	/// Every entry is filled by ResetCardShop, so no slot is null.
	/// </summary>
	private CardShopData[]		m_cardShop			= new CardShopData[ CARD_SHOP_QUALITIES.Length ];
	/// <summary>
	/// The UTC day number (unix seconds / 86400) of the last draw; 0 means not drawn yet.
	/// </summary>
	private uint				m_nCardShopDay		= 0;

	// In-app purchase waiting for the store, with its additional data.
	private ShopInfo			m_pendingInApp		= null;
	private string				m_sPendingInAppData	= string.Empty;
	// Ad offer waiting for the end of its video.
	private ShopInfo			m_pendingAd			= null;
	private string				m_sPendingAdData	= string.Empty;

	private GetItemsCallback		m_cbkGetItems		= null;
	private BuyItemCallback			m_cbkBuyItem		= null;
	private ChangedCardShopCallback	m_cbkChangedCardShop = null;

	public GameEnums.LevelDesignDocument eDesignDocument { get { return GameEnums.LevelDesignDocument.ShopList; } }

	//------------------------------------------------------------------------
	public ShopManager()
	{
		// Fills every card shop slot before any price or reward reads them.
		ResetCardShop();
	}

	//------------------------------------------------------------------------
	public void Init( NetworkManager network, PaymentManager payment, TrackingManager tracking )
	{
		// Unregisters from any previous managers first, so calling Init twice does not register
		// the callbacks twice.
		Destroy();

		m_network = network;
		m_payment = payment;
		m_tracking = tracking;

		if( m_network != null )
			m_network.AddResultCallback( OnNetworkResult );
		if( m_payment != null )
			m_payment.AddPurchaseCallback( OnPurchase );
	}

	//------------------------------------------------------------------------
	public void Destroy()
	{
		if( m_network != null )
			m_network.RemoveResultCallback( OnNetworkResult );
		if( m_payment != null )
			m_payment.RemovePurchaseCallback( OnPurchase );

		m_network = null;
		m_payment = null;
		m_tracking = null;
	}

	//------------------------------------------------------------------------
	// Player state back to a new player's: no server list, new ads roll and
	// card shop, nothing pending. The local list stays.
	//------------------------------------------------------------------------
	public void Reset()
	{
		m_serverContexts.Clear();
		m_adsRoll.Clear();
		m_sAdsRollData = null;
		ResetCardShop();
		m_pendingInApp = null;
		m_pendingAd = null;
		// Rebuilds the now empty roll from the offers currently known.
		RollAds();
	}

	//------------------------------------------------------------------------
	// Callbacks
	//------------------------------------------------------------------------
	public void AddGetItemsCallback( GetItemsCallback cbk )				{ m_cbkGetItems += cbk; }
	public void RemoveGetItemsCallback( GetItemsCallback cbk )			{ m_cbkGetItems -= cbk; }
	public void AddBuyItemCallback( BuyItemCallback cbk )				{ m_cbkBuyItem += cbk; }
	public void RemoveBuyItemCallback( BuyItemCallback cbk )			{ m_cbkBuyItem -= cbk; }
	public void AddChangedCardShopCallback( ChangedCardShopCallback cbk )		{ m_cbkChangedCardShop += cbk; }
	public void RemoveChangedCardShopCallback( ChangedCardShopCallback cbk )	{ m_cbkChangedCardShop -= cbk; }

	//------------------------------------------------------------------------
	public static ContextType ParseContext( string sContextId )
	{
		// An unknown id gives Count, which matches none of the context-specific rules.
		return lwParseTools.ParseEnumSafe<ContextType>( sContextId, ContextType.Count );
	}

	//------------------------------------------------------------------------
	// Level design
	//------------------------------------------------------------------------
	public void LoadDefinitions( string sData )
	{
		// Server contexts are dropped too, so they do not hide the freshly loaded document.
		m_localContexts.Clear();
		m_serverContexts.Clear();

		ShopContext context = null;
		ShopInfo info = null;
		List<GameInventory.GameItem> spend = new List<GameInventory.GameItem>();
		List<GameInventory.GameItem> get = new List<GameInventory.GameItem>();

		lwXmlReader xr = new lwXmlReader();
		if( !string.IsNullOrEmpty( sData ) && xr.Init( sData ) )
		{
			while( xr.Read() )
			{
				if( !xr.IsNodeElement() )
					continue;

				switch( xr.Name )
				{
					case "CONTEXT":
						// Closing first gives the SPEND and GET gathered so far to the previous
						// item before a new context starts.
						CloseItem( info, spend, get );
						info = null;
						string sId = xr.GetAttribute( "sId", string.Empty );
						// A repeated CONTEXT id adds to the existing context instead of replacing
						// it.
						if( !m_localContexts.TryGetValue( sId, out context ) )
						{
							context = new ShopContext( sId );
							m_localContexts.Add( sId, context );
						}
						break;

					case "ITEM":
						CloseItem( info, spend, get );
						info = null;
						// An ITEM before any CONTEXT is skipped, and with info null its SPEND and
						// GET lines are skipped too.
						if( context != null )
						{
							info = new ShopInfo( xr, context.sContextId );
							context.shopInfos.Add( info );
						}
						break;

					case "SPEND":
						if( info != null )
							spend.Add( new GameInventory.GameItem( xr ) );
						break;

					case "GET":
						if( info != null )
							get.Add( new GameInventory.GameItem( xr ) );
						break;
				}
			}
			// The last item has no following tag to close it.
			CloseItem( info, spend, get );
		}

		// If the save was read before this document, the held roll can be applied now that the
		// AdsShop offers exist.
		if( m_sAdsRollData != null )
			ApplyAdsRoll();
		else
			RollAds();
	}

	//------------------------------------------------------------------------
	private static void CloseItem( ShopInfo info, List<GameInventory.GameItem> spend, List<GameInventory.GameItem> get )
	{
		if( info != null )
		{
			// ToArray copies the lists, so the Clear below does not empty the item's arrays.
			info.itemsSpend = spend.ToArray();
			info.itemsGet = get.ToArray();
		}
		spend.Clear();
		get.Clear();
	}

	//------------------------------------------------------------------------
	// Item lists
	//------------------------------------------------------------------------
	public void GetItems( ContextType eContext )
	{
		GetItems( new ContextType[] { eContext } );
	}

	//------------------------------------------------------------------------
	// Tells the get-items listeners the current offers of these contexts.
	//------------------------------------------------------------------------
	public void GetItems( ContextType[] eContexts )
	{
		string[] sContextIds = new string[ eContexts.Length ];
		for( int i = 0; i < eContexts.Length; ++i )
			sContextIds[i] = eContexts[i].ToString();

		ShopContext[] contexts = GetLocalItems( sContextIds );
		if( m_cbkGetItems != null )
			m_cbkGetItems( sContextIds, contexts );
	}

	//------------------------------------------------------------------------
	// The offers of each context (the server's when it sent it, else the
	// document's); an unknown context gives an empty one.
	//------------------------------------------------------------------------
	public ShopContext[] GetLocalItems( string[] sContextIds )
	{
		ShopContext[] contexts = new ShopContext[ sContextIds.Length ];
		for( int i = 0; i < sContextIds.Length; ++i )
		{
			ShopContext context = GetContext( sContextIds[i] );
			// An unknown context gets a new empty context that is returned but not stored.
			contexts[i] = context != null ? context : new ShopContext( sContextIds[i] );
		}
		return contexts;
	}

	//------------------------------------------------------------------------
	private ShopContext GetContext( string sContextId )
	{
		ShopContext context;
		// The server map is checked first, so its version of a context wins.
		if( sContextId != null && m_serverContexts.TryGetValue( sContextId, out context ) )
			return context;
		if( sContextId != null && m_localContexts.TryGetValue( sContextId, out context ) )
			return context;
		return null;
	}

	//------------------------------------------------------------------------
	private ShopInfo FindItem( string sItemId )
	{
		// Contexts named by ContextType are searched first, in enum order, with server precedence
		// per context.
		for( int nContext = 0; nContext < (int)ContextType.Count; ++nContext )
		{
			ShopContext context = GetContext( ( (ContextType)nContext ).ToString() );
			ShopInfo info = context != null ? context.SearchByItemId( sItemId ) : null;
			if( info != null )
				return info;
		}
		// Then every server context, which also reaches ids that ContextType does not name.
		foreach( ShopContext context in m_serverContexts.Values )
		{
			ShopInfo info = context.SearchByItemId( sItemId );
			if( info != null )
				return info;
		}
		return null;
	}

	//------------------------------------------------------------------------
	// Bundles on display: the tier bundle of the latest unlocked tier while
	// its offer lasts, the starter bundle while it lasts, the other bundles
	// always; unique bundles already bought are left out.
	//------------------------------------------------------------------------
	public List<ShopInfo> GetCurrentBundles( ShopContext shopContext )
	{
		List<ShopInfo> bundles = new List<ShopInfo>();
		if( shopContext == null )
			return bundles;

		GameSingleton game = GameSingleton.instance;
		// The id carries the first locked tier's index. Example: tiers 0 to 2 unlocked out of 5
		// gives "TierBundle3"; with every tier unlocked the index is nTierCount.
		string sTierBundleId = TIER_BUNDLE_PREFIX + GetFirstLockedTierIndex();

		for( int i = 0; i < shopContext.shopInfos.Count; ++i )
		{
			ShopInfo info = shopContext.shopInfos[i];
			// An owned unique purchase (inventory value above 0) hides its offer.
			if( info.eUnique != GameInventory.UniquePurchase.None && game.inventory.GetItemValue( GameInventory.ItemType.UniquePurchase, (int)info.eUnique ) > 0 )
				continue;

			if( info.sItemId.StartsWith( TIER_BUNDLE_PREFIX ) )
			{
				if( !CanDisplayTierBundle() || info.sItemId != sTierBundleId )
					continue;
			}
			else if( info.sItemId == STARTER_BUNDLE_ID )
			{
				if( !CanDisplayStarterBundle() )
					continue;
			}
			bundles.Add( info );
		}
		return bundles;
	}

	//------------------------------------------------------------------------
	// Index of the first locked tier; the tier count when all are unlocked.
	//------------------------------------------------------------------------
	private int GetFirstLockedTierIndex()
	{
		CardManager cardManager = GameSingleton.instance.cardManager;
		int nTier = 0;
		// Stops at the first locked tier; tiers after it are not checked.
		while( nTier < cardManager.nTierCount && !cardManager.IsTierLocked( nTier ) )
			++nTier;
		return nTier;
	}

	//------------------------------------------------------------------------
	public uint GetTimestampEndTierBundle()
	{
		// The duration is in hours. Example: a duration of 48 ends the offer 172800 seconds after
		// the unlock timestamp.
		return GameSingleton.instance.save.m_nLastTierUnlockTimestamp + GameParams.SHOP_TIER_BUNDLE_DURATION * SECONDS_PER_HOUR;
	}

	//------------------------------------------------------------------------
	public uint GetTimestampEndStarterBundle()
	{
		return GameSingleton.instance.save.m_nStarterBundleStartTimestamp + GameParams.SHOP_STARTER_BUNDLE_DURATION * SECONDS_PER_HOUR;
	}

	//------------------------------------------------------------------------
	// A tier was unlocked less than SHOP_TIER_BUNDLE_DURATION hours ago.
	//------------------------------------------------------------------------
	public bool CanDisplayTierBundle()
	{
		GameSave save = GameSingleton.instance.save;
		// A timestamp of 0 means no tier was unlocked, so no tier bundle is shown.
		return save.m_nLastTierUnlockTimestamp != 0 && Now() < GetTimestampEndTierBundle();
	}

	//------------------------------------------------------------------------
	// The starter offer was started less than SHOP_STARTER_BUNDLE_DURATION
	// hours ago and is not bought.
	//------------------------------------------------------------------------
	public bool CanDisplayStarterBundle()
	{
		GameSingleton game = GameSingleton.instance;
		return game.save.m_nStarterBundleStartTimestamp != 0 && Now() < GetTimestampEndStarterBundle()
			&& game.inventory.GetItemValue( GameInventory.ItemType.UniquePurchase, (int)GameInventory.UniquePurchase.StarterPackBundle ) == 0;
	}

	//------------------------------------------------------------------------
	public void OnCompleteLevel()
	{
		CheckCardShop();
		RenewAds();
	}

	//------------------------------------------------------------------------
	// Buying
	//------------------------------------------------------------------------
	public void TryToBuyItem( ShopInfo shopInfo )
	{
		TryToBuyItem( shopInfo, string.Empty );
	}

	//------------------------------------------------------------------------
	// In-app offers ask the store, ad offers show a video, the others are
	// bought at once when the player holds the price; otherwise the purchase
	// fails and the "not enough" popup of the first missing item opens.
	//------------------------------------------------------------------------
	public void TryToBuyItem( ShopInfo shopInfo, string sAdditionalData )
	{
		if( shopInfo == null )
			return;

		// Normalised because GetGetItems calls Split on it.
		if( sAdditionalData == null )
			sAdditionalData = string.Empty;

		if( shopInfo.IsInApp() )
		{
			if( m_payment == null )
			{
				NotifyBuy( shopInfo, false );
				return;
			}
			// Stored before AskToBuy, because OnPurchase reads these fields back when the store
			// answers.
			m_pendingInApp = shopInfo;
			m_sPendingInAppData = sAdditionalData;
			m_payment.AskToBuy( shopInfo.sItemId, shopInfo.sInAppId );
			return;
		}

		// Checked after in-app, so an in-app offer in an ads context still goes to the store.
		if( IsAdItem( shopInfo ) )
		{
			WatchAdForItem( shopInfo, sAdditionalData );
			return;
		}

		GameSingleton game = GameSingleton.instance;
		// The real price, including the card shop's rise with purchases.
		GameInventory.GameItem[] spend = GetSpendItems( shopInfo, sAdditionalData );
		if( game.inventory.HasItems( spend ) )
		{
			// BuyItem looks the offer up again by id and recomputes the price, with no missing
			// coins.
			BuyItem( shopInfo.sItemId, string.Empty, sAdditionalData, 0 );
			return;
		}

		// Listeners hear of the failure before the "not enough" popup opens.
		NotifyBuy( shopInfo, false );

		for( int i = 0; i < spend.Length; ++i )
		{
			// A positive delta marks an item the player lacks; only the first such item opens a
			// popup.
			if( game.inventory.GetItemsDelta( spend[i] ) <= 0 )
				continue;

			// Coins pass the offer to the popup; any other currency passes null; non-currency
			// items pass the offer.
			if( spend[i].eType == GameInventory.ItemType.Currency && spend[i].nIndex == (int)GameInventory.Currency.Virtual )
				game.OpenNotEnoughMenu( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual, shopInfo, sAdditionalData );
			else if( spend[i].eType == GameInventory.ItemType.Currency )
				game.OpenNotEnoughMenu( GameInventory.ItemType.Currency, spend[i].nIndex, null, sAdditionalData );
			else
				game.OpenNotEnoughMenu( spend[i].eType, spend[i].nIndex, shopInfo, sAdditionalData );
			break;
		}
	}

	//------------------------------------------------------------------------
	// Completes a purchase: spends the price (nMissingCoins of the coin price
	// paid in gems instead), grants the offer, marks unique offers owned,
	// sends it to the server and tells the buy listeners. sPaymentData is the
	// store receipt of an in-app purchase.
	//------------------------------------------------------------------------
	public void BuyItem( string sItemId, string sPaymentData, string sAdditionalData, uint nMissingCoins )
	{
		// Unknown ids are logged and return without notifying the buy listeners.
		ShopInfo info = FindItem( sItemId );
		if( info == null )
		{
			Debug.LogError( "ShopManager.BuyItem: unknown item " + sItemId );
			return;
		}

		GameSingleton game = GameSingleton.instance;
		GameInventory inventory = game.inventory;
		bool bInApp = info.IsInApp();
		bool bAd = IsAdItem( info );

		// Price
		List<GameInventory.GameItem> spend = new List<GameInventory.GameItem>();
		// In-app and ad purchases are already paid, so their spend list stays empty.
		if( !bInApp && !bAd )
		{
			GameInventory.GameItem[] price = GetSpendItems( info, sAdditionalData );
			for( int i = 0; i < price.Length; ++i )
			{
				GameInventory.GameItem item = price[i];
				// The amount comes from ComputeItemValue, not directly from the item's nValue.
				int nValue = inventory.ComputeItemValue( item );
				if( nMissingCoins > 0 && item.eType == GameInventory.ItemType.Currency && item.nIndex == (int)GameInventory.Currency.Virtual )
				{
					// Example: a 500-coin price with nMissingCoins 120 spends 380 coins plus
					// ConvertCoinsToGems(120) gems; Max keeps the coin part from going negative.
					spend.Add( new GameInventory.GameItem( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual, Mathf.Max( 0, nValue - (int)nMissingCoins ), item.eSource ) );
					spend.Add( new GameInventory.GameItem( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, GameParams.ConvertCoinsToGems( (int)nMissingCoins ), item.eSource ) );
				}
				else
					spend.Add( new GameInventory.GameItem( item.eType, item.nIndex, nValue, item.eSource ) );
			}

			// Checked again because the coin and gem split can change what must be held.
			if( !inventory.HasItems( spend.ToArray() ) )
			{
				NotifyBuy( info, false );
				return;
			}
		}

		// The price is removed before the offer is granted.
		for( int i = 0; i < spend.Count; ++i )
		{
			inventory.RemoveItem( spend[i] );
			if( m_tracking != null )
				m_tracking.EventItemOut( info.sContextId, sItemId, spend[i], "Shop", null );
		}

		// Offer
		GameInventory.ItemSource eSource = GetSource( info, bInApp, bAd );
		GameInventory.GameItem[] gets = GetGetItems( info, sAdditionalData, eSource );
		// gets is passed by ref, so GiveRewards may replace the array.
		game.GiveRewards( ref gets, info.sContextId, sItemId, "Shop", true, true );

		// Marked owned only the first time, so the unique value never goes above 1.
		if( info.eUnique != GameInventory.UniquePurchase.None && inventory.GetItemValue( GameInventory.ItemType.UniquePurchase, (int)info.eUnique ) == 0 )
			inventory.AddItemValue( GameInventory.ItemType.UniquePurchase, (int)info.eUnique, 1, eSource );

		// Counts the purchase in its quality's slot, which raises that card's next price in
		// GetSpendItems.
		if( ParseContext( info.sContextId ) == ContextType.Cards )
		{
			CardShopData data = m_cardShop[ GetCardShopSlot( GetCardShopQuality( info ) ) ];
			data.nPurchases++;
		}

		if( m_network != null )
			m_network.ShopBuyItem( sItemId, info.sInAppId, sPaymentData, sAdditionalData, (int)nMissingCoins );

		// Saved after spending, granting and sending, then listeners are told.
		game.Save( GameSave.Context.DoTransaction );

		NotifyBuy( info, true );
	}

	//------------------------------------------------------------------------
	private void NotifyBuy( ShopInfo info, bool bBought )
	{
		if( m_cbkBuyItem != null )
			m_cbkBuyItem( info, bBought );
	}

	//------------------------------------------------------------------------
	// The price, with the context's own rules: the card shop price rises with
	// each purchase of the day's card.
	//------------------------------------------------------------------------
	private GameInventory.GameItem[] GetSpendItems( ShopInfo info, string sAdditionalData )
	{
		GameInventory.GameItem[] spend = info.itemsSpend != null ? info.itemsSpend : new GameInventory.GameItem[0];

		if( ParseContext( info.sContextId ) == ContextType.Cards && spend.Length > 0 )
		{
			CardShopData data = m_cardShop[ GetCardShopSlot( GetCardShopQuality( info ) ) ];
			GameInventory.GameItem price = spend[0];
			// The base price is multiplied by purchases + 1. Example: base 100 after 2 purchases
			// today costs 300. Only the first price item is kept.
			int nPrice = price.nValue + price.nValue * data.nPurchases;
			spend = new GameInventory.GameItem[] { new GameInventory.GameItem( price.eType, price.nIndex, nPrice, price.eSource ) };
		}
		return spend;
	}

	//------------------------------------------------------------------------
	// Copies of the offer's items, the card of the day for the card shop and
	// the card named by sAdditionalData for practice tickets.
	//------------------------------------------------------------------------
	private GameInventory.GameItem[] GetGetItems( ShopInfo info, string sAdditionalData, GameInventory.ItemSource eSource )
	{
		ContextType eContext = ParseContext( info.sContextId );
		List<GameInventory.GameItem> gets = new List<GameInventory.GameItem>();

		if( eContext == ContextType.Cards )
		{
			// The day's card for the offer's quality, unless sAdditionalData has a second '|'
			// field. Example: "x|42" gives card 42; an unparsable field keeps the day's card.
			uint nCardId = m_cardShop[ GetCardShopSlot( GetCardShopQuality( info ) ) ].nCardId;
			string[] sParts = sAdditionalData.Split( '|' );
			if( sParts.Length >= 2 )
				nCardId = lwParseTools.ParseUIntSafe( sParts[1], nCardId );
			gets.Add( new GameInventory.GameItem( GameInventory.ItemType.Card, (int)nCardId, 1, eSource ) );
			return gets.ToArray();
		}

		for( int i = 0; i < info.itemsGet.Length; ++i )
		{
			GameInventory.GameItem item = info.itemsGet[i];
			// Items with an Unknown source take the purchase's source; amounts come from
			// ComputeItemValue.
			GameInventory.GameItem copy = new GameInventory.GameItem( item.eType, item.nIndex, GameSingleton.instance.inventory.ComputeItemValue( item ), item.eSource == GameInventory.ItemSource.Unknown ? eSource : item.eSource );
			if( eContext == ContextType.CardPractice && item.eType == GameInventory.ItemType.CardPractice )
				copy.nIndex = lwParseTools.ParseIntSafe( sAdditionalData, item.nIndex );
			gets.Add( copy );
		}
		return gets.ToArray();
	}

	//------------------------------------------------------------------------
	private static GameInventory.ItemSource GetSource( ShopInfo info, bool bInApp, bool bAd )
	{
		if( bInApp )
			return GameInventory.ItemSource.InApp;
		if( bAd )
			return GameInventory.ItemSource.Ad;
		// The source follows the first price item's currency: gems give RealCurrency, any other
		// currency gives VirtualCurrency.
		if( info.itemsSpend != null && info.itemsSpend.Length > 0 && info.itemsSpend[0].eType == GameInventory.ItemType.Currency )
			return info.itemsSpend[0].nIndex == (int)GameInventory.Currency.Real ? GameInventory.ItemSource.RealCurrency : GameInventory.ItemSource.VirtualCurrency;
		return GameInventory.ItemSource.Unknown;
	}

	//------------------------------------------------------------------------
	// In-app: the store's answer
	//------------------------------------------------------------------------
	private void OnPurchase( string sProductId, string sInAppId, PaymentBase.PaymentResult eResult, string sPurchaseData )
	{
		ShopInfo info = m_pendingInApp;
		string sAdditionalData = m_sPendingInAppData;
		// If the answer is for another product than the pending one, the offer is looked up by
		// product id and the pending additional data is still used.
		if( info == null || info.sItemId != sProductId )
			info = FindItem( sProductId );

		// Cleared before BuyItem, so a second answer cannot reuse this purchase.
		m_pendingInApp = null;
		m_sPendingInAppData = string.Empty;

		// An unknown product is dropped without notifying.
		if( info == null )
			return;

		if( eResult == PaymentBase.PaymentResult.Success )
			BuyItem( info.sItemId, sPurchaseData, sAdditionalData, 0 );
		else
			NotifyBuy( info, false );
	}

	//------------------------------------------------------------------------
	// Ads
	//------------------------------------------------------------------------
	private static bool IsAdItem( ShopInfo info )
	{
		ContextType eContext = ParseContext( info.sContextId );
		// Ad offers are those in the two ads contexts, or any offer priced in the WatchAd
		// currency.
		if( eContext == ContextType.AdsShop || eContext == ContextType.RareAdsShop )
			return true;

		for( int i = 0; info.itemsSpend != null && i < info.itemsSpend.Length; ++i )
		{
			if( info.itemsSpend[i].eType == GameInventory.ItemType.Currency && info.itemsSpend[i].nIndex == (int)GameInventory.Currency.WatchAd )
				return true;
		}
		return false;
	}

	//------------------------------------------------------------------------
	private void WatchAdForItem( ShopInfo info, string sAdditionalData )
	{
		ShopAdData adData = GetShopAdData( info.sItemId, false );
		AdsManager ads = GameSingleton.instance.adsManager;
		// Fails if no ads manager exists, if another ad is pending, or if the offer's slot is
		// consumed. An offer with no roll slot can still be watched.
		if( ads == null || m_pendingAd != null || ( adData != null && !adData.bAvailable ) )
		{
			NotifyBuy( info, false );
			return;
		}

		m_pendingAd = info;
		m_sPendingAdData = sAdditionalData;
		// The video source is chosen from what the offer gives.
		ads.LoadAndShowVideo( ads.GetSource( info.itemsGet ), OnEndVideoAd );
	}

	//------------------------------------------------------------------------
	// Rewarded grants the offer and puts its slot to wait; any other end of
	// the video (closed first, failures) fails the purchase.
	//------------------------------------------------------------------------
	private void OnEndVideoAd( AdsManager.AdStatus eStatus )
	{
		ShopInfo info = m_pendingAd;
		// An end with nothing pending is ignored.
		if( info == null )
			return;

		switch( eStatus )
		{
			case AdsManager.AdStatus.Rewarded:
				m_pendingAd = null;
				ShopAdData adData = GetShopAdData( info.sItemId, false );
				if( adData != null )
				{
					adData.bConsumed = true;
					// The wait is in minutes. Example: 30 makes the slot available again 1800
					// seconds from now.
					adData.nNextAvailability = Now() + (uint)Mathf.Max( 0, GameParams.SHOP_AD_WAIT_DURATION ) * 60;
					// The consumed slot is saved before the purchase is granted.
					GameSingleton.instance.Save( GameSave.Context.ConsumeShopAd );
				}
				BuyItem( info.sItemId, string.Empty, m_sPendingAdData, 0 );
				break;

			// Any status not listed here leaves the ad pending.
			case AdsManager.AdStatus.Closed:
			case AdsManager.AdStatus.NetworkError:
			case AdsManager.AdStatus.FailedToLoadNoFill:
			case AdsManager.AdStatus.NoMoreAds:
				m_pendingAd = null;
				NotifyBuy( info, false );
				break;
		}
	}

	//------------------------------------------------------------------------
	// The ad roll, slots whose wait is over rolled again first.
	//------------------------------------------------------------------------
	public ShopAdData[] GetAdDatas()
	{
		// Slots whose wait is over are rerolled first; the caller gets a copy of the roll array.
		RenewAds();
		return m_adsRoll.ToArray();
	}

	//------------------------------------------------------------------------
	// The roll slot showing this offer; with bConsumed, only a consumed one.
	//------------------------------------------------------------------------
	public ShopAdData GetShopAdData( string sItemId, bool bConsumed )
	{
		for( int i = 0; i < m_adsRoll.Count; ++i )
		{
			ShopAdData adData = m_adsRoll[i];
			// With bConsumed false, the first slot showing the offer matches whatever its state.
			if( adData.shopInfo != null && adData.shopInfo.sItemId == sItemId && ( !bConsumed || adData.bConsumed ) )
				return adData;
		}
		return null;
	}

	//------------------------------------------------------------------------
	// One slot per AdsShop offer; a slot shows its AdsShop offer, or with
	// SHOP_AD_RARE_PROBABILTY a RareAdsShop one.
	//------------------------------------------------------------------------
	private void RollAds()
	{
		ShopContext common = GetContext( ContextType.AdsShop.ToString() );
		int nSlots = common != null ? common.shopInfos.Count : 0;

		// Extra slots are removed from the end when AdsShop has fewer offers.
		while( m_adsRoll.Count > nSlots )
			m_adsRoll.RemoveAt( m_adsRoll.Count - 1 );

		for( int i = 0; i < nSlots; ++i )
		{
			if( i >= m_adsRoll.Count )
				m_adsRoll.Add( new ShopAdData( RollAdOffer( i ) ) );
			else if( m_adsRoll[i].shopInfo == null || FindItem( m_adsRoll[i].shopInfo.sItemId ) == null )
				m_adsRoll[i].shopInfo = RollAdOffer( i );
		}
	}

	//------------------------------------------------------------------------
	private ShopInfo RollAdOffer( int nSlot )
	{
		ShopContext common = GetContext( ContextType.AdsShop.ToString() );
		ShopContext rare = GetContext( ContextType.RareAdsShop.ToString() );

		// Each slot rolls independently; a rare hit picks any RareAdsShop offer at random.
		if( rare != null && rare.shopInfos.Count > 0 && UnityEngine.Random.value < GameParams.SHOP_AD_RARE_PROBABILTY )
			return rare.shopInfos[ UnityEngine.Random.Range( 0, rare.shopInfos.Count ) ];

		// Without a rare hit, slot i shows AdsShop offer i, or nothing if that offer does not
		// exist.
		return common != null && nSlot < common.shopInfos.Count ? common.shopInfos[ nSlot ] : null;
	}

	//------------------------------------------------------------------------
	private void RenewAds()
	{
		RollAds();

		uint nNow = Now();
		for( int i = 0; i < m_adsRoll.Count; ++i )
		{
			ShopAdData adData = m_adsRoll[i];
			// Consumed slots whose wait is over get a new offer and are flagged new.
			if( adData.bConsumed && adData.nNextAvailability <= nNow )
			{
				adData.shopInfo = RollAdOffer( i );
				adData.bConsumed = false;
				adData.nNextAvailability = 0;
				adData.bNew = true;
			}
		}
	}

	//------------------------------------------------------------------------
	// Card shop
	//------------------------------------------------------------------------
	private void ResetCardShop()
	{
		for( int i = 0; i < m_cardShop.Length; ++i )
			m_cardShop[i] = new CardShopData();
		m_nCardShopDay = 0;
	}

	//------------------------------------------------------------------------
	// Quality named in the item id, Epic when none is.
	//------------------------------------------------------------------------
	private static CardAsset.Quality GetCardShopQuality( ShopInfo info )
	{
		// "Common" is tested before "Rare". Example: "Card_Rare" gives Rare, and an id naming
		// neither gives Epic.
		if( info.sItemId.Contains( "Common" ) )
			return CardAsset.Quality.Common;
		if( info.sItemId.Contains( "Rare" ) )
			return CardAsset.Quality.Rare;
		return CardAsset.Quality.Epic;
	}

	//------------------------------------------------------------------------
	private static int GetCardShopSlot( CardAsset.Quality eQuality )
	{
		int nSlot = Array.IndexOf( CARD_SHOP_QUALITIES, eQuality );
		// A quality outside the list falls back to the last slot, Epic.
		return nSlot < 0 ? CARD_SHOP_QUALITIES.Length - 1 : nSlot;
	}

	//------------------------------------------------------------------------
	public void GetCardShopData( CardAsset.Quality eQuality, out uint nCardId, out int nPurchases )
	{
		// Runs the daily draw first, so the caller sees today's card and count.
		CheckCardShop();
		CardShopData data = m_cardShop[ GetCardShopSlot( eQuality ) ];
		nCardId = data.nCardId;
		nPurchases = data.nPurchases;
	}

	//------------------------------------------------------------------------
	// A new day (UTC) draws new cards of the day: per quality a card of the
	// unlocked tiers, not owned yet with SHOP_NEW_CARD_PROBABILITY, else owned
	// (either kind when the other is missing); purchases start again.
	//------------------------------------------------------------------------
	public void CheckCardShop()
	{
		// Example: 1,000,000 seconds gives day 11; the same day with a draw already made returns
		// at once.
		uint nDay = Now() / SECONDS_PER_DAY;
		// Day 0 never counts as drawn, so a reset card shop always draws.
		if( nDay == m_nCardShopDay && m_nCardShopDay != 0 )
			return;

		// The day is not recorded without a card manager, so the next call tries again.
		CardManager cardManager = GameSingleton.IsInstanceValid() ? GameSingleton.instance.cardManager : null;
		if( cardManager == null )
			return;

		m_nCardShopDay = nDay;
		for( int i = 0; i < CARD_SHOP_QUALITIES.Length; ++i )
		{
			CardModel[] cards = cardManager.GetCardsFromUnlockedTiersAndQuality( CARD_SHOP_QUALITIES[i] );
			List<CardModel> owned = new List<CardModel>();
			List<CardModel> notOwned = new List<CardModel>();
			for( int c = 0; c < cards.Length; ++c )
			{
				// bIsLocked marks a card the player does not own.
				if( cards[c].bIsLocked )
					notOwned.Add( cards[c] );
				else
					owned.Add( cards[c] );
			}

			// Not-owned cards are used if there are no owned ones, or on a
			// SHOP_NEW_CARD_PROBABILITY roll; otherwise owned cards are used. Owned cards are also
			// used when no not-owned card exists.
			List<CardModel> pool = ( notOwned.Count > 0 && ( owned.Count == 0 || UnityEngine.Random.value < GameParams.SHOP_NEW_CARD_PROBABILITY ) ) ? notOwned : owned;
			// An empty pool gives card 0. The purchase count restarts for the new card.
			m_cardShop[i].nCardId = pool.Count > 0 ? pool[ UnityEngine.Random.Range( 0, pool.Count ) ].GetId() : 0;
			m_cardShop[i].nPurchases = 0;
		}

		if( m_cbkChangedCardShop != null )
			m_cbkChangedCardShop();
	}

	//------------------------------------------------------------------------
	// Server
	//------------------------------------------------------------------------
	private void OnNetworkResult( NetworkManager.NetMessage msg )
	{
		// Only successful shop.getItems answers are read.
		if( msg.eMethod != NetworkManager.RequestMethod.ShopGetItems || msg.HasError() )
			return;

		string[] sContextIds = ReadServerContexts( msg.GetParamList( "aContexts" ) );

		// Listeners hear only when at least one context was read.
		if( sContextIds.Length > 0 && m_cbkGetItems != null )
			m_cbkGetItems( sContextIds, GetLocalItems( sContextIds ) );
	}

	//------------------------------------------------------------------------
	// Each {sContextId, aItems:[offer]} replaces that context; returns their ids.
	//------------------------------------------------------------------------
	private string[] ReadServerContexts( List<object> contexts )
	{
		List<string> sIds = new List<string>();
		if( contexts == null )
			return sIds.ToArray();

		for( int i = 0; i < contexts.Count; ++i )
		{
			Dictionary<string, object> dic = contexts[i] as Dictionary<string, object>;
			string sId = dic != null ? lwDicTools.GetValueString( dic, "sContextId" ) : null;
			// Entries without a context id are skipped.
			if( string.IsNullOrEmpty( sId ) )
				continue;

			ShopContext context = new ShopContext( sId );
			List<object> items = lwDicTools.GetValueList( dic, "aItems" );
			for( int n = 0; items != null && n < items.Count; ++n )
			{
				Dictionary<string, object> itemDic = items[n] as Dictionary<string, object>;
				if( itemDic != null )
					context.shopInfos.Add( new ShopInfo( itemDic, sId ) );
			}
			// The whole context is replaced, and later GetContext calls return it instead of the
			// document's.
			m_serverContexts[ sId ] = context;
			sIds.Add( sId );
		}

		// Rerolled because the AdsShop offers may have changed.
		RollAds();
		return sIds.ToArray();
	}

	//------------------------------------------------------------------------
	// Save: the server's contexts, the ad roll and the card shop
	//------------------------------------------------------------------------
	public string SerializeShopList()
	{
		List<object> contexts = new List<object>();
		// Only server contexts are saved; the document's come back with LoadDefinitions.
		foreach( ShopContext context in m_serverContexts.Values )
		{
			List<object> items = new List<object>();
			for( int i = 0; i < context.shopInfos.Count; ++i )
				items.Add( context.shopInfos[i].ToDictionary() );

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "sContextId", context.sContextId );
			dic.Add( "aItems", items );
			contexts.Add( dic );
		}

		Dictionary<string, object> root = new Dictionary<string, object>();
		root.Add( "aContexts", contexts );
		return lwJSON.Serialize( root );
	}

	public string GetShopList()
	{
		// An empty string when the server sent nothing.
		return m_serverContexts.Count > 0 ? SerializeShopList() : string.Empty;
	}

	//------------------------------------------------------------------------
	// Saved server contexts back over the document's.
	//------------------------------------------------------------------------
	public void SetShopList( string sData )
	{
		// Loads without notifying the get-items listeners.
		DeserializeAndCompleteShopList( sData, false );
	}

	//------------------------------------------------------------------------
	// Server contexts (SerializeShopList's format) added over the current
	// ones, the other contexts kept; bNotify tells the get-items listeners.
	//------------------------------------------------------------------------
	public void DeserializeAndCompleteShopList( string sData, bool bNotify )
	{
		if( string.IsNullOrEmpty( sData ) )
			return;

		Dictionary<string, object> root = lwJSON.Deserialize( sData ) as Dictionary<string, object>;
		if( root == null )
			return;

		string[] sContextIds = ReadServerContexts( lwDicTools.GetValueList( root, "aContexts" ) );
		if( bNotify && sContextIds.Length > 0 && m_cbkGetItems != null )
			m_cbkGetItems( sContextIds, GetLocalItems( sContextIds ) );
	}

	//------------------------------------------------------------------------
	// "itemId,consumed,nextAvailability,new" per slot, slots joined by ';'.
	//------------------------------------------------------------------------
	public string SerializeShopAdsRoll()
	{
		StringBuilder sb = new StringBuilder();
		for( int i = 0; i < m_adsRoll.Count; ++i )
		{
			ShopAdData adData = m_adsRoll[i];
			if( i > 0 )
				sb.Append( ';' );
			// An empty slot saves an empty id. Example slot: "Ad_0,1,5000,0".
			sb.Append( adData.shopInfo != null ? adData.shopInfo.sItemId : string.Empty );
			sb.Append( ',' ).Append( adData.bConsumed ? 1 : 0 );
			sb.Append( ',' ).Append( adData.nNextAvailability );
			sb.Append( ',' ).Append( adData.bNew ? 1 : 0 );
		}
		return sb.ToString();
	}

	//------------------------------------------------------------------------
	public void DeserializeShopAdsRoll( string sData )
	{
		// Null becomes empty, which marks a roll as waiting and lets ApplyAdsRoll split it.
		m_sAdsRollData = sData != null ? sData : string.Empty;
		ApplyAdsRoll();
	}

	//------------------------------------------------------------------------
	// Rebuilds the roll from the saved string once the ad offers are known
	// (the save is read before the ShopList document).
	//------------------------------------------------------------------------
	private void ApplyAdsRoll()
	{
		// Without AdsShop offers the data is kept, and LoadDefinitions applies it later.
		if( GetContext( ContextType.AdsShop.ToString() ) == null )
			return;

		m_adsRoll.Clear();
		string[] sSlots = m_sAdsRollData.Split( ';' );
		// Cleared before parsing, so the saved roll is applied only once.
		m_sAdsRollData = null;
		for( int i = 0; i < sSlots.Length; ++i )
		{
			string[] sFields = sSlots[i].Split( ',' );
			// Slots with fewer than 4 fields are skipped; an empty saved string yields one such
			// slot.
			if( sFields.Length < 4 )
				continue;

			// An id that no longer exists gives an empty slot, which RollAds fills.
			ShopAdData adData = new ShopAdData( FindItem( sFields[0] ) );
			adData.bConsumed = lwParseTools.ParseIntSafe( sFields[1], 0 ) != 0;
			adData.nNextAvailability = lwParseTools.ParseUIntSafe( sFields[2], 0 );
			adData.bNew = lwParseTools.ParseIntSafe( sFields[3], 0 ) != 0;
			m_adsRoll.Add( adData );
		}
		// Brings the slot count and offers in line with the current AdsShop context.
		RollAds();
	}

	//------------------------------------------------------------------------
	// "day;cardId,purchases;..." one pair per card shop quality.
	//------------------------------------------------------------------------
	public string Serialize()
	{
		StringBuilder sb = new StringBuilder();
		// Example: "11;12,1;0,0;7,3", the day followed by Common, Rare and Epic in slot order.
		sb.Append( m_nCardShopDay );
		for( int i = 0; i < m_cardShop.Length; ++i )
			sb.Append( ';' ).Append( m_cardShop[i].nCardId ).Append( ',' ).Append( m_cardShop[i].nPurchases );
		return sb.ToString();
	}

	//------------------------------------------------------------------------
	public void Deserialize( string sData )
	{
		// Reset first, so missing or malformed pairs stay at card 0 with no purchases.
		ResetCardShop();
		if( string.IsNullOrEmpty( sData ) )
			return;

		string[] sParts = sData.Split( ';' );
		m_nCardShopDay = lwParseTools.ParseUIntSafe( sParts[0], 0 );
		// Pairs beyond the number of slots are ignored.
		for( int i = 0; i < m_cardShop.Length && i + 1 < sParts.Length; ++i )
		{
			string[] sFields = sParts[ i + 1 ].Split( ',' );
			if( sFields.Length >= 2 )
			{
				m_cardShop[i].nCardId = lwParseTools.ParseUIntSafe( sFields[0], 0 );
				m_cardShop[i].nPurchases = lwParseTools.ParseIntSafe( sFields[1], 0 );
			}
		}
	}

	//------------------------------------------------------------------------
	private static uint Now()
	{
		// Seconds since the Unix epoch, truncated to uint; used for day numbers and wait ends.
		return (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
	}
}
