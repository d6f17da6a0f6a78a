using UnityEngine;

//----------------------------------------------------------------------------
// AttractorParticles
// Root of a menu particle effect whose particles fly from an emitter to a target (coins to the
// currency counter, SelreniaTools.ShowFxRewardRoutine): the Playground system emits from m_trEmitter and
// its attractor manipulator is bound to m_trTarget. The caller moves both to the world positions
// it wants.
//----------------------------------------------------------------------------
public class AttractorParticles : MonoBehaviour
{
	public Transform	m_trEmitter		= null;
	public Transform	m_trTarget		= null;
}
