using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Color profile selection popup.
/// Apply the selected profile
/// </summary>
[AddComponentMenu("UI/Menus/Settings/Color Profile/Color Profile Selection Popup")]
public class ColorProfileSelectionPopup : GameMenu
{
    [Header("Color Profile Selection Menu")]
    [SerializeField] LayoutGroup    m_profileParentLayout   = null;
    [SerializeField] GameObject     m_profileViewPrefab     = null;
    [SerializeField] GameObject     m_profileTogglePrefab   = null;
    [SerializeField] ToggleGroup    m_toggleGroup           = null;
    [SerializeField] Button         m_cancelButton          = null;
    [SerializeField] Button         m_validateButton        = null;

    //  Ivars

    int     m_nSelectionIndex   = 0;
    //------------------------------------------------------------------------//
    // GAME LIFE CYCLE
    //------------------------------------------------------------------------//

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_cancelButton.onClick.AddListener(OnCancelClicked);
        m_validateButton.onClick.AddListener(OnValidationClicked);

        //  load the color palette data
        int nPaletteCount = lwAssetHolder.GetAssetArrayCount("ConstantColorPalette", false);

        // The working selection starts from the saved profile, so cancelling leaves the save
        // untouched.
        m_nSelectionIndex = m_pGame.save.m_nColorProfile;

        Toggle selectedToggle = null;

        for ( int i = 0; i < nPaletteCount; ++i )
        {
            ConstantColorPalette colorPalette = lwAssetHolder.GetArrayAssetElement<ConstantColorPalette>("ConstantColorPalette", i);

            //  create a toggle instance
            GameObject oToggle = GameObject.Instantiate(m_profileTogglePrefab);
            oToggle.transform.SetParent(m_profileParentLayout.transform, false);

            ColorProfileSelectionToggle componentToggle = oToggle.GetComponent<ColorProfileSelectionToggle>();

            Toggle profileToggle    = oToggle.GetComponent<Toggle>();
            profileToggle.group     = m_toggleGroup;
            // Toggles start off and only the saved one is switched on after the loop, so the group
            // never sees two active toggles during creation.
            profileToggle.isOn      = false;

            // If the saved index is outside the palette count no toggle is remembered and line 83
            // throws.
            if ( i == m_nSelectionIndex )
            {
                selectedToggle = profileToggle;
            }

            //  handle new select
            profileToggle.onValueChanged.AddListener(lwCurry.BindFirst<int,bool>(
                (int nToggleIndex, bool bValue) => {
                    OnToggleSet(nToggleIndex, bValue);
                },
                i).Invoke);


            //  create a view instance
            GameObject oView = GameObject.Instantiate(m_profileViewPrefab);
            // The view sits inside the toggle's own parent transform rather than the layout, so it
            // moves with its toggle.
            oView.transform.SetParent(componentToggle.profileParentTransform, false);

            ColorProfileView colorView = oView.GetComponent<ColorProfileView>();
            colorView.SetPalette(colorPalette);
        }

        // Turning this on fires OnToggleSet, which writes the same index back into the selection.
        selectedToggle.isOn = true;
    }

    /// <summary>
    /// Raises the cancel button click event.
    /// </summary>
    void OnCancelClicked()
    {
        //  Play sound
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        ClosePopup();
    }

    /// <summary>
    /// Raises the validation button click event.
    /// </summary>
    void OnValidationClicked()
    {
        //  update the color profile index
        m_pGame.save.m_nColorProfile = m_nSelectionIndex;

        //  trigger the save
        m_pGame.Save(GameSave.Context.OnValidationClicked);

        //  change the current paleete in the game singleton
        m_pGame.ReloadColorPaleete();

        //  Play sound
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        ClosePopup();
    }

    //------------------------------------------------------------------------//
    // INTERNAL METHODS
    //------------------------------------------------------------------------//
    /// <summary>
    /// Raises the toggle set event.
    /// </summary>
    /// <param name="nToggleIndex">toggle index.</param>
    /// <param name="bValue"> tru if being enabled</param>
    void OnToggleSet(int nToggleIndex, bool bValue)
    {
        // A toggle group turns the old toggle off as well; ignoring the false call keeps that from
        // overwriting the new index.
        if ( bValue )
        {
            // Only stored here; the save and palette reload wait for validation.
            m_nSelectionIndex = nToggleIndex;
        }
    }
}
