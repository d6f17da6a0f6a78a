/*
 * Downloads a named script of text commands through a coroutine on the game singleton, splits each
 * line into a command word and an optional integer, and serves them as a queue. Callers read the
 * head with GetCommand or GetSimuData and consume it with RemoveCommand. A successful download
 * sets the context's simulation flag, and emptying the queue clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class SimulatorManager
{
	public class SimuData
	{
		/// <summary>
		/// For "WIN 3", sCmd is "WIN" and nParam is 3; a missing or non-numeric second token leaves
		/// nParam at 0.
		/// </summary>
		public SimuData(string[] sub)
		{
			sCmd = sub[0];
			if (sub.Length > 1)
			{
				Int32.TryParse(sub[1], out nParam);
			}
			else
			{
				nParam = 0;
			}
		}
				
		/// <summary>
		/// Returns true when the head should be dropped: "WIN 3" survives two calls and goes on the
		/// third, while every other command goes on its first call.
		/// </summary>
		public bool Decrease()
		{
			switch(sCmd)
			{
				case "WIN":
					nParam -= 1;
					return nParam < 1;
					
				default:
					return true;
			}
		}		
		
		public string sCmd;
		public int nParam;
	}
	
	public List<SimuData> m_commandList;
	
	public SimulatorManager(string sName)
	{
		m_commandList = new List<SimuData>();
		
		// The list stays empty until the download finishes, so GetCommand returns an empty string
		// right after construction.
		GameSingleton.instance.StartCoroutine(LoadCommands(sName));
	}
	
	public void CheckDirectCommand()
	{
		string sCmd = GetCommand();
		
		if (sCmd != string.Empty)
		{
			switch(sCmd)
			{
				case "RESET":
					GameSingleton.instance.SimulateCheatCode(7);
					RemoveCommand();
				break;
			}
		}
	}
	
	public string GetCommand()
	{
		if (m_commandList.Count > 0)
			return m_commandList[0].sCmd;
		
		return string.Empty;
	}
	
	public SimuData GetSimuData()
	{
		if (m_commandList.Count > 0)
			return m_commandList[0];
		
		return null;
	}
	
	public void RemoveCommand()
	{
		if (m_commandList.Count > 0 && m_commandList[0].Decrease() == true)
		{
			m_commandList.RemoveAt(0);
		}
		
		if (m_commandList.Count == 0)
		{
			GameContext gameContext = GameSingleton.instance.context;
			gameContext.isInSimulation = false;
		}
	}
	
	private IEnumerator LoadCommands(string sName)
	{
		string sURL = "http://simu-dev.example/selrenia/simu/" + sName + ".txt";
		
		WWW www = new WWW(sURL);
		
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			GameSingleton.instance.context.isInSimulation = true;
			
			OnCommandsLoaded(www.text);
		}
		else
		{
			Debug.LogWarning("[SIMU] Loading failed from URL " + sURL);
		}
	}
	
	private void OnCommandsLoaded(string sData)
	{
		// Split sequences by line feed
		using (StringReader reader = new StringReader(sData))
		{
			string sSequence = "";
			do
			{
				sSequence = reader.ReadLine();	
				
				if (string.IsNullOrEmpty(sSequence) == false && sSequence[0] != '#')
				{	
					string[] sub = sSequence.Split(' ');
					
					m_commandList.Add(new SimuData(sub));
				}
				
			} while(sSequence != null);
		}
		
		CheckDirectCommand();
	}
}
