using UnityEngine;
using System.Collections.Generic;

/**
 * @file lwBaseAssetDictionary.cs
 * @brief Base classes for administering hashed asset dictionaries
*/

/**********************************************************************
 * Base class for all asset dictionaries (non-generic and non abstract)
 **********************************************************************/
public abstract class AssetDictionaryBaseClass : ScriptableObject
{
}

/**
 * Generic class for an asset dictionary. The only limitations is that the
 * dictionary is now read only from the outside
 * @template t_Asset Types of the assets contained in the dictionary
 */
public abstract class AssetDictionary<t_Asset> : AssetDictionaryBaseClass where t_Asset : class
{
    [SerializeField]
    private string[] m_keys;

    [SerializeField]
    private t_Asset[] m_values;

    /** Number of assets in the dictionary */
    public int Count {
        // Count comes from the keys alone; m_keys and m_values must stay the same length, matched
        // by index.
        get { return m_keys.Length; }
    }

    /**
     * Get the asset associated with key key
     *
     * @param key The key whose associated asset you want to retrieve
     */
    public t_Asset this [string key] {
        get {
            int i = 0;

            // Linear ordinal search; with duplicate keys the first match wins.
            for (; i < m_keys.Length && string.Compare(key, m_keys[i]) != 0; ++i);

            // A missing key returns null, which cannot be told apart from a key stored with a null
            // value.
            return (i < m_keys.Length) ? m_values[i] : null;
        }
    }

    /**
     * Get key/value pair at index index
     *
     * @param index Place you want to access in the dictionary
     */
    public KeyValuePair<string, t_Asset> this [int index] {
        get {
            // Unlike the string indexer, this one has no bounds check and throws when out of
            // range.
            return new KeyValuePair<string, t_Asset>(m_keys[index], m_values[index]);
        }
    }

    /** Array containing all the keys of the dictionary */
    public string[] keys {
        get {
            // Copies are returned so the stored keys and values cannot be changed from outside.
            var arrayCopy = new string[m_keys.Length];
            System.Array.Copy(m_keys, arrayCopy, arrayCopy.Length);
            return arrayCopy;
        }
    }

    /** Array containing all the assets of the dictionary */
    public t_Asset[] values {
        get {
            var arrayCopy = new t_Asset[m_values.Length];
            System.Array.Copy(m_values, arrayCopy, arrayCopy.Length);
            return arrayCopy;
        }
    }
}
