// GENERAL COMPONENT
// - Using to pool game object without active and deactivate them

using UnityEngine;

public class PoolManager : MonoBehaviour
{
    public enum PoolType
    {
        Clue,
        ClueShapeH,
        ClueShapeV,
        CardMetagame,
        CardGridCell,
        Cell,

        Count
    }

    /// <summary>
    /// Inspector setting for one pool; m_poolDataArray entries are read by PoolType value, so they
    /// must be in enum order with at least Count entries.
    /// </summary>
    [System.Serializable]
    public class PoolData
    {
        public GameObject prefab;
        public int nStartPoolCount = 10;
    }

    [SerializeField]
    private PoolData[] m_poolDataArray;

    // Put here all object pool divide by prefab
    private lwObjectPool[] m_poolArray;


    // Return the desired object
    public GameObject GetInstance(PoolType eType)
    {
        return m_poolArray[(int)eType].GetInstance();
    }

    public lwObjectPool GetPool(PoolType eType)
    {
        return m_poolArray[(int)eType];
    }

    public T GetInstance<T>(PoolType eType)
    {
        return GetInstance(eType).GetComponent<T>();
    }

    // Set desired instance to the pool
    public void FreeInstance(PoolType eType, GameObject go)
    {
        // A missing pool array is tolerated here, as after OnDestroy; GetInstance and GetPool have
        // no such check and need Start to have run.
        if (m_poolArray == null) return;

        m_poolArray[(int)eType].PoolObject(go);
    }

    // Prefab init
    private void Start()
    {
        int nTypes = (int)PoolType.Count;

        m_poolArray = new lwObjectPool[nTypes];
        for (int i = 0; i < nTypes; i++)
        {
            // Each pool gets its own child object at the manager's origin with unit scale, which
            // is also passed to the pool as its parent.
            GameObject pGO = new GameObject();
            pGO.transform.SetParent(transform);
            pGO.transform.localPosition = Vector3.zero;
            pGO.transform.localScale = Vector3.one;
            lwObjectPool pPool = pGO.AddComponent<lwObjectPool>();
            pPool.Init(m_poolDataArray[i].prefab, m_poolDataArray[i].nStartPoolCount, pGO.transform);
            m_poolArray[i] = pPool;
        }
    }

    // Destroy all children and others ressources/references
    void OnDestroy()
    {
        if (m_poolArray != null)
        {
            int nSize = m_poolArray.Length;
            for (int i = 0; i < nSize; ++i)
            {
                // Pools are destroyed through their own Destroy method and the references dropped,
                // so later FreeInstance calls return early.
                m_poolArray[i].Destroy();
                m_poolArray[i] = null;
            }

            m_poolArray = null;
        }
    }
}
