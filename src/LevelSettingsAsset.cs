using UnityEngine;

//////////////////////////////////////////////////////////////////////////
/// Data asset container for level settings.
/// Level settings include
/// - the option parameters
/// - the grid model
//////////////////////////////////////////////////////////////////////////

[CreateAssetMenu(fileName = "new LevelSettings", menuName = "Selrenia/Shuffle Feature/Level Settings")]
public class LevelSettingsAsset : ScriptableObject {
    [SerializeField]
    private string m_optionsParameters;

    [SerializeField]
    private GridSearchParameters m_gridParameters;

    /// Create the option data dictionary out of the stored option parameters
    public void BuildOptionsDictionary(out Level.OptionDataDictionary optionDictionary)
    {
        // The dictionary is created fresh on every call, so callers never share or accumulate
        // state between builds.
        optionDictionary = new Level.OptionDataDictionary();
        optionDictionary.Deserialize(m_optionsParameters);
    }

    /// <summary>
    /// Without grid parameters the callback still fires once, with id -1, rarity 0 and a null
    /// model, so callers must handle a null grid.
    /// </summary>
    public void FindGridModel(GridCollectionManager.GridModelFoundCbk onGridModelFoundCbk)
    {
        //Retrieve grid
        int gridId = -1;
        int rarityL = 0;
        if (m_gridParameters != null)
            m_gridParameters.FindGridModel(gridId, rarityL, onGridModelFoundCbk);
        else
        {
            if(onGridModelFoundCbk != null)
                onGridModelFoundCbk(gridId, rarityL, null);
        }
    }
}
