/*
 * Holds the share weight that lwWeightedLayout reads for this child, with a default of 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("Layout/garretec/Layout Weighted Element", 140)]
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class lwWeightedLayoutElement : UIBehaviour
{
    [SerializeField]
    private uint m_nWeight = 1;



    [SerializeField] 
    public uint nWeight
    {
        get { return m_nWeight; }
        // Only a real change requests a layout rebuild, and only while the component is active.
        set { if (m_nWeight != value) { m_nWeight = value; SetDirty(); } }
    }
    


    protected void SetDirty()
    {
        if (!IsActive())
            return;

        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}
