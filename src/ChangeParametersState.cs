using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script used to set animator parameters at entrance and exit of an animator state
/// </summary>
public class ChangeParametersState : StateMachineBehaviour
{
    // Data of the parameter to change at a particular moment in the animation
    [Serializable]
    private struct ParameterData
    {
        /// <summary>
        /// Only the field that matches the parameter's type in the controller is used; for a
        /// trigger, booleanValue true sets it and false resets it.
        /// </summary>
        [SerializeField] public string parameterName;
        [SerializeField] public bool booleanValue;
        [SerializeField] public int integerValue;
        [SerializeField] public float floatValue;
    }

    // List of animator parameters to modify on start of animation
    [SerializeField] private ParameterData[] m_onAnimationStart;

    // List of animator parameters to modify on end of animation
    [SerializeField] private ParameterData[] m_onAnimationStop;

    /// <summary>
    /// Change the parameters on animation start
    /// </summary>
    /// <param name="animator"></param>
    /// <param name="stateInfo"></param>
    /// <param name="layerIndex"></param>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ProcessArray(animator, m_onAnimationStart);
    }

    /// <summary>
    /// change the parameters on animi=ationEnd
    /// </summary>
    /// <param name="animator"></param>
    /// <param name="stateInfo"></param>
    /// <param name="layerIndex"></param>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ProcessArray(animator, m_onAnimationStop);
    }

    /// <summary>
    /// Process the list of parameters to modify
    /// </summary>
    /// <param name="animator"></param>
    /// <param name="array"></param>
    private static void ProcessArray(Animator animator, ParameterData[] array)
    {
        // Entries are applied in array order, so a later entry for the same parameter overrides an
        // earlier one.
        for (int parameterIndex = 0; parameterIndex < array.Length; ++parameterIndex)
        {
            // Looks parameters up by name each time; a name missing from the controller is
            // silently ignored, as is an empty name.
            AnimatorControllerParameter parameter = Array.Find(animator.parameters, item => item.name == array[parameterIndex].parameterName);
            if (parameter != null)
            {
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Trigger:
                        if (array[parameterIndex].booleanValue)
                        {
                            // Uses nameHash from the found parameter, so no hash has to be
                            // computed from the string.
                            animator.SetTrigger(parameter.nameHash);
                        }
                        else
                        {
                            animator.ResetTrigger(parameter.nameHash);
                        }
                        break;

                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(parameter.nameHash, array[parameterIndex].booleanValue);
                        break;

                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(parameter.nameHash, array[parameterIndex].integerValue);
                        break;

                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(parameter.nameHash, array[parameterIndex].floatValue);
                        break;
                }
            }
        }
    }
}
