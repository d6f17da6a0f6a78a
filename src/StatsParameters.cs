/*
 * Holds one animation curve per player stat and the allowed ranges for average time, colour
 * changes and cells per move; all fields are public and read directly.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new StatsParameters", menuName = "Selrenia/StatsParameters")]
public class StatsParameters : ScriptableObject {

    [Header("Curve Settings")]
    [SerializeField] public AnimationCurve     m_intellectCurve;
    [SerializeField] public AnimationCurve     m_speedCurve;
    [SerializeField] public AnimationCurve     m_masteryCurve;
    [SerializeField] public AnimationCurve     m_enduranceCurve;
    [SerializeField] public AnimationCurve     m_wisdomCurve;

    [Header("Average Settings")]
    [lwMinMaxVectorAttribute (0f,600f)] public Vector2 m_vAvgTimeRange;
    [lwMinMaxVectorAttribute (0f,100f)] public Vector2 m_vAvgColorChangeRange;
    [lwMinMaxVectorAttribute (0f,8f)] public Vector2 m_vAvgCellsInOneMoveRange;
}
