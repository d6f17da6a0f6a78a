/*
 * Component on each profile toggle prefab that exposes the transform under which
 * ColorProfileSelectionPopup parents the instantiated profile view, so the preview sits inside its
 * toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Color profile selection toggle.
/// </summary>
[RequireComponent(typeof(Toggle))]
[AddComponentMenu("UI/Menus/Settings/Color Profile/Color Profile Selection Toggle")]
public class ColorProfileSelectionToggle : UIBehaviour
{
    //------------------------------------------------------------------------//
    // PUBLIC ACCESSORS
    //------------------------------------------------------------------------//

    public RectTransform profileParentTransform
    {
        // Returns the serialized reference as is; the popup uses it right after instantiation
        // without a null check.
        get {   return m_profileParentTransform;    }
    }

    //------------------------------------------------------------------------//
    // INTERNAL
    //------------------------------------------------------------------------//
    [SerializeField] RectTransform m_profileParentTransform  = null;
}
