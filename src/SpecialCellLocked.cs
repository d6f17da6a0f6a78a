/*
 * Exposes, read-only, the prefab used for a locked cell's destruction effect, set in the
 * inspector.
 */
using UnityEngine;

public class SpecialCellLocked : MonoBehaviour {
    [SerializeField]
    private GameObject m_destructionFxPrefab = null;
    public GameObject destructionFxPrefab {
        get { return m_destructionFxPrefab; }
    }
}
