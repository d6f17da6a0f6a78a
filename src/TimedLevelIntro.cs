/*
 * Runs the base animator intro and then activates the time counter of the current level's
 * ClassicHUD. OnAnimationDisplayTimer activates the same counter whenever an animation event calls
 * it, so the counter can appear earlier.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Scripts/HUD/Intro/Timed Level intro")]
public class TimedLevelIntro : BrickHUDIntroAnimation
{
    public override IEnumerator ProcessRoutine()
    {
        yield return base.ProcessRoutine();

        ClassicTimeCounter timeCounter = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.GetHud<ClassicHUD>().timeCounter;
        timeCounter.gameObject.SetActive(true);
    }

    // Called from an animation

    void OnAnimationDisplayTimer()
    {
        ClassicTimeCounter timeCounter = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.GetHud<ClassicHUD>().timeCounter;
        timeCounter.gameObject.SetActive(true);
    }
}
