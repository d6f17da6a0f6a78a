/*
 * Each frame, while m_bUpdateValue is set, copies m_bEnable onto the referenced Behaviour's
 * enabled flag.
 */
using UnityEngine;

public class AnimationEnableComponent : MonoBehaviour
{
    public bool m_bUpdateValue = false;
    public bool m_bEnable = false;
	[SerializeField] private Behaviour m_behaviour = null;

    private void Update()
    {
        if (m_bUpdateValue)
        {
			m_behaviour.enabled = m_bEnable;
        }
    }
}
