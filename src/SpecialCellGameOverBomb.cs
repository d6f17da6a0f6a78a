/*
 * Game-over bomb variant of the countdown cell, whose visuals run on animator parameters instead
 * of text color. UpdateValue sets the Countdown integer, and when the animator is in Bomb_idle it
 * runs ShowTriggeredRoutine. That routine lifts the bomb and its counter to MenuFX for the length
 * of the Bomb_countdown clip, then puts them back in Grid. ExplodeRoutine stops that routine,
 * raises sorting, shakes the GridView, triggers Explode and waits for OnEndExplosion. It then
 * destroys the CellView brick passed as data and runs the completion action.
 */
using System.Collections;
using UnityEngine;

public class SpecialCellGameOverBomb : SpecialCellCountdown {
    [SerializeField]
    private GameObject m_goCounterBkg = null;
    [SerializeField]
    private GameObject m_goCounterText = null;

    private Coroutine m_triggeredRoutine = null;

    /// <summary>
    /// Replaces the base logic: there is no color change and no Danger or Critical flag. At init
    /// only the text is set.
    /// </summary>
    public override void UpdateValue(int nValue, bool bInit = false) {
        m_txtValue.text = nValue.ToString();

        if (m_cellAnimator != null && !bInit) {
            m_cellAnimator.SetInteger("Countdown", nValue);
            if (m_cellAnimator.GetCurrentAnimatorStateInfo(0).IsName("Bomb_idle")) {
                // The handle is kept so ExplodeRoutine can stop a pending lift before it resets
                // the sorting.
                m_triggeredRoutine = StartCoroutine(ShowTriggeredRoutine());
            }
        }
    }

    /// <summary>
    /// Left empty so the animator's Countdown state is not cleared.
    /// </summary>
    public override void ResetAnimator() {
        return;
    }

    protected override IEnumerator ExplodeRoutine(object explosionData) {
        if (m_triggeredRoutine != null) {
            StopCoroutine(m_triggeredRoutine);
            m_triggeredRoutine = null;
        }

        //Always on a ui canvas, too fancy to change the structure :p
        ChangeSortingLayer("MenuFX");
        // Orders 1 and 2 keep the counter background and its text above the bomb itself at order
        // 0.
        SelreniaTools.SetSorting(m_goCounterBkg, "MenuFX", 1);
        SelreniaTools.SetSorting(m_goCounterText, "MenuFX", 2);
        GridView gv = GameObject.FindObjectOfType<GridView>();
        if(gv != null)
            StartCoroutine(SelreniaTools.ShakeRoutine(gv.transform, GameParams.CELL_ERROR.fShakeDuration, GameParams.CELL_ERROR.fShakeAmplitude, 0.05f));

        yield return new WaitForSeconds(0.3f);

        // Starts false so that without an animator the wait is skipped. With one, only
        // OnEndExplosion releases the wait.
        m_bIsAnimated = false;
        if (m_cellAnimator != null) {
            lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks(SoundManager.Bricks.BombExplode, false, true);
            m_bIsAnimated = true;
            m_cellAnimator.SetTrigger("Explode");
        }

        while (m_bIsAnimated) {
            yield return null;
        }

        if (explosionData != null && explosionData is CellView) {
            CellView cell = explosionData as CellView;
            if (cell != null) {
                cell.DestroyCellBrickObject();
            }
        }

        PlayEndOfAnimationAction(false);
    }

    public override void PlayDestroyAnimation(System.Action dlg) {
        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks(SoundManager.Bricks.BombDiffuse, false, true);
        base.PlayDestroyAnimation(dlg);
    }

    public void OnEndExplosion() {
        m_bIsAnimated = false;
    }

    private IEnumerator ShowTriggeredRoutine() {
        m_cellAnimator.SetTrigger("Trigered");
        ChangeSortingLayer("MenuFX");
        SelreniaTools.SetSorting(m_goCounterBkg, "MenuFX", 1);
        SelreniaTools.SetSorting(m_goCounterText, "MenuFX", 2);

        float fDuration = SelreniaTools.GetClipLengthOfAnimator(m_cellAnimator, "Bomb_countdown");
        yield return new WaitForSeconds(fDuration);

        // A null name removes the Canvas component; the counter goes back to the same Grid orders,
        // 20 and 21, that Start sets.
        ChangeSortingLayer(null);
        SelreniaTools.SetSorting(m_goCounterBkg, "Grid", 20);
        SelreniaTools.SetSorting(m_goCounterText, "Grid", 21);
    }

    /// <summary>
    /// Overrides the base Awake without calling it, so the fixed-rotation component goes on the
    /// whole object instead of the text.
    /// </summary>
    protected override void Awake() {
        gameObject.AddComponent<CellViewItemFixedRotation>();
    }

    private void Start() {
        SelreniaTools.SetSorting(m_goCounterBkg, "Grid", 20);
        SelreniaTools.SetSorting(m_goCounterText, "Grid", 21);
    }
}
