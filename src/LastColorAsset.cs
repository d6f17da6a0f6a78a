/*
 * Holds the tuning for the last-color sequence: general timings and a keep-multipliers flag in one
 * struct, plus an array of states that each pair a State value with a semicolon-separated
 * parameter string. The nested data types turn those strings into named floats and back. They fall
 * back to built-in defaults when a string is empty or has too few fields. Callers read the states
 * by index with GetStateCount and GetState.
 */
using UnityEngine;

[CreateAssetMenu(fileName="new LastColor", menuName="Selrenia/Ingame/LastColor")]
public class LastColorAsset : ScriptableObject
{
	/// <summary>
	/// Count sits last, so its value is the number of entries before it, twelve.
	/// </summary>
	public enum State
	{
		FillGrid,
		Bonus,
		HiddenClues,
		IceBlocks,
		Power,
		Bombs,
		Shields,
		TimedPuzzle,
		Multipliers,
		Duration,
		MaskGrid,
		UnmaskGrid,

		Count
	}

	[System.Serializable]
	public struct GeneralData
	{
		[SerializeField]
		public float fTextCongratsDuration;
		[SerializeField]
		public float fDelayBeforeGridExplosion;
		[SerializeField]
		public float fDelayBeforeEndGame;
		[SerializeField]
		public float fLastColorGridFxDuration;
		[SerializeField]
		public float fDelayBeforeGridFadeOut;
		[SerializeField]
		public float fDelayBeforeWinMenu;
		[SerializeField]
		public float fDelayBeforeLoseMenu;
		[SerializeField]
		public bool bKeepMultipliers;
	}

	[System.Serializable]
	public struct StateData
	{
		[SerializeField]
		public State eState;
		/// <summary>
		/// This is the text that a nested type's Deserialize reads and its Serialize rebuilds.
		/// </summary>
		[SerializeField]
		public string sParams;		
	}

	/// <summary>
	/// Because this is a struct, Deserialize fills only the copy it is called on, so call it on a
	/// local variable rather than on a property result.
	/// </summary>
	public struct FillGridData
	{
		public float fJumperDuration;
		public float fSplashDuration;
		public float fBeforeFillDuration;
		public float fFillDuration;
		public float fAfterFillDuration;
		public float fIceBrickDuration;
		public float fIceBrickScale;
		public float fIceBrickNextDelay;

		public void Deserialize(string serializationString)
		{
			// A null or empty string, or one with fewer than eight fields, is replaced as a whole,
			// so a half-filled string loses all of its values; fields past the eighth are ignored.
			if (string.IsNullOrEmpty(serializationString) || serializationString.Split(new char[] { ';' }).Length < 8)
			{
				serializationString = "0.5;0.5;0.5;0.5;0.5;0.5;2;0.5";
			}

			string[] vals = serializationString.Split(new char[] { ';' });
			fJumperDuration = lwParseTools.ParseFloatSafe(vals[0], 0f);
			fSplashDuration = lwParseTools.ParseFloatSafe(vals[1], 0f);
			fBeforeFillDuration = lwParseTools.ParseFloatSafe(vals[2], 0f);
			fFillDuration = lwParseTools.ParseFloatSafe(vals[3], 0f);
			fAfterFillDuration = lwParseTools.ParseFloatSafe(vals[4], 0f);
			fIceBrickDuration = lwParseTools.ParseFloatSafe(vals[5], 0f);
			fIceBrickScale = lwParseTools.ParseFloatSafe(vals[6], 0f);
			fIceBrickNextDelay = lwParseTools.ParseFloatSafe(vals[7], 0f);
		}

		public string Serialize()
		{
			// Writes the fields in the same order Deserialize reads them, so vals[0] through
			// vals[7] line up with this output.
			return fJumperDuration + ";" +
				fSplashDuration + ";" +
				fBeforeFillDuration + ";" +
				fFillDuration + ";" +
				fAfterFillDuration + ";" +
				fIceBrickDuration + ";" +
				fIceBrickScale + ";" +
				fIceBrickNextDelay;
		}
	}

	public class BonusData
	{
		public float fDuration;

		public void Deserialize(string serializationString)
		{
			// Only the first field is read; for null or empty input fDuration becomes 1.
			if (string.IsNullOrEmpty(serializationString) || serializationString.Split(new char[] { ';' }).Length < 1)
			{
				serializationString = "1";
			}

			string[] vals = serializationString.Split(new char[] { ';' });
			fDuration = lwParseTools.ParseFloatSafe(vals[0], 0f);
		}

		public string Serialize()
		{
			return fDuration.ToString();
		}
	}

	public class MaskGridData
	{
		public float fFadeDuration;
		public float fFadeStart;
		public float fFadeEnd;

		public void Deserialize(string serializationString)
		{
			// For example, "1;0" has only two fields, so all three values come from the fallback:
			// duration 0.5, start 0, end 0.7.
			if (string.IsNullOrEmpty(serializationString) || serializationString.Split(new char[] { ';' }).Length < 3)
			{
				serializationString = "0.5;0;0.7";
			}

			string[] vals = serializationString.Split(new char[] { ';' });
			fFadeDuration = lwParseTools.ParseFloatSafe(vals[0], 0f);
			fFadeStart = lwParseTools.ParseFloatSafe(vals[1], 0f);
			fFadeEnd = lwParseTools.ParseFloatSafe(vals[2], 0f);
		}

		public string Serialize()
		{
			return fFadeDuration + ";" +
				fFadeStart + ";" +
				fFadeEnd;
		}
	}

	public class ScoreCentralData
	{
		public float fScoreOpenSpeed;
		public float fScoreOpenDuration;

		public float fMoveDuration;
		public float fMoveScale;

		public float fAfterMoveDuration;
		public float fAddScoreDuration;

		public float fScoreCloseSpeed;
		public float fScoreCloseDuration;

		/// <summary>
		/// These methods are virtual, so the five empty subclasses below share this eight-field
		/// format unless one of them overrides it.
		/// </summary>
		public virtual void Deserialize(string serializationString)
		{
			// For example, "3;3" has too few fields, so fScoreOpenSpeed becomes 1, not 3, and
			// every other field takes its fallback value.
			if (string.IsNullOrEmpty(serializationString) || serializationString.Split(new char[] { ';' }).Length < 8)
			{
				serializationString = "1;0.2;0.5;2;0.2;0.5;1;0.2";
			}

			string[] vals = serializationString.Split(new char[] { ';' });
			fScoreOpenSpeed = lwParseTools.ParseFloatSafe(vals[0], 0f);
			fScoreOpenDuration = lwParseTools.ParseFloatSafe(vals[1], 0f);
			fMoveDuration = lwParseTools.ParseFloatSafe(vals[2], 0f);
			fMoveScale = lwParseTools.ParseFloatSafe(vals[3], 0f);
			fAfterMoveDuration = lwParseTools.ParseFloatSafe(vals[4], 0f);
			fAddScoreDuration = lwParseTools.ParseFloatSafe(vals[5], 0f);
			fScoreCloseSpeed = lwParseTools.ParseFloatSafe(vals[6], 0f);
			fScoreCloseDuration = lwParseTools.ParseFloatSafe(vals[7], 0f);
		}

		public virtual string Serialize()
		{
			return fScoreOpenSpeed + ";" +
				fScoreOpenDuration + ";" +
				fMoveDuration + ";" +
				fMoveScale + ";" +
				fAfterMoveDuration + ";" +
				fAddScoreDuration + ";" +
				fScoreCloseSpeed + ";" +
				fScoreCloseDuration;
		}
	}

	/// <summary>
	/// These types add nothing, so each one parses and serializes exactly as ScoreCentralData does.
	/// </summary>
	public class PowerData : ScoreCentralData { }
	public class BombData : ScoreCentralData { }
	public class ShieldData : ScoreCentralData { }
	public class TimedPuzzleData : ScoreCentralData { }
	public class DurationData : ScoreCentralData { }

	/// <summary>
	/// The general timings live in one serialized struct, and the read-only properties below only
	/// forward its fields.
	/// </summary>
	[SerializeField]
	private GeneralData m_generalData;
	[SerializeField]
	private StateData[] m_stateArray;

	//
	// accessors
	//		
	public float fTextCongratsDuration{ get { return m_generalData.fTextCongratsDuration; } }
	public float fDelayBeforeGridExplosion { get { return m_generalData.fDelayBeforeGridExplosion; } }
	public float fDelayBeforeEndGame { get { return m_generalData.fDelayBeforeEndGame; } }
	public float fLastColorGridFxDuration { get { return m_generalData.fLastColorGridFxDuration; } }
	public float fDelayBeforeGridFadeOut { get { return m_generalData.fDelayBeforeGridFadeOut; } }

	public float fDelayBeforeWinMenu { get { return m_generalData.fDelayBeforeWinMenu; } }
	public float fDelayBeforeLoseMenu { get { return m_generalData.fDelayBeforeLoseMenu; } }

	public bool bKeepMultipliers { get { return m_generalData.bKeepMultipliers; } }

	/// <summary>
	/// Returns 0 for a null array so that loops need no null check; GetState has no such guard, so
	/// call it only with 0 &lt;= nIdx &lt; GetStateCount().
	/// </summary>
	public int GetStateCount()
	{
		return m_stateArray != null ? m_stateArray.Length : 0;
	}

	public StateData GetState(int nIdx)
	{		
		// StateData is a value type, so this returns a copy, and changing the copy leaves the
		// asset unchanged.
		return m_stateArray[nIdx];
	}	
}
