/*
 * An animator state behaviour that finds two transforms by slash-separated paths under the
 * animator's object when its state is entered. It places the first transform at the centre of the
 * current level's grid, then slides it toward the second. An animation event calls
 * OnStartMovingEvent to record the start position and normalized time. From then on, each state
 * update moves the transform along a sinus-shaped path until the state ends. The grid centre comes
 * from the grid's cell views, and the two middle columns or rows are averaged when their count is
 * even.
 */
using UnityEngine;

public class ClassicTimeCounterWarningState : StateMachineBehaviour
{
    [SerializeField] private string m_transformToMovePath;
    [SerializeField] private string m_targetTransformPath;
    [SerializeField] private float m_sinusMoveFactor;

    private Animator m_animator;
    private int m_layerIndex;
    private Transform m_transformToMove;
    private Transform m_targetTransform;

    private Vector2 m_startMovePosition;
    /// <summary>
    /// Stays negative until OnStartMovingEvent records a time, and OnStateUpdate moves nothing
    /// while it is not above zero.
    /// </summary>
    private float m_startMoveNormalizedTime;

    public void OnStartMovingEvent()
    {
        // If either transform is missing, the start time stays negative, so the move never starts.
        if (m_transformToMove != null && m_targetTransform != null)
        {
            m_startMovePosition = m_transformToMove.position;
            var stateInfo = m_animator.GetCurrentAnimatorStateInfo(m_layerIndex);
            m_startMoveNormalizedTime = stateInfo.normalizedTime;
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        m_animator = animator;
        m_layerIndex = layerIndex;
        m_transformToMove = GetTransformFromPath(animator, m_transformToMovePath);
        m_targetTransform = GetTransformFromPath(animator, m_targetTransformPath);

        if (m_transformToMove == null)
        {
            Debug.LogWarning("Transform not found at path '" + m_transformToMovePath + "'.");
        }
        else
        {
            var gridModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel.gridModel;
            var cellArrayView = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView.cellArray;

            // Width 4 gives column 2, which is averaged with column 1 below; width 5 gives column
            // 2 alone, the exact middle.
            int columnIndex = (int)gridModel.cellArray.nWidth / 2;
            var position0 = cellArrayView.GetCellPosition(columnIndex);

            float xPosition;
            if (gridModel.cellArray.nWidth % 2 == 0)
            {
                var position1 = cellArrayView.GetCellPosition(columnIndex - 1);
                xPosition = (position0.x + position1.x) / 2f;
            }
            else
            {
                xPosition = position0.x;
            }

            // For an even height, rows are averaged between rowIndex and the next row: height 4
            // gives rows 1 and 2; for odd height 5, row 2 is the centre.
            int rowIndex = (int)gridModel.cellArray.nHeight / 2;
            if (gridModel.cellArray.nHeight % 2 == 0)
            {
                rowIndex -= 1;
            }

            // Cells are indexed row by row. With width 3 and height 4, row 1 starts at cell 3, and
            // adding the width reaches cell 6 in the next row.
            int normalIndex = (int)(gridModel.cellArray.nWidth * rowIndex);
            var position2 = cellArrayView.GetCellPosition(normalIndex);
            var position3 = cellArrayView.GetCellPosition((int)(normalIndex + gridModel.cellArray.nWidth));
            float yPosition = gridModel.cellArray.nHeight % 2 == 0 ? (position2.y + position3.y) / 2f : position2.y;

            m_transformToMove.position = new Vector2(xPosition, yPosition);
        }

        if (m_targetTransform == null)
        {
            Debug.LogWarning("Transform not found at path '" + m_targetTransformPath + "'.");
        }

        // Reset on each entry so that the move waits again for the animation event.
        m_startMoveNormalizedTime = -1.0f;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        if (m_startMoveNormalizedTime > 0.0f)
        { float interpolant = Mathf.Clamp01((stateInfo.normalizedTime - m_startMoveNormalizedTime) / (1.0f - m_startMoveNormalizedTime));
            m_transformToMove.position = SelreniaTools.SinusMoveInterpolatedPosition(m_startMovePosition, m_targetTransform.position, interpolant, m_sinusMoveFactor);
        }
    }

    private Transform GetTransformFromPath(Animator animator, string path)
    {
        // Empty segments are dropped, so extra slashes are ignored. An empty path returns the
        // animator's own transform, and an unmatched segment returns null.
        string[] pathComponents = path.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
        Transform parent = animator.transform;

        for (int i = 0; parent != null && i < pathComponents.Length; ++i)
        {
            parent = parent.Find(pathComponents[i]);
        }

        return parent;
    }
}
