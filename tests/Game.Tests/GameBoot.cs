// Boots the game as Player/ does: the scene's GameSingleton object on the engine stand-in's frame loop.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameBoot
{
	// Errors and exceptions the game logged since the last Start.
	public static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

	// A fresh engine and data folder; GameSingleton with the given initial state, run until its init ends.
	public static GameSingleton Start( GameState.StateType eInitialState = GameState.StateType.Count, int nMaxFrames = 2000 )
	{
		EngineLoop.Reset();
		string sDataPath = Path.Combine( Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString( "N" ) );
		Environment.SetEnvironmentVariable( "GAME_DATA_PATH", sDataPath );
		errors.Clear();
		Application.logMessageReceived += delegate( string sCondition, string sStack, LogType eType )
		{
			if( eType == LogType.Error || eType == LogType.Exception || eType == LogType.Assert )
				errors.Add( sCondition );
		};

		GameObject sceneObject = new GameObject( "GameSingleton" );
		sceneObject.SetActive( false );
		GameSingleton game = sceneObject.AddComponent<GameSingleton>();
		game.InitialStateName = eInitialState;
		sceneObject.SetActive( true );
		EngineLoop.Frame();
		EngineLoop.RunUntil( () => EngineLoop.nRunningCoroutines == 0, nMaxFrames );
		return game;
	}

	// Sets the private field of GameSingleton that a line of GameSingleton.Init assigns (the caller names the line).
	public static void Set( GameSingleton game, string sField, object value )
	{
		typeof( GameSingleton ).GetField( sField, BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( game, value );
	}

	// As GameSingleton.LoadTierAssets: every TierAsset of the "Tiers" array.
	public static TierAsset[] LoadTierAssets()
	{
		TierAsset[] tierAssets = new TierAsset[ lwAssetHolder.GetAssetArrayCount( "Tiers", false ) ];
		for( int i = 0; i < tierAssets.Length; ++i )
			tierAssets[ i ] = lwAssetHolder.GetArrayAssetElement<TierAsset>( "Tiers", i );
		return tierAssets;
	}

	// As GameSingleton.LoadDataManager: the manager's LevelDesign document through SelreniaTools.LoadText.
	public static T Load<T>( GameSingleton game, T manager ) where T : ILoadLevelDesignFile
	{
		string sData = null;
		game.StartCoroutine( SelreniaTools.LoadText( "LevelDesign", (int)manager.eDesignDocument, delegate( string value ) { sData = value; }, true ) );
		EngineLoop.RunUntil( () => sData != null, 100 );
		manager.LoadDefinitions( sData );
		return manager;
	}
}
