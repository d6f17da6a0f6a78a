/*
 * Holds the A/B test features read from a semicolon-separated text resource, and the list of group
 * ids the player belongs to, which is saved and restored as JSON. FeatureData builds group ids
 * from a feature name and an index, and can split them back apart.
 */
using UnityEngine;
using System.Collections.Generic;

public class ABTestGroups {

	public class FeatureData {
		public const char SEPARATOR = '|';

		public string sFeature;
		public int nCount;

		/// <summary>
		/// Load only passes lines with at least two fields, and a count that is not a number
		/// becomes 0.
		/// </summary>
		public FeatureData(string[] sFields) {
			sFeature = sFields[0];
			nCount = lwParseTools.ParseIntSafe(sFields[1], 0);
		}

		/// <summary>
		/// For feature "Color" and index 2 this yields "Color|2".
		/// </summary>
		public string GetStringId(int nIndex) {
			return sFeature + SEPARATOR + nIndex.ToString();
		}

		/// <summary>
		/// Reverses GetStringId, so "Color|2" gives "Color" and 2; a string with no separator
		/// returns false, null and 0.
		/// </summary>
		public static bool GetNameAndIndex(string sData, out string sFeature, out int nIndex) {
			string[] splitData = sData.Split(new char[]{SEPARATOR});
			if(splitData.Length>=2) {
				sFeature = splitData[0];
				nIndex = lwParseTools.ParseIntSafe(splitData[1], 0);
				return true;
			}
			sFeature = null;
			nIndex = 0;
			return false;
		}
	}

	//----------------------------------------------------------------//

	private List<FeatureData> m_featureList = new List<FeatureData>();
	private List<string> m_sPlayerGroupList = new List<string>();

	public List<FeatureData> featureList { get { return m_featureList; } }
	public string[] sPlayerGroupList { get { return m_sPlayerGroupList.ToArray(); } }

	public void Load() {
		TextAsset txt = Resources.Load<TextAsset>("ABTestGroups");
		if(txt != null) {
			Load(txt.text);
		}
		Resources.UnloadAsset(txt);
	}

	public void Load(string sData) {
		m_featureList.Clear();
		if(string.IsNullOrEmpty(sData))
			return;
		// CRLF line endings leave empty entries, which split to a single field and are skipped;
		// the loop starts at 1, so the first line is treated as a header.
		string[] lines = sData.Split(new char[]{'\n', '\r'});
		if(lines!=null) {
			for(int i=1; i<lines.Length; i++) {
				string[] splitLine = lines[i].Split(new char[]{';'});
				if(splitLine!=null && splitLine.Length>=2) {
					m_featureList.Add(new FeatureData(splitLine));
				}
			}
		}
	}

	/// <summary>
	/// The list only changes when membership changes, so it never holds duplicates.
	/// </summary>
	public void SetPlayerInGroup(string sGroupId, bool bIsInGroup = true) {
		bool bWasPlayerInGroup = IsPlayerInGroup(sGroupId);
		if(bWasPlayerInGroup && !bIsInGroup) {
			m_sPlayerGroupList.Remove(sGroupId);
		}
		if(bIsInGroup && !bWasPlayerInGroup) {
			m_sPlayerGroupList.Add(sGroupId);
		}
	}

	public void ResetPlayerGroups() {
		m_sPlayerGroupList.Clear();
	}

	public bool IsPlayerInGroup(string sGroupId) {
		return m_sPlayerGroupList.Contains(sGroupId);
	}

	public string Serialize() {
		return lwJSON.Serialize(m_sPlayerGroupList);
	}

	public void Deserialize(string sData) {
		try {
			// Groups are cleared first, so bad or non-list data leaves the player in no group.
			ResetPlayerGroups();
			List<object> sList = lwJSON.Deserialize(sData) as List<object>;
			if(sList!=null)
				m_sPlayerGroupList = new List<string>(lwDicTools.GetValueListAsStringArray(sList));
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("ABTestGroups " + e.Message + "\n\nData-" + sData);
		}
	}
}
