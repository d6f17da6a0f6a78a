/*
 * Plays the freeze generator's idle, die and spawn animator states by name, and does nothing
 * without an animator or for Count. OnEndSpawn returns to idle; OnEndDie deactivates the object.
 */
using UnityEngine;

public class CellFreezeGeneratorView : MonoBehaviour
{
	public enum GeneratorState
	{
		Idle,
		Spawn,
		Die,
		Count
	}
	
	public Animator m_Animator;
	
	public void OnEndSpawn()
	{
		SetState(GeneratorState.Idle);
	}

	public void OnEndDie()
	{
		gameObject.SetActive(false);
	}

	public void SetState(GeneratorState state)
	{
		if (m_Animator == null)
			return;
		switch(state)
		{
		case GeneratorState.Idle :
			m_Animator.Play("ANIM_cell_glass_generator_idle");
			break;
		case GeneratorState.Die :
			m_Animator.Play("ANIM_cell_glass_generator_die");
			break;
		case GeneratorState.Spawn :
			m_Animator.Play("ANIM_cell_glass_generator_Generate");
			break;
		}
	}
}
