/*
 * Maps skill points to ranks through ascending start values. Each rank carries perks whose values
 * can be described as text or summed across ranks.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "SkillRankConfig", menuName = "Selrenia/Skill Rank/SkillRank Configuration")]
public class SkillRankConfig : ScriptableObject {

	public enum PerkActionType {
		BonusCardsPerChest = 0,
		BonusCoinsPerVictory,
		BonusTimePerChestOpening
	}

	[Serializable]
	public class Perk {
		[SerializeField] private PerkActionType m_type;
		[SerializeField] private int m_value;

		public PerkActionType type {
			get {
				return m_type;
			}
		}

		public int value {
			get {
				return m_value;
			}
		}
	}

	[Serializable]
	public class Rank {
		[SerializeField] private string m_nameLocalizedKey;
		[SerializeField] private Perk[] m_perks;

		public string nameLocalizedKey {
			get {
				return m_nameLocalizedKey;
			}
		}

		public int perkCount {
			get {
				return m_perks.Length;
			}
		}

		public Perk this[int index] {
			get {
				return m_perks[index];
			}
		}
	}

	[Serializable]
	private class PerkDescriptionArray : lwEnumArray<PerkActionType, string> { }

	[SerializeField] private Rank[] m_ranks;
	/// <summary>
	/// Holds one start value per rank in ascending order, so entry i is the lowest skill total that
	/// reaches rank i.
	/// </summary>
	[SerializeField] private int[] m_startValues;

	[SerializeField] private PerkDescriptionArray m_perkDescriptions;
	[SerializeField] private string m_noPerkDescription;

	public int rankCount {
		get {
			return m_ranks.Length;
		}
	}

	public int GetRankIndex(int skillPoints) {
		int index = 0;
		// Advances while the next rank's start value is at or below skillPoints. For example, with
		// starts {0,100,250}, 180 points gives index 1, and 250 or more gives index 2.
		for (; index < m_startValues.Length - 1 && skillPoints >= m_startValues[index + 1]; index++) { }
		return index;
	}

	public string GetRankName(int rankIndex) {
		return lwSingleton<lwLanguageManager>.instance.GetString(m_ranks[rankIndex].nameLocalizedKey);
	}

	public void GetRankRange(int rankIndex, out int rangeMin, out int rangeMax) {
		rangeMin = m_startValues[rankIndex];
		// The last rank has no upper bound, and any other rank ends one below the next rank's
		// start; for example, with starts {0,100,250}, rank 1 covers 100 to 249.
		rangeMax = rankIndex < m_ranks.Length - 1 ? m_startValues[rankIndex + 1] - 1 : int.MaxValue;
	}

	public int GetPerkCount(int rankIndex) {
		return m_ranks[rankIndex].perkCount;
	}

	public string GetPerkDescription(int rankIndex, int perkIndex) {
		// A rank with no perks still yields one line for perk index 0: the no-perk description.
		if (perkIndex == 0 && m_ranks[rankIndex].perkCount == 0) {
			return lwSingleton<lwLanguageManager>.instance.GetString(m_noPerkDescription);
		}
		string locKey = m_perkDescriptions[m_ranks[rankIndex][perkIndex].type];
		string description = lwSingleton<lwLanguageManager>.instance.GetString(locKey);
		// The %VALUE% placeholder in the localized text is replaced by this perk's integer value.
		return description.Replace("%VALUE%", m_ranks[rankIndex][perkIndex].value.ToString());
	}

	/// <summary>
	/// Sums the values of one perk type over ranks 0 through maxRankIndex inclusive. For example,
	/// +2 at rank 0 and +3 at rank 2 give 5 when maxRankIndex is 2.
	/// </summary>
	public int GetPerkTypeValue(PerkActionType perkActionType, int maxRankIndex) {
		int value = 0;
		for (int rankIndex = 0; rankIndex <= maxRankIndex; rankIndex++) {
			for (int perkIndex = 0; perkIndex < m_ranks[rankIndex].perkCount; perkIndex++) {
				if (m_ranks[rankIndex][perkIndex].type == perkActionType) {
					value += m_ranks[rankIndex][perkIndex].value;
				}
			}
		}
		return value;
	}
}
