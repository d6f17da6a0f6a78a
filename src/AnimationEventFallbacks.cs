/*
 * Empty public handlers named like animation events, so those events find a matching method on
 * this object and do nothing.
 */
using UnityEngine;

public class AnimationEventFallbacks:MonoBehaviour
{

    public void OnIconToUi()
    {
    }

    public void OnAnimatorOver()
    {
    }

    public void OnShieldBroken()
    {
    }

    public void OnProgressBarFillLeft()
    {
    }

    public void OnProgressBarFillRight()
    {
    }

    public void OnProgressBarUnfill()
    {
    }

    public void OnLaunchPower()
    {
    }

    public void OnRevealDone()
    {

    }
}
