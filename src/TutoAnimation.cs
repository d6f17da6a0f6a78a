/*
 * Drives a tutorial animation built from a main Animator and a chest Animator. The public On...
 * methods record progress in flags that others poll through the properties, and OnEndAnimation
 * also runs the callback given to Init. After OnWaitingTouch, Update waits for any key or button
 * press and fires the main animator's TapToContinue trigger once. ExecuteCommand pauses, resumes
 * or fades the animation by name.
 */
using UnityEngine;
using System;

public class TutoAnimation : MonoBehaviour
{
    public bool bIsAnimationStarted { get { return m_bIsAnimationStarted; } }
    public bool bIsAnimationUpdated { get { return m_bIsAnimationUpdated; } }
    public bool bIsAnimationFinished { get { return m_bIsAnimationFinished; } }

    /// <summary>
    /// Stores the end callback (null for none) and clears only the finished flag; the started and
    /// updated flags keep their values.
    /// </summary>
    public void Init(Action action = null)
    {
        m_endAnimAction = action;

        m_bIsAnimationFinished = false;
    }

    public void ExecuteCommand(string sCommand)
    {
        // Pause and Unpause set the speed of both animators, FadeOut triggers only the main
        // animator, and any other command is ignored.
        switch(sCommand)
        {
            
            case "Pause":
                {
                    m_mainAnimator.speed = 0;
                    m_chestAnimator.speed = 0;
                    break;
                }
            case "Unpause":
                {
                    m_mainAnimator.speed = 1;
                    m_chestAnimator.speed = 1;
                    break;
                }
            case "FadeOut":
                {
                    m_mainAnimator.SetTrigger("FadeOut");
                    break;
                }
        }
    }

    public void OnStartAnimation()
    {
        m_bIsAnimationStarted = true;
    }

    public void OnWaitingTouch()
    {
        m_bIsWaitingTouch = true;
    }

    public void OnUpdateAnimation()
    {
        m_bIsAnimationUpdated = true;
    }

    public void OnEndAnimation()
    {
        m_bIsAnimationFinished = true;

        if(m_endAnimAction != null)
            m_endAnimAction();
    }

    public void DestroyMe()
    {
        Destroy(gameObject);
    }

    private void Update()
    {
        // The flag is cleared right after the trigger, so one press fires it only once per
        // OnWaitingTouch.
        if(m_bIsWaitingTouch)
        {
            if (Input.anyKeyDown)
            {
                m_mainAnimator.SetTrigger("TapToContinue");
                m_bIsWaitingTouch = false;
            }
        }
    }
	
    [SerializeField]
    private Animator m_mainAnimator;
    [SerializeField]
    private Animator m_chestAnimator;
	
    private Action m_endAnimAction;

    private bool m_bIsAnimationStarted;
    private bool m_bIsAnimationUpdated;
    private bool m_bIsAnimationFinished;
    private bool m_bIsWaitingTouch;
}
