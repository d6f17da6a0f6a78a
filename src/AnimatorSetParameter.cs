using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>
/// This class allows you to manage one or more animators and animate elements at one point in time and under certain conditions
/// To do this you need to attach as many AnimatorSetParameter scripts as needed on the parent/child need
/// Each AnimatorSetParameter is called animator dispatcher {@see m_instructions}
/// And the getter components are the targets of the animator dispatchers {@see m_target}
/// </para>
/// <para>
/// If you were to have multiple animator dispatchers, do not forget that some store their opening parent which allows you
/// and could storing the bubbling of events (/!\ If no logic has been added to the scripts).
/// It is not possible to have more than 2 levels of 'bubbling'
/// </para>
/// 
/// <para>
/// Animation modifying a dispatcher does the following:
///  - Directly specify the new values of the animator getter
///	 - Triggers event with the index of instruction to execute
/// </para>
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatorSetParameter : MonoBehaviour
{
	#region Class Instruction
	/// <summary>
	/// Instruction is the set of values to load into a getter that
	/// must have a corresponding parameter in an animator
	/// </summary>
	[System.Serializable]
	public class Instruction
	{
		[SerializeField]
		public string instructionName;	// Name of the instruction must be unique and without space
		[SerializeField]
		public Animator target;			// Target on which to set specified parameter

		[SerializeField]
		public string parameter;		// The parameter (wrap or not) to assign settings
		[SerializeField]
		public bool booleanValue;		// Parameter value for a boolean value (or trigger)
		[SerializeField]
		public int integerValue;		// Parameter value for an integer
		[SerializeField]
		public float floatValue;		// Parameter value for a float

		/// <summary>
		/// Set to -1 by FillParameterInfos when the parameter name is not found on the target.
		/// </summary>
		internal int parameterHashName;	// Name of the target parameter   (= -1 -> Unknown)
		internal int parameterIndex;	// Index of the target in the array (= -1 -> Unknown)
	}
	#endregion

	[SerializeField]
	public Instruction[] m_instructions;
	[SerializeField]
	public Instruction[] m_events;

	private AnimatorSetParameter									m_aspParent;	// The visible object control up

	private Dictionary<string, Instruction>							m_dicInstructions;
	private Dictionary<string, Instruction>							m_dicEvents;

	/// <summary>
	/// Let the animation acts instruction with the specified identifier in the m_instrucion variable
	/// </summary>
	/// <param name="sInstructionName">Name of instruction { /!\ CASE SENSITIVE}</param>
	public void AnimationExecuteInstruction(string sInstructionName)
	{
		Instruction instruction;

		// Instructions are looked up before events, so when both hold the same name the
		// instruction wins.
		if (m_dicInstructions.ContainsKey(sInstructionName))
			instruction = m_dicInstructions[sInstructionName];
		else if (m_dicEvents.ContainsKey(sInstructionName))
			instruction = m_dicEvents[sInstructionName];
		else
			instruction = null;

		if (instruction != null)
		{
			// The cached index is trusted while the hash is set; parameters added or removed on
			// the target later are not detected.
			if (instruction.parameterHashName != -1)
			{
				switch (instruction.target.parameters[instruction.parameterIndex].type)
				{
				case AnimatorControllerParameterType.Bool:
					instruction.target.SetBool(instruction.parameterHashName, instruction.booleanValue);
					break;
				case AnimatorControllerParameterType.Trigger:
					if (instruction.booleanValue)
						instruction.target.SetTrigger(instruction.parameterHashName);
					else
						instruction.target.ResetTrigger(instruction.parameterHashName);
					break;
				case AnimatorControllerParameterType.Int:
					instruction.target.SetInteger(instruction.parameterHashName, instruction.integerValue);
					break;
				case AnimatorControllerParameterType.Float:
					instruction.target.SetFloat(instruction.parameterHashName, instruction.floatValue);
					break;
				default:
					Debug.LogError("Parameter " + instruction.parameter + "of animator " + instruction.target.gameObject + "is a " + instruction.target.parameters[instruction.parameterIndex].type);
					break;
				}
			}
			else
			{
				// The parameter is looked up again on demand in case the controller has changed
				// since Start; if it is still missing, SetBool is called by name.
				FillParameterInfos(instruction);
				if (instruction.parameterHashName != -1)
					AnimationExecuteInstruction(instruction.instructionName);
				else
					instruction.target.SetBool(instruction.parameter, instruction.booleanValue);
			}
		}
		else
		{
			Debug.LogError("AnimatorSetParameter on " + gameObject + " was asked to execute " + sInstructionName + " but it doesn't contain it.");
		}
	}

	/// <summary>
	/// Call events animator getter of Parent (if the parent is AnimatorSetParameter)
	/// </summary>
	/// <param name="sEvent">Name of the event { /!\ CASE SENSITIVE}</param>
	/// <remarks> Recursion The tree if one Animator parent of parents must have a knowledge of this event
	/// Pass as a priority, local events then go back to the animator parent (allows multiple cross-recursion to the child animators)</remarks>
	public void AnimationCallEventInParent(string sEvent)
	{
		if (m_aspParent == null)
		{
			Debug.LogError("Event " + sEvent + " couldn't be found in a parent parameter");
		}
		else
		{
			// The parent runs the event itself if it has it, and otherwise passes it up to its own
			// parent, so an event climbs the hierarchy until some level holds it.
			m_aspParent.TryExecuteEvent(sEvent);
		}
	}

	private void OnTransformParentChanged()
	{
		FindParentAnimator();
	}

	private void Start()
	{
		m_dicInstructions = new Dictionary<string, Instruction>();
		m_dicEvents = new Dictionary<string, Instruction>();

		for (int i = 0; i < m_instructions.Length; ++i)
		{
			FillParameterInfos(m_instructions[i]);
			// Dictionary.Add throws on a duplicate name, which is why instruction names must be
			// unique.
			m_dicInstructions.Add(m_instructions[i].instructionName, m_instructions[i]);
		}

		for (int i = 0; i < m_events.Length; ++i)
		{
			FillParameterInfos(m_events[i]);
			m_dicEvents.Add(m_events[i].instructionName, m_events[i]);
		}

		FindParentAnimator();
	}

	private void FindParentAnimator()
	{
		if (transform.parent != null)
		{
			// The search starts at the parent transform, so the component on this object is never
			// found as its own parent.
			m_aspParent = transform.parent.GetComponentInParent<AnimatorSetParameter>();
		}
	}

	private void TryExecuteEvent(string sEvent)
	{
		if (m_dicEvents.ContainsKey(sEvent))
		{
			AnimationExecuteInstruction(sEvent);
		}
		else
		{
			AnimationCallEventInParent(sEvent);
		}
	}

	/// <summary>
	/// Initializes the property values <code>Instruction</code> (indexes, hash name of the parameter to 'targeter')
	/// </summary>
	/// <param name="instruction">Instruction instance of the AnimatorSetParameter to initialize</param>
	/// <seealso cref="Instruction"/>
	private void FillParameterInfos(Instruction instruction)
	{
		AnimatorControllerParameter[] parameters = instruction.target.parameters;
		instruction.parameterHashName = -1;
		int i = 0;
		// Parameter names are compared exactly, so matching is case sensitive.
		while (i < parameters.Length && parameters[i].name != instruction.parameter)
			++i;

		if (i < parameters.Length)
		{
			instruction.parameterHashName = parameters[i].nameHash;
			instruction.parameterIndex = i;
		}
	}
}
