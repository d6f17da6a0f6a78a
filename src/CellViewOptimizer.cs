/*
 * Keeps an object's intended parent and local pose while it sits under a pool transform when
 * inactive. SetParent records them, and Init or OnEnable moves the object back and restores them,
 * but only after Init has run and before Reset clears it.
 */
using UnityEngine;

public class CellViewOptimizer : MonoBehaviour
{
    public bool m_bUpdateRotation = true;
    public bool m_bUpdatePosition = true;

    private Transform m_tParent = null;
    private Quaternion m_qLocalRotation;
    private Vector3 m_v3LocalPosition = Vector3.zero;
    private bool m_bInitialized = false;

    public void Init()
    {
        m_bInitialized = true;
        if (gameObject.activeInHierarchy)
        {
            RealSetParent();
        }
    }

    public void Reset()
    {
        m_bInitialized = false;
    }

    public void SetParent(Transform tParent, Transform tPool)
    {
        // Restores any previously recorded parent and pose first, so the local values captured
        // below come from that restored state under the new parent.
        RealSetParent();

        m_tParent = tParent;
        transform.SetParent(tParent);
        if (m_bUpdateRotation)
        {
            m_qLocalRotation = transform.localRotation;
        }

        if (m_bUpdatePosition)
        {
            m_v3LocalPosition = transform.localPosition;
        }

        // An inactive object is parked under the pool, and its recorded parent, rotation and
        // position are reapplied when it is enabled.
        if (!gameObject.activeInHierarchy && tPool != null)
        {
            transform.SetParent(tPool);
        }
    }

    private void OnEnable()
    {
        RealSetParent();
    }

    private void RealSetParent()
    {
        // Does nothing until Init has run and a parent has been recorded, so enabling before Init
        // leaves the hierarchy as it is.
        if (m_bInitialized && m_tParent != null)
        {
            transform.SetParent(m_tParent);

            if (m_bUpdateRotation)
            {
                transform.localRotation = m_qLocalRotation;
            }

            if (m_bUpdatePosition)
            {
                transform.localPosition = m_v3LocalPosition;
            }
        }
    }
}
