/*
 * Shows a goal text and its check result by setting bool parameters on two Animators, whose names
 * are the enum member names. A typical pass is ShowGoal, then PrepareCheckmark, then
 * ShowCheckmark, then HideGoal. Set bools stay true until ResetStates clears them. The callback
 * given to ShowCheckmark is stored and run by OnEndOfAnimation.
 */
using UnityEngine;
using TMPro;
using System;

public class GoalNotifier : MonoBehaviour
{
	public Animator m_aniMain;
	public Animator m_aniCheckmark;
	public TextMeshProUGUI m_text;

	private Action m_actionOnEndAnim;

	public enum MainState
	{
		GoalCheck,
		GoalChecked,
		GoalChecking,
		Count
	}

	public enum CheckmarkState
	{
		Done,
		Completed,
		Failed,
		Reset,
		Progress,
		Count
	}

	public void ShowGoal ( string sText )
	{
		m_text.text = sText;
		SetMainState( MainState.GoalCheck );
	}

	public void PrepareCheckmark ()
	{
		SetMainState( MainState.GoalChecking );
	}

	public void ShowCheckmark ( CheckmarkState state, Action action = null )
	{
		// Overwrites any earlier callback; passing null means a later OnEndOfAnimation does
		// nothing.
		m_actionOnEndAnim = action;
		SetCheckmarkState( state );
	}

	public void HideGoal ()
	{
		SetMainState( MainState.GoalChecked );
		SetCheckmarkState( CheckmarkState.Reset );
	}

	public void ResetStates ()
	{
		// Each bool is cleared one by one because the setters touch only one parameter; Count is
		// not cleared.
		SetMainState( MainState.GoalCheck, false );
		SetMainState( MainState.GoalChecking, false );
		SetMainState( MainState.GoalChecked, false );
		SetCheckmarkState( CheckmarkState.Done, false );
		SetCheckmarkState( CheckmarkState.Completed, false );
		SetCheckmarkState( CheckmarkState.Failed, false );
		SetCheckmarkState( CheckmarkState.Reset, false );
		SetCheckmarkState( CheckmarkState.Progress, false );
	}

	public void OnEndOfAnimation ()
	{
		// The stored callback is not cleared here, so each further call runs it again.
		if ( m_actionOnEndAnim != null ) m_actionOnEndAnim();
	}

	private void SetMainState ( MainState state, bool bValue = true )
	{
		// The Animator must have a bool named exactly like the member, e.g. MainState.GoalCheck
		// sets "GoalCheck".
		m_aniMain.SetBool( state.ToString(), bValue );
	}

	private void SetCheckmarkState ( CheckmarkState state, bool bValue = true )
	{
		m_aniCheckmark.SetBool( state.ToString(), bValue );
	}

	private void Awake ()
	{
	}

	private void OnDestroy ()
	{
		m_actionOnEndAnim = null;
	}
}
