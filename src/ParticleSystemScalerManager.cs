/*
 * Gives every ParticleSystemScaler under this object one shared factor whenever the rect is
 * resized. The factors come from the ratio of the current rect size to m_referenceSize, and
 * m_referenceScale chooses how the width and height ratios are combined. Scalers are collected
 * once in Awake, including inactive ones, so scalers added later receive no value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Automatically adapt Unity particle system on screen resizes.
/// </summary>
[ExecuteInEditMode]
public class ParticleSystemScalerManager : UIBehaviour
{
    /// <summary>
    /// Each policy reduces the two ratios to a single uniform factor, so particles are never
    /// stretched unevenly.
    /// </summary>
    private enum ScalePolicy
    {
        OnWidth,
        OnHeight,
        OnMinimum,
        OnMaximum,
        OnMinimalChange,
        OnMaximalChange,
    }

    [SerializeField] private Vector2 m_referenceSize;
    [SerializeField] private ScalePolicy m_referenceScale;

    private RectTransform m_transform;
    private ParticleSystemScaler[] m_particleSystemScalers;

    protected override void Awake()
    {
        base.Awake();

        m_transform = this.GetComponent<RectTransform>();

        m_particleSystemScalers = this.GetComponentsInChildren<ParticleSystemScaler>(true);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (m_transform != null)
        {
            Vector2 size = m_transform.rect.size;

            // Compute each scale from reference size
            float scaleOnWidth = size.x / m_referenceSize.x;
            // A ratio of 1 on an axis means that dimension equals the reference.
            float scaleOnHeight = size.y / m_referenceSize.y;
            float scale;
            switch (m_referenceScale)
            {
                case ScalePolicy.OnWidth:
                    scale = scaleOnWidth;
                    break;

                case ScalePolicy.OnHeight:
                    scale = scaleOnHeight;
                    break;

                // Example: ratios 2 and 0.8 give 0.8 here and 2 for OnMaximum.
                case ScalePolicy.OnMinimum:
                    scale = Mathf.Min(scaleOnWidth, scaleOnHeight);
                    break;

                case ScalePolicy.OnMaximum:
                    scale = Mathf.Max(scaleOnWidth, scaleOnHeight);
                    break;

                // Picks the ratio closer to 1. With ratios 2 and 0.8 the changes are 1 and 0.2, so
                // 0.8 wins. A tie goes to width.
                case ScalePolicy.OnMinimalChange:
                    float changeOnWidth = Mathf.Abs(scaleOnWidth - 1.0f);
                    float changeOnHeight = Mathf.Abs(scaleOnHeight - 1.0f);
                    scale = (changeOnWidth <= changeOnHeight) ? scaleOnWidth : scaleOnHeight;
                    break;

                // Picks the ratio farther from 1. With the same ratios, 2 wins; a tie also goes to
                // width.
                case ScalePolicy.OnMaximalChange:
                    changeOnWidth = Mathf.Abs(scaleOnWidth - 1.0f);
                    changeOnHeight = Mathf.Abs(scaleOnHeight - 1.0f);
                    scale = (changeOnWidth >= changeOnHeight) ? scaleOnWidth : scaleOnHeight;
                    break;

                // Only reached for a value outside the enum; it leaves particles at their
                // reference scale.
                default:
                    scale = 1.0f;
                    break;
            }

            for (int i = 0; i < m_particleSystemScalers.Length; ++i)
            {
                // The same factor is written to every scaler on each resize.
                m_particleSystemScalers[i].scale = scale;
            }
        }
    }
}
