/*
 * Plays a HUD intro by enabling the Animator cached from this object in Awake, then yielding each
 * frame until every layer is out of transition and its current state has reached its end. Callers
 * can yield on ProcessRoutine to wait for the intro to finish.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Scripts/HUD/Intro/HUD Intro Animation")]
public class BrickHUDIntroAnimation : BrickHUDIntroComponent
{
    private Animator m_animator;

    public override IEnumerator ProcessRoutine()
    {
        m_animator.enabled = true;

        yield return null; // wait for animator to update 1 frame

        bool allLayersInStableState = false;

        // wait for the animator termination
        while (!allLayersInStableState)
        {
            allLayersInStableState = true;

            // The layer scan stops at the first unstable layer, and the outer loop then waits a
            // frame before scanning again.
            for (int layerIndex = 0; allLayersInStableState && layerIndex < m_animator.layerCount; ++layerIndex)
            {
                if (m_animator.IsInTransition(layerIndex))
                {
                    allLayersInStableState = false;
                }
                else
                {
                    var stateInfo = m_animator.GetCurrentAnimatorStateInfo(layerIndex);

                    // A normalized time of 1 or more means the state has played through once, so a
                    // looping state also counts as stable after its first cycle.
                    if (stateInfo.normalizedTime < 1.0f)
                    {
                        allLayersInStableState = false;
                    }
                }
            }

            yield return null;
        }
    }

    // MonoBehaviour

    protected override void Awake()
    {
        m_animator = GetComponent<Animator>();
    }
}
