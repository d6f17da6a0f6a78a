/*
 * Holds designer-set ranges for per-cell translation, rotation and scale offsets, plus settings
 * for a neighbor-drawn animation, as a Unity asset that exposes them only through read-only
 * properties.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new GridCellInitializer", menuName = "Selrenia/Grid/Cell/Initialization Parameters")]
public class GridCellInitializer : ScriptableObject
{
	[SerializeField]
	private float m_minTranslation = 0;
	[SerializeField]
	private float m_maxTranslation = 5;

	[SerializeField]
	private float m_minRotation = -2;
	[SerializeField]
	private float m_maxRotation = 2;

	/// <summary>
	/// Despite the percent wording on the property, the defaults are fractions: scale runs from 0.9
	/// to 1.
	/// </summary>
	[SerializeField]
	private float m_minScale = .9f;
	[SerializeField]
	private float m_maxScale = 1;

	/// <summary>
	/// Zero by default, and the default curve goes straight from (0,0) to (1,1), so on that range
	/// it returns its input.
	/// </summary>
	[SerializeField]
	private float m_neighborDrawnAnimationLength = 0;
	[SerializeField]
	private bool m_useNeighborDrawnAnimationCurve = true;
	[SerializeField]
	private AnimationCurve m_neighborDrawnAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe( 1f, 1f));

	public float minTranslationOffset { get { return m_minTranslation; } }
	public float maxTranslationOffset { get { return m_maxTranslation; } }
	public float minRotationOffset { get { return m_minRotation; } }
	public float maxRotationOffset { get { return m_maxRotation; } }
	public float minScalePercent { get { return m_minScale; } }
	public float maxScalePercent { get { return m_maxScale; } }
	public float neighborDrawnAnimationDuration { get { return m_neighborDrawnAnimationLength; } }
	public bool useNeighborDrawnAnimationCurve { get { return m_useNeighborDrawnAnimationCurve; } }
	public AnimationCurve neighborAnimationCurve { get { return m_neighborDrawnAnimation; } }
}
