// Tests of the save: GameSave through lwGameSave's file under GAME_DATA_PATH, and the managers' parts of it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a game with ServBoot.Start. Saves are written to GameSave.json under
/// persistentDataPath and read back by a new GameSave.
/// </summary>
public class SaveTests
{
	//------------------------------------------------------------------ save / load
	[Fact]
	public void SavedValuesAreReadBackByANewLoad()
	{
		GameSingleton game = ServBoot.Start();
		GameSave save = game.save;
		save.m_nLanguage = 3;
		save.m_fVolSfx = 0.25f;
		save.m_bNotifications = false;
		save.m_nColorProfile = 2;
		save.AddTuto( "TUTO_001" );
		save.m_nLevelCompleteCount = 7;
		save.m_bGameFirst = false;
		save.m_sTutoVersion = "v12";
		save.m_nLastTierUnlockTimestamp = 1700000000;
		save.m_sUserName = "Ada";
		save.AddPurchase( "SoftPack_0", "receipt", "extra", 4 );
		save.m_playerStatsData.m_nGridsPlayed = 12;
		save.m_nNextGameCountForNextRatePrompt = 30;
		game.inventory.AddItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, 42, GameInventory.ItemSource.QACheat );
		string sDeviceId = save.m_sDeviceId;
		// The last flag of the tactics mask is flipped, so the reloaded mask can match only if it
		// was read from the file rather than from defaults.
		bool[] known = save.m_xSolveTacticsKnowMask.ToArray();
		known[ known.Length - 1 ] = !known[ known.Length - 1 ];
		save.m_xSolveTacticsKnowMask[ known.Length - 1 ] = known[ known.Length - 1 ];

		save.InternalSave();
		Assert.True( File.Exists( Path.Combine( Application.persistentDataPath, "GameSave.json" ) ) );
		// The inventory is cleared before the load, so the 42 Real currency checked below must
		// come back from the file.
		game.inventory.Reset();
		GameSave read = new GameSave( game );
		read.Load();

		Assert.True( read.m_bLoaded );
		Assert.Equal( 3, read.m_nLanguage );
		Assert.Equal( 0.25f, read.m_fVolSfx );
		Assert.False( read.m_bNotifications );
		Assert.Equal( 2, read.m_nColorProfile );
		Assert.Equal( new[] { "TUTO_001" }, read.m_sTutos );
		Assert.Equal( 7, read.m_nLevelCompleteCount );
		Assert.False( read.m_bGameFirst );
		Assert.Equal( "v12", read.m_sTutoVersion );
		// The expected value goes through float rounding, and the test requires the read value to
		// equal it.
		Assert.Equal( (uint)(float)1700000000u, read.m_nLastTierUnlockTimestamp );
		Assert.Equal( sDeviceId, read.m_sDeviceId );
		Assert.Equal( known, read.m_xSolveTacticsKnowMask.ToArray() );
		Assert.Equal( "Ada", read.m_sUserName );
		GameSave.Purchase purchase = Assert.Single( read.m_purchases );
		// The four fields of the one purchase are compared in a single assert by packing them into
		// object arrays.
		Assert.Equal( new object[] { "SoftPack_0", "receipt", "extra", 4 }, new object[] { purchase.sItemId, purchase.sPaymentData, purchase.sAdditionalData, purchase.nMissingCoins } );
		Assert.Equal( 12u, read.m_playerStatsData.m_nGridsPlayed );
		Assert.Equal( 30u, read.m_nNextGameCountForNextRatePrompt );
		Assert.Equal( 42, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real ) );
		Assert.Empty( GameBoot.errors );
	}

	// The treasure hunt the player is in (its id and card) is kept across a restart.
	[Fact]
	public void TreasureHuntIdsAreReadBack()
	{
		GameSingleton game = ServBoot.Start();
		game.save.m_nTreasureHuntId = 42;
		game.save.m_nTreasureHuntCardId = 9;

		game.save.InternalSave();
		GameSave read = new GameSave( game );
		read.Load();

		Assert.Equal( 42, read.m_nTreasureHuntId );
		Assert.Equal( 9, read.m_nTreasureHuntCardId );
	}

	// Nothing is written before the save was loaded once, so a fresh GameSave never overwrites the player's file.
	[Fact]
	public void NothingIsWrittenBeforeTheFirstLoad()
	{
		GameSingleton game = ServBoot.Start();
		game.save.m_sUserName = "Ada";
		// game.save writes "Ada". fresh is never loaded, so its InternalSave with "Bob" is
		// expected to write nothing, and the later read still finds "Ada".
		game.save.InternalSave();

		GameSave fresh = new GameSave( game );
		fresh.m_sUserName = "Bob";
		fresh.InternalSave();
		GameSave read = new GameSave( game );
		read.Load();

		Assert.Equal( "Ada", read.m_sUserName );
	}

	// A restart as GameSingleton.Init does it: a new ShopManager (Init 1405), the save read (1413), then the ShopList
	// document with the saved server list put back over it (1522-1530).
	static ShopManager RestartShop( GameSingleton game )
	{
		ShopManager shop = new ShopManager();
		GameBoot.Set( game, "m_shopManager", shop );
		new GameSave( game ).Load();
		shop.Init( game.network, game.payment, game.tracking );
		// The saved server list is taken before GameBoot.Load reads the ShopList document. It is
		// then laid back over the document, so the server's contexts are not lost to the
		// document's ones.
		string sShopList = shop.GetShopList();
		GameBoot.Load( game, shop );
		if( !string.IsNullOrEmpty( sShopList ) )
			shop.DeserializeAndCompleteShopList( sShopList, false );
		return shop;
	}

	// The server's offers replace the document's context and stay after a restart; the other contexts stay the document's.
	[Fact]
	public void ServerShopListOutlivesARestart()
	{
		GameSingleton game = ServBoot.Start();
		string[] sNotified = null;
		game.shop.AddGetItemsCallback( delegate( string[] sIds, ShopManager.ShopContext[] contexts ) { sNotified = sIds; } );
		// The true flag comes with the notification: the callback gets the id of each context the
		// list replaced, here only SoftPacks.
		game.shop.DeserializeAndCompleteShopList( "{\"aContexts\":[{\"sContextId\":\"SoftPacks\",\"aItems\":[{\"sItemId\":\"SoftPack_9\"," +
			"\"aItemsSpend\":[{\"eType\":0,\"nIndex\":0,\"nValue\":5}],\"aItemsGet\":[{\"eType\":0,\"nIndex\":1,\"nValue\":500}]}]}]}", true );
		Assert.Equal( new[] { "SoftPacks" }, sNotified );

		game.save.InternalSave();
		ShopManager shop = RestartShop( game );

		// SoftPacks must come from the server list kept across the restart, and CardUpgrade from
		// the document.
		ShopManager.ShopContext[] contexts = shop.GetLocalItems( new[] { "SoftPacks", "CardUpgrade" } );
		ShopManager.ShopInfo offer = Assert.Single( contexts[ 0 ].shopInfos );
		Assert.Equal( "SoftPack_9", offer.sItemId );
		Assert.Equal( 5, offer.itemsSpend[ 0 ].nValue );
		Assert.Equal( 500, offer.itemsGet[ 0 ].nValue );
		Assert.Equal( "CardUpgrade_0", contexts[ 1 ].shopInfos[ 0 ].sItemId );
		Assert.Empty( GameBoot.errors );
	}

	// The card of the day costs its price once more with each purchase of the day, also after a restart.
	[Fact]
	public void CardShopPriceRisesWithPurchasesAndTheCountIsSaved()
	{
		GameSingleton game = ServBoot.Start();
		const string CARD_SHOP = "<SHOPLIST><CONTEXT sId=\"Cards\"><ITEM sItemId=\"CardCommon\"><SPEND eType=\"Currency\" eIndex=\"Virtual\" nValue=\"100\"/></ITEM></CONTEXT></SHOPLIST>";
		game.shop.LoadDefinitions( CARD_SHOP );
		game.inventory.AddItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual, 1000, GameInventory.ItemSource.QACheat );
		int nCoins = game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual );

		// Trace: the first purchase costs 100 and the second 200. After the restart the saved
		// count of 2 makes the third cost 300.
		game.shop.BuyItem( "CardCommon", string.Empty, string.Empty, 0 );
		game.shop.BuyItem( "CardCommon", string.Empty, string.Empty, 0 );
		Assert.Equal( nCoins - 100 - 200, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual ) );

		game.save.InternalSave();
		ShopManager shop = RestartShop( game );
		shop.LoadDefinitions( CARD_SHOP );
		shop.BuyItem( "CardCommon", string.Empty, string.Empty, 0 );
		Assert.Equal( nCoins - 100 - 200 - 300, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual ) );
	}

	[Fact]
	public void ChestQueuesOfANewRangeAreMadeWhenTheDefinitionsAreReloaded()
	{
		DifficultyRangeManager old = new DifficultyRangeManager();
		// The old save knows only range 0.
		old.LoadDefinitions( "name;rangeWeight;chestWeights\n0;1;1;1" );
		string sSaved = old.Serialize();
		DifficultyRangeManager ranges = new DifficultyRangeManager();
		string sDefinitions = "name;rangeWeight;chestWeights\n0;1;1;1\n1;1;1;1";
		ranges.LoadDefinitions( sDefinitions );
		// Deserializing that save over two ranges, then reloading the definitions, must produce
		// the chest queue of range 1. GetNextChestType for that range then returns a chest type of
		// 0 or 1.
		ranges.Deserialize( sSaved );

		ranges.LoadDefinitions( sDefinitions );		// the reload after an asset-bundle update

		Assert.InRange( ranges.GetNextChestType( 1, false ), 0, 1 );
	}
}
