/*
 * Computes bonus points for finishing before a reference duration, shaped by a curve and rounded
 * up to a point step, and also holds the UI display speed curve.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ScoreConfig", menuName = "Selrenia/Score/Score Configuration")]
public class ScoreConfig : ScriptableObject {
	[Header("Time")]
	[SerializeField] private float m_antiCheatMinDuration;
	[SerializeField] private int m_maximalBonusPoints;
	[SerializeField] private int m_pointsStep;
	[lwAnimationCurve()]
	[SerializeField] private AnimationCurve m_interpolationCurve;

	[lwAnimationCurve()]
	[Header("UI")]
    [SerializeField] private AnimationCurve m_displaySpeedAnimationCurve;

	public AnimationCurve displaySpeedAnimationCurve {
		get { return m_displaySpeedAnimationCurve; }
	}

	public int GetBonusPointsForEarlySolution(float duration, float referenceDuration) {
		// No bonus is given at or beyond the reference time, and finishing faster than the
		// anti-cheat minimum also gives 0.
		if (duration >= referenceDuration) {
			return 0;
		}
		if (duration < m_antiCheatMinDuration) {
			return 0;
		}
		// Maps the duration linearly onto 0 to 1, where 1 is the anti-cheat minimum and 0 is the
		// reference. For example, with a minimum of 10, a reference of 60 and a duration of 35,
		// the result is 0.5.
		float interpolationValue = 1f - (duration - m_antiCheatMinDuration) / (referenceDuration - m_antiCheatMinDuration);
		int points = Mathf.CeilToInt(m_interpolationCurve.Evaluate(interpolationValue) * m_maximalBonusPoints);
		// Rounds up to the next multiple of m_pointsStep; for example, 37 points with a step of 5
		// becomes 40.
		int mod = points % m_pointsStep;
		if (mod > 0) {
			points += m_pointsStep - mod;
		}
		return points;
	}
}
