using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Prefab Dictionary", menuName = "Selrenia/Prefab Dictionary")]
public class PrefabDictionary : AssetDictionary<GameObject>
{
}

[System.Serializable]
public class PrefabData
{
    /// <summary>Prefab of gameobject</summary>
    public GameObject goPrefab;
    /// <summary>lwAssetHolder asset array name where the object instance is found</summary>
    public string sAssetArrayName;
    /// <summary>lwAssetHolder asset name inside the array</summary>
    public string sAssetName;
    /// <summary>Number of asset inside lwAssetHolder</summary>
    public int nNumAsset;
    /// <summary>Parent where it is attached to</summary>
    public Transform trParent;
    /// <summary>Replace parent object in gameobject tree?</summary>
    public bool bReplaceParent;
    /// <summary>It's not instantiated again</summary>
    public bool bDontInstantiate;

    /// <summary>
    /// Instantiate object and place it inside it's desired hierarchy
    /// </summary>
    /// <returns>GameObject instantiated</returns>
    public GameObject Instantiate()
    {
        GameObject goInstance = goPrefab;
        Transform trParentToSet = trParent;
        bool bReplace = bReplaceParent;

        // A direct prefab reference wins; the asset holder is only used when goPrefab is empty, by
        // name first, else by index.
        if (goInstance == null && !string.IsNullOrEmpty(sAssetArrayName))
        {
            if (!string.IsNullOrEmpty(sAssetName))
                goInstance = lwAssetHolder.GetArrayAssetElement<GameObject>(sAssetArrayName, sAssetName);
            else
                goInstance = lwAssetHolder.GetArrayAssetElement<GameObject>(sAssetArrayName, nNumAsset);
        }

        // Always instantiates, even when bDontInstantiate is set.
        GameObject goResult = GameObject.Instantiate<GameObject>(goInstance);

        PrefabRefs.SwapGameObject(goResult, trParentToSet, bReplace);

        if(bReplace)
            trParent = goResult.transform;

        return goResult;
    }
}
