// The start: does only the engine's part. It makes the GameObject that the first scene holds, with
// GameSingleton on it and InitialStateName set as the scene would set it, then runs the frame loop.
using System;
using UnityEngine;

public static class Program
{
	public static int Main( string[] args )
	{
		GameState.StateType eInitialState = GameState.StateType.Count;
		if( args.Length > 0 && !Enum.TryParse( args[0], true, out eInitialState ) )
		{
			Console.Error.WriteLine( "unknown initial state: " + args[0] );
			return 2;
		}

		int nErrors = 0;
		Application.logMessageReceived += delegate( string sCondition, string sStackTrace, LogType eType )
		{
			if( eType == LogType.Error || eType == LogType.Exception || eType == LogType.Assert )
				++nErrors;
		};

		// Scene object: serialized fields are set before Awake runs.
		GameObject sceneObject = new GameObject( "GameSingleton" );
		sceneObject.SetActive( false );
		GameSingleton game = sceneObject.AddComponent<GameSingleton>();
		game.InitialStateName = eInitialState;
		sceneObject.SetActive( true );

		// Start runs in the first frame; the init runs as coroutines; the loop stops when none is left
		// or the game quits.
		EngineLoop.Frame();
		bool bDone = EngineLoop.RunUntil( () => EngineLoop.nRunningCoroutines == 0 || EngineLoop.bQuitRequested, 36000 );
		if( !bDone )
			Console.WriteLine( "init did not finish" );
		else
			Console.WriteLine( nErrors == 0 ? "init finished" : "init stopped: " + nErrors + " error(s) logged" );
		return nErrors == 0 && bDone ? 0 : 1;
	}
}
