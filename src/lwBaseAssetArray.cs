using UnityEngine;

/**
 * @file lwBaseAssetArray.cs
 * @brief Base classes for administering ordered asset arrays
*/

/******************************************************************
 * Base class for all assets arrays (non-generic and non-abstract)
 ******************************************************************/
public abstract class AssetArrayBaseClass : ScriptableObject
{
}

/**
 * Generic abstract class for an indexed list of assets
 * @template t_Asset Type of the assets contained in the array
 */
public abstract class AssetArray<t_Asset> : AssetArrayBaseClass where t_Asset : class
{
    [SerializeField]
    private t_Asset[] m_assets;

    /** Number of assets are available */
    public int Length {
        // Length and assets read m_assets directly and fail if it was never serialized.
        get { return m_assets.Length; }
    }

    /**
     * Easy access to the asset contained at index index (or null if index is
     * out of bounds)
     *
     * @param index Index of the asset to retrieve
     */
    public t_Asset this [int index] {
        get {
            // Out-of-range indices return null instead of throwing, so callers must check for
            // null.
            return (index >= 0 && index < m_assets.Length) ? m_assets[index] : null;
        }
    }

    /** Array containing all available assets */
    public t_Asset[] assets {
        get {
            // Returns a copy so callers cannot change the serialized array; each call allocates a
            // new array.
            var arrayCopy = new t_Asset[m_assets.Length];
            System.Array.Copy(m_assets, arrayCopy, arrayCopy.Length);
            return arrayCopy;
        }
    }
}
