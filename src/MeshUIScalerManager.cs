/*
 * Stretches every MeshFilter's transform under this object along with the rect. Awake records each
 * one's starting local scale. On every rect resize, x and y of those scales are multiplied by the
 * ratio of the current rect size to m_referenceSize, and z is kept. Meshes are collected once,
 * including inactive ones.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Automatically adapt mesh on screen resizes.
/// </summary>
[ExecuteInEditMode]
public class MeshUIScalerManager : UIBehaviour
{
    [SerializeField] private Vector2 m_referenceSize;

    private RectTransform m_transform;
    private MeshFilter[] m_meshes;
    private Vector3[] m_referenceScales;

    protected override void Awake()
    {
        base.Awake();

        m_transform = this.GetComponent<RectTransform>();

        m_meshes = this.GetComponentsInChildren<MeshFilter>(true);
        m_referenceScales = new Vector3[m_meshes.Length];
        for (int i = 0; i < m_meshes.Length; ++i)
        {
            m_referenceScales[i] = m_meshes[i].transform.localScale;
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // Resize notifications that arrive while m_transform is still unset are skipped.
        if (m_transform != null)
        {
            Vector2 size = m_transform.rect.size;

            // Compute each scale from reference size
            float scaleOnWidth = size.x / m_referenceSize.x;
            float scaleOnHeight = size.y / m_referenceSize.y;
            for (int i = 0; i < m_meshes.Length; ++i)
            {
                m_meshes[i].transform.localScale = new Vector3(m_referenceScales[i].x * scaleOnWidth, m_referenceScales[i].y * scaleOnHeight, m_referenceScales[i].z);
            }
        }
    }
}
