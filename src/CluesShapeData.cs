/*
 * Holds inspector-set placement values, one PlacementData per clue-count PlacementType, plus the
 * root transform for hidden marks.
 */
using UnityEngine;

public class CluesShapeData : MonoBehaviour
{
    public enum PlacementType
    {
        ONE_CLUE,
        TOW_CLUES,
        THREE_CLUES,
        FOUR_CLUES,

        Count
    }

    [System.Serializable]
    public struct PlacementData
    {
        public float fSize;
        public float fPosOffsetCoef;
        public float fAnchorOffset;
    }

    [SerializeField] RectTransform      m_hiddenMarksRoot;
    [SerializeField] PlacementData[]    m_placement;

    public RectTransform hiddenMarksRoot {get {return m_hiddenMarksRoot;}}

    public PlacementData GetPlacement(PlacementType type)
    {
        // Indexed by enum value, so m_placement needs an entry for each type requested.
        return m_placement[(int)type];
    }	
}
