/*
 * Debug menu that shows the world leaderboard's ids and proficiency range from a
 * LeaderboardManager, and sends cheat requests to the network layer to set the player's score or
 * move them to another pool. Init must run first. It registers OnNetworkEvent as a network result
 * callback and stores the manager whose ids SetNewScore and SetNewPoolId send. Close removes that
 * callback before closing the menu. A successful pool-change reply updates the pool label from the
 * reply's nPoolId.
 */
using TMPro;
using UnityEngine;

public class LeaderboardCheatMenu : GameMenu
{
	[SerializeField] TMP_InputField m_poolIdField = null;
	[SerializeField] TMP_InputField m_scoreField = null;
	[SerializeField] TMP_Text m_leaderboardIdText = null;
	[SerializeField] TMP_Text m_poolIdText = null;
	[SerializeField] TMP_Text m_playerProficiencyText = null;
	[SerializeField] TMP_Text m_leaderboardProficiencyText = null;

	LeaderboardManager m_leaderboardManager = null;

	public void Init(LeaderboardManager leaderboardManager)
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.network.AddResultCallback(OnNetworkEvent);
		m_leaderboardManager = leaderboardManager;
		
		m_leaderboardIdText.text = "LeaderboardId : " + m_leaderboardManager.nWorldLeaderboardId;
		m_poolIdText.text = "PoolId : " + m_leaderboardManager.nWorldLeaderboardPoolId;
		m_playerProficiencyText.text = "Proficiency : " + m_leaderboardManager.nPlayerProficiencyLevel;
		// Shows the leaderboard's allowed proficiency range; for example, min 2 and max 5 display
		// as "2 <= lbProf <= 5".
		m_leaderboardProficiencyText.text = m_leaderboardManager.nWorldLeaderboardMinProficiencyLevel + " <= lbProf <= " + m_leaderboardManager.nWorldLeaderboardMaxProficiencyLevel;
	}

	public void SetNewScore()
	{
		int score = 0;
		string scoreText = m_scoreField.text;
		if (!string.IsNullOrEmpty(scoreText) && int.TryParse(scoreText, out score))
		{
			// Empty, non-numeric, zero or negative input sends no request.
			if(score > 0)
			{
				lwSingletonMonoBehaviour<GameSingleton>.instance.network.CheatLeaderboardSetScore(m_leaderboardManager.nWorldLeaderboardId, m_leaderboardManager.nWorldLeaderboardPoolId, score);
			}
		}
	}

	public void SetNewPoolId()
	{
		int poolId = 0;
		string poolIdText = m_poolIdField.text;
		if (!string.IsNullOrEmpty(poolIdText) && int.TryParse(poolIdText, out poolId))
		{
			// Sends both the current pool id and the requested one. The pool label is not changed
			// here; it changes when a successful reply reaches OnNetworkEvent.
			lwSingletonMonoBehaviour<GameSingleton>.instance.network.CheatLeaderboardChangePool(m_leaderboardManager.nWorldLeaderboardId, m_leaderboardManager.nWorldLeaderboardPoolId, poolId);
		}
	}

	public void Close()
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.network.RemoveResultCallback(OnNetworkEvent);
		CloseMenu();
	}

	#region Network Callbacks
	void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		NetworkManager.RequestMethod method = msg.eMethod;

		if (method == NetworkManager.RequestMethod.CheatLeaderboardChangePool)
		{
			if (!msg.HasError())
			{
				int nPoolId = msg.GetParamInt32("nPoolId");
				m_poolIdText.text = "PoolId : " + nPoolId;
			}
		}
	}
	#endregion
}
