/*
 * Defines a timing record and a component whose start, stop, reset and visibility calls are keyed
 * by a Context value. The record holds start and stop stamps, last, summed and average durations,
 * and a sample count.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class WatchSample
{
	public long m_nStartTime;
	public long m_nStopTime;
	public long m_nLastDuration;
	public long m_nAvgDuration;
	public long m_nSumDuration;
	public int m_nDurationCount;
}

public class WatchTimers : MonoBehaviour
{
	/*---------------------------------------------------------------------*/
	public enum Context
	{
		GameInit = 0,
		MainMenu,
		LaunchMenu,
		Coreloop,
		WinLose,
		CardCollection,
		ShopMenu,
		Leaderboard,
		Quests,
		TreasureHunt,
		/// <summary>
		/// Count follows the last real context, so its value, 10, equals the number of contexts.
		/// </summary>
		Count
	}
	/*---------------------------------------------------------------------*/

	/*---------------------------------------------------------------------*/

	/*---------------------------------------------------------------------*/
	public void StartSample(Context context)
	{
	}

	public void StopSample(Context context)
	{
	}

	public void ResetSample(Context context)
	{
	}

	public void SetVisible(bool bVisible)
	{
	}
	/*---------------------------------------------------------------------*/

	/*---------------------------------------------------------------------*/
	string SamplesToString()
	{
		string buffer = string.Empty;

		return buffer;
	}

	string ContextToString(Context context)
	{
		// Yields the enum member name, for example "Coreloop".
		string text = context.ToString();

		return text;
	}
}
