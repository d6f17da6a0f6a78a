/*
 * Sweeps two effect objects across the grid's clue areas to reveal hidden clues. After one frame
 * for layout, it computes targets from the row and column clue views of clue color 0, activates
 * both effects and moves them there. It then moves both effects to the corner formed by the side x
 * and the top y, fading in every clue array the sweep crosses. Next it shows the grid's clues,
 * triggers each effect's destruction animation and waits until both base layers finish. Awake must
 * have run first so that the effect animators are cached.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Scripts/HUD/Intro/Hidden Clue intro")]
public class HiddenClueIntro : BrickHUDIntroComponent
{
    #region Fields

    [SerializeField]
    private RectTransform m_sideFx;

    [SerializeField]
    private RectTransform m_topFx;

    [SerializeField]
    private float m_fxMoveToCornersDuration; // Time taken for the fx to move from the down right corner to the up left corner.

    [SerializeField]
    private float m_fxMoveToTopLeftCornerDuration; // Time taken for the fx to move from the up left corner and stop the grid

    [SerializeField]
    private float m_clueFadeDuration;

    /// <summary>
    /// Cached in Awake from the two effect objects; ProcessRoutine triggers and polls them.
    /// </summary>
    private Animator m_sideFxAnimator;
    private Animator m_topFxAnimator;

    #endregion

    #region Methods


    /// <summary>
    /// Hashed once, so SetTrigger takes an int instead of hashing the string on every call.
    /// </summary>
    private static readonly int ms_sideAndTopFxDestructionAnimationTrigger =
        Animator.StringToHash("OnDestruction");

    public override IEnumerator ProcessRoutine()
    {
        Vector2 sideFxTargetPosition;
        Vector2 topFxTargetPosition;

        yield return null; // wait for local layout update

        ComputeTargetsPosition(out sideFxTargetPosition, out topFxTargetPosition);

        m_sideFx.gameObject.SetActive(true);
        m_topFx.gameObject.SetActive(true);

        yield return MoveFxTo(sideFxTargetPosition, topFxTargetPosition, m_fxMoveToCornersDuration);

        // Both effects converge on the side effect's x and the top effect's y. Only this second
        // move passes RevealCluesWhenCrossed, so clues fade in only during this move.
        Vector2 topLeftCorner = new Vector2(sideFxTargetPosition.x, topFxTargetPosition.y);
        yield return MoveFxTo(topLeftCorner, topLeftCorner, m_fxMoveToTopLeftCornerDuration, RevealCluesWhenCrossed);

        lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView.ShowHideClues(true);

        m_sideFxAnimator.SetTrigger(ms_sideAndTopFxDestructionAnimationTrigger);
        m_topFxAnimator.SetTrigger(ms_sideAndTopFxDestructionAnimationTrigger);

        yield return null; // wait for animators update

        bool areAnimationFinished = false;

        while (!areAnimationFinished)
        {
            // Only layer 0 of each animator is checked. The loop ends once both animators are out
            // of transition and at normalized time 1 or more.
            if (!m_sideFxAnimator.IsInTransition(0) && !m_topFxAnimator.IsInTransition(0))
            {
                var sideFxStateInfo = m_sideFxAnimator.GetCurrentAnimatorStateInfo(0);
                var topFxStateInfo = m_topFxAnimator.GetCurrentAnimatorStateInfo(0);

                if (sideFxStateInfo.normalizedTime >= 1.0f && topFxStateInfo.normalizedTime >= 1.0f)
                {
                    // Alright, the animations are not in a transition and are at their last frame
                    // so we can now deactivate the effects safely
                    areAnimationFinished = true;
                }

            }

            yield return null;
        }

    }

    protected override void Awake()
    {
        base.Awake();

        m_sideFxAnimator = m_sideFx.GetComponent<Animator>();
        m_topFxAnimator = m_topFx.GetComponent<Animator>();
    }

    /// <summary>
    /// Row arrays are scanned from the last index down. The first non-null array with clue
    /// positions gives the side x, and the first non-null array gives the side y, so the two values
    /// can come from different rows. Columns work the same way for the top effect. If nothing is
    /// found, the positions stay at zero before the final offsets.
    /// </summary>
    private void ComputeTargetsPosition(out Vector2 sideFxPosition, out Vector2 topFxPosition)
    {
        GridView gridView = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView;
        CellArrayView cellArray = gridView.cellArray;
        ClueColorView clues = gridView.GetClueColorView(0);

        sideFxPosition = Vector2.zero;
        topFxPosition = Vector2.zero;

        bool hasFoundClue = false;
        bool haveSetClue = false;

        // The rows are given in reverse. The first row clue is located at the bottom of the grid.

        for (int rowIndex = clues.rowClue.GetClueCount() - 1; rowIndex >= 0; --rowIndex)
        {
            ClueArrayView row = clues.rowClue.GetClueArray(rowIndex);

            if (row != null)
            {
                if (!hasFoundClue)
                {
                    var rowCluesPosition = row.GetCluesPosition();

                    if (rowCluesPosition.Length > 0)
                    {
                        // Starting at float.MinValue and taking Max keeps the largest x among this
                        // row's clue positions.
                        float minRowCluesX = float.MinValue;
                        for (int clueInRowIndex = 0; clueInRowIndex < rowCluesPosition.Length; clueInRowIndex++)
                        {
                            minRowCluesX = Mathf.Max(minRowCluesX, rowCluesPosition[clueInRowIndex].x);
                        }

                        sideFxPosition.x = minRowCluesX;
                        hasFoundClue = true;
                    }
                }

                if (!haveSetClue)
                {
                    sideFxPosition.y = row.transform.position.y;
                    haveSetClue = true;
                }
            }
        }

        hasFoundClue = false;
        haveSetClue = false;

        // The columns are given in reverse. The first col clue is located at the right of the grid.
        for (int colIndex = clues.colClue.GetClueCount() - 1; colIndex >= 0; --colIndex)
        {
            ClueArrayView col = clues.colClue.GetClueArray(colIndex);

            if (col != null)
            {
                if (!hasFoundClue)
                {
                    var colCluesPosition = col.GetCluesPosition();

                    if (colCluesPosition.Length > 0)
                    {
                        // Starting at float.MaxValue and taking Min keeps the smallest y among
                        // this column's clue positions.
                        float minColCluesY = float.MaxValue;
                        for (int clueInColIndex = 0; clueInColIndex < colCluesPosition.Length; clueInColIndex++)
                        {
                            minColCluesY = Mathf.Min(minColCluesY, colCluesPosition[clueInColIndex].y);
                        }

                        topFxPosition.y = minColCluesY;
                        hasFoundClue = true;
                    }
                }

                if (!haveSetClue)
                {
                    topFxPosition.x = col.transform.position.x;
                    haveSetClue = true;
                }
            }
        }

        // Each target is shifted by the gap between the other target and cell 0. For example, a
        // top y of 5 with cell 0 at y 3 lowers the side y by 2, and a side x of 1 with cell 0 at x
        // 4 raises the top x by 3. Neither line reads the value the other line changes, so their
        // order does not matter.
        sideFxPosition.y -= topFxPosition.y - cellArray.GetCell(0).transform.position.y;
        topFxPosition.x -= sideFxPosition.x - cellArray.GetCell(0).transform.position.x;
    }

    /// <summary>
    /// Moves both effects linearly in world space from where they are now to the targets over
    /// duration seconds, one step per frame. After each step, the optional callback receives the
    /// old and new positions of the side effect and then of the top effect.
    /// </summary>
    private IEnumerator MoveFxTo(Vector2 sideFxTargetPosition, Vector2 topFxTargetPosition, float duration,
        System.Action<Vector2, Vector2, Vector2, Vector2> onMoveCallback = null)
    {
        Vector2 sideFxInitialPosition = m_sideFx.position;
        Vector2 topFxInitialPosition = m_topFx.position;

        float elapsedTime = 0.0f;
        Vector2 oldSideFxPosition;
        Vector2 oldTopFxPosition;

        while (elapsedTime < duration)
        {
            yield return null; // wait for frame update

            elapsedTime += Time.deltaTime;
            // The clamp holds t at 1 on the frame that overshoots the duration.
            float t = Mathf.Clamp01(elapsedTime / duration);

            oldSideFxPosition = m_sideFx.transform.position;
            oldTopFxPosition = m_topFx.transform.position;
            m_sideFx.transform.position = Vector2.Lerp(sideFxInitialPosition, sideFxTargetPosition, t);
            m_topFx.transform.position = Vector2.Lerp(topFxInitialPosition, topFxTargetPosition, t);

            if (onMoveCallback != null)
            {
                onMoveCallback(oldSideFxPosition, m_sideFx.transform.position, oldTopFxPosition, m_topFx.transform.position);
            }

        }

        // The final snap lands exactly on the targets and reports one more step. If the duration
        // is zero or less, the loop is skipped and only this snap happens.
        oldSideFxPosition = m_sideFx.transform.position;
        oldTopFxPosition = m_topFx.transform.position;
        m_sideFx.transform.position = sideFxTargetPosition;
        m_topFx.transform.position = topFxTargetPosition;

        if (onMoveCallback != null)
        {
            onMoveCallback(oldSideFxPosition, m_sideFx.transform.position, oldTopFxPosition, m_topFx.transform.position);
        }
    }

    /// <summary>
    /// Fades in each clue array passed during this step. A row array fades when its y lies in (old
    /// y, new y] of the side effect, which means the effect is moving up. A column array fades when
    /// its x lies in [new x, old x) of the top effect, which means the effect is moving left. For
    /// example, with the side effect going from y 1.0 to 1.5, a row at y 1.2 fades and a row at y
    /// 2.0 ends the row scan.
    /// </summary>
    void RevealCluesWhenCrossed(Vector2 oldSideFxPosition, Vector2 newSideFxPosition, Vector2 oldTopFxPosition, Vector2 newTopFxPosition)
    {
        // Uses the active clue color, while the targets were computed from clue color 0.
        ClueColorView clueColorView = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView.GetActiveClueColor();

        // Row clues
        int rowClueCount = clueColorView.rowClue.GetClueCount();
        for (int rowIndex = rowClueCount - 1; rowIndex >= 0; --rowIndex)
        {
            ClueArrayView clueArrayView = clueColorView.rowClue.GetClueArray(rowIndex);
            if (clueArrayView != null)
            {
                float cluePositionY = clueArrayView.transform.position.y;

                // Cross
                if (cluePositionY > oldSideFxPosition.y && cluePositionY <= newSideFxPosition.y)
                {
                    clueArrayView.FadeTo(1.0f, m_clueFadeDuration);
                }
                // Not arrived
                else if (cluePositionY > newSideFxPosition.y)
                {
                    // Setting the index to 0 lets the decrement end the loop, so lower-indexed row
                    // arrays are not checked once one lies above the side effect.
                    rowIndex = 0; // We know we can stop here
                }
            }
        }

        // Column clues
        int columnClueCount = clueColorView.colClue.GetClueCount();
        for(int colIndex = columnClueCount - 1; colIndex >= 0; --colIndex)
        {
            ClueArrayView clueArrayView = clueColorView.colClue.GetClueArray(colIndex);
            if (clueArrayView != null)
            {
                float cluePositionX = clueArrayView.transform.position.x;

                // Cross
                if (cluePositionX < oldTopFxPosition.x && cluePositionX >= newTopFxPosition.x)
                {
                    clueArrayView.FadeTo(1.0f, m_clueFadeDuration);
                }
                // Not arrived
                else if (cluePositionX < newTopFxPosition.x)
                {
                    // Same early exit for columns once one lies left of the top effect.
                    colIndex = 0; // We know we can stop here
                }
            }
        }
    }

    #endregion
}
