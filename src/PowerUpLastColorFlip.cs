/*
 * Moves a power object and a point object under serialized root transforms for an animation, and
 * puts them back under their previous parents in OnEndAnim, which then fires the optional
 * callback. Init must run first, because it records the old parents that OnEndAnim restores.
 */
using UnityEngine;

public class PowerUpLastColorFlip : MonoBehaviour
{
	public delegate void OnEndAnimCallback();

	[SerializeField]
	private Transform m_trPowerRoot;
	[SerializeField]
	private Transform m_trPointRoot;

	private OnEndAnimCallback m_onEndAnimCbk;
	private GameObject m_goPowerInstance;
	private GameObject m_goPointInstance;
	private Transform m_trOldPowerParent;
	private Transform m_trOldPointParent;

	public PowerUpLastColorFlip() { }

	public void Init(GameObject goPower, GameObject goPoint, OnEndAnimCallback cbk = null)
    {
        m_goPowerInstance = goPower;
        m_goPointInstance = goPoint;
        m_onEndAnimCbk = cbk;

        m_trOldPowerParent = goPower.transform.parent;
        m_trOldPointParent = goPoint.transform.parent;

        goPower.transform.SetParent(m_trPowerRoot);
        goPoint.transform.SetParent(m_trPointRoot);

        // SetParent without a second argument keeps the world transform, which changes local
        // scale, so scale is reset to one after each reparent.
        m_goPowerInstance.transform.localScale = Vector3.one;
        m_goPointInstance.transform.localScale = Vector3.one;
    }

	public void OnEndAnim()
    {
		// If either instance has been destroyed, the restore is skipped but the callback still
		// fires.
		if (m_goPowerInstance != null && m_goPointInstance != null)
		{
            m_goPowerInstance.transform.SetParent(m_trOldPowerParent);
            m_goPointInstance.transform.SetParent(m_trOldPointParent);

            m_goPowerInstance.transform.localScale = Vector3.one;
            m_goPointInstance.transform.localScale = Vector3.one;
        }

		if (m_onEndAnimCbk != null)
		{
			m_onEndAnimCbk();
        }
    }
}
