using UnityEngine;

/// <summary>
/// Special class used to keep the rotation of the CellView elements fixed in world space 
/// with respect to the grid's rotation.
/// </summary>
[AddComponentMenu("")]
public class CellViewItemFixedRotation : MonoBehaviour
{
    private GridView m_parentGridView = null;
    private bool m_isEnabled = false;

    /// <summary>
    /// Subscribes on every enable and unsubscribes on every disable, so a pooled item never keeps a
    /// handler on a grid it has left.
    /// </summary>
    private void OnEnable()
    {
        m_isEnabled = true;

        // Grab the reference to the grid and register to its rotation event
        m_parentGridView = GetComponentInParent<GridView>();
        // Starts from no local rotation so later turn deltas add up from a known base.
        transform.localRotation = Quaternion.identity;
        if (m_parentGridView != null)
        {
            // Takes the grid's unrotated world orientation so it matches items enabled earlier.
            Transform gridTransform = m_parentGridView.transform;
            transform.rotation = gridTransform.rotation * Quaternion.Inverse(gridTransform.localRotation);
            m_parentGridView.OnRotation += OnRotation;
        }
    }

    private void OnDisable()
    {
        // Unregister to the rotation event
        if (m_parentGridView != null)
        {
            m_parentGridView.OnRotation -= OnRotation;
        }
        m_parentGridView = null;
        m_isEnabled = false;
    }

    /// <summary>
    /// A reparent while enabled moves the subscription to the new parent grid; while disabled,
    /// OnEnable does that instead.
    /// </summary>
    private void OnTransformParentChanged()
    {
        if (m_isEnabled)
        {
            if (m_parentGridView != null)
            {
                m_parentGridView.OnRotation -= OnRotation;
            }

            m_parentGridView = GetComponentInParent<GridView>();
            if (m_parentGridView != null)
            {
                m_parentGridView.OnRotation += OnRotation;
            }
        }
    }

    /// <summary>
    /// Counter-rotates by the same delta the grid turned, so the item keeps its world orientation.
    /// </summary>
    private void OnRotation(float fAngle)
    {
        transform.Rotate(new Vector3(0, 0, -fAngle));
    }
}
