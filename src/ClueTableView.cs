/*
 * Builds one row or column table of clue views. It creates a ClueArrayView child object for each
 * sequence of a ClueTableModel, then passes color, restart, hint, bounce, visibility and scale
 * requests on to each non-null entry. Init fills m_cluesArray. RecreateClues moves the table,
 * destroys the current children through PoolClueObjects and then calls Init again. Slots stay null
 * for sequences with no clues or when the table object is inactive, so most methods check each
 * slot. Several also accept a null array, which is the state PoolClueObjects leaves behind.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClueTableView : BaseView<ClueTableModel>
{
    /// <summary>
    /// Slot i holds the view drawn at position i, or null where CreateClueArray returned null;
    /// PoolClueObjects sets the whole field back to null.
    /// </summary>
    ClueArrayView[]         m_cluesArray;

    public void Init(ClueTableModel model, Color color, int nCellSize, bool bRowTable, Vector2 vTopLeft, GridView.ClueViewInitFlags initFlags)
    {
        SetModel(model);

        m_cluesArray = new ClueArrayView[model.nSize];

        for (int i = 0; i < m_cluesArray.Length; i++)
        {
            // Position i always drives placement, but with the matching inverse flag the model
            // data comes from the mirrored index. With 5 sequences, slot 0 shows model sequence 4
            // and slot 4 shows sequence 0.
            int nIndex = i;

            // we change the indexes for inverted clues
            if ((bRowTable && (initFlags & GridView.ClueViewInitFlags.InverseRowOrder) > 0)
             || (!bRowTable && (initFlags & GridView.ClueViewInitFlags.InverseColOrder) > 0))
            {
                nIndex = m_cluesArray.Length -1 - i;
            }

            m_cluesArray[i] = CreateClueArray(i, model.GetClueArray(nIndex), color, nCellSize, bRowTable, vTopLeft, initFlags);
        }
    }

    public void RecreateClues(ClueTableModel model, Color color, int nCellSize, bool bRowTable, Vector2 vTopLeft, GridView.ClueViewInitFlags initFlags)
    {
        var vPos = Vector3.zero;

        if (bRowTable)
        {
            // Only one axis gets an offset and the other stays zero: row tables move left by half
            // a cell from vTopLeft.x, column tables move up by half a cell from vTopLeft.y.
            vPos.x = vTopLeft.x - (nCellSize * 0.5f);
        }
        else
        {
            vPos.y = vTopLeft.y + (nCellSize * 0.5f);
        }

        this.transform.localPosition = vPos;


        // Must run before Init, because Init overwrites m_cluesArray and the old child objects
        // would otherwise stay in the hierarchy with no reference.
        PoolClueObjects();

        Init(model, color, nCellSize, bRowTable, vTopLeft, initFlags);
    }

    public void ChangeColor(Color color)
    {
        for (int i = 0; i < m_cluesArray.Length; i++)
        {
            if (m_cluesArray[i] != null)
            {
                m_cluesArray[i].ChangeColor(color);
            }
        }
    }

    public void Restart()
    {
        if (m_cluesArray != null)
        {
            for (int i = 0; i < m_cluesArray.Length; i++)
            {
                if (m_cluesArray[i] != null)
                {
                    m_cluesArray[i].Restart();
                }
            }
        }
    }

    public bool LaunchRandomPokeAnimRoutine()
    {
        // Makes up to Length random picks from lwRndArray and returns true at the first non-null
        // view that starts a poke animation; returns false when no pick did.
        lwRndArray pRndArray = new lwRndArray((uint)m_cluesArray.Length);

        for (int i = 0; i < m_cluesArray.Length; i++)
        {
            int nRnd = (int)pRndArray.ChooseValue();
            if (m_cluesArray[nRnd] != null && m_cluesArray[nRnd].LaunchRandomPokeAnimRoutine())
            {
                return true;
            }
        }

        return false;
    }

    public int GetClueCount()
    {
        return (m_cluesArray != null) ? m_cluesArray.Length : 0;
    }

    public ClueArrayView GetClueArray(int nId)
    {
        // No range or null check, so this returns null for a sequence that got no view.
        return m_cluesArray[nId];
    }

    public ClueArrayView CreateClueArray(int nId, ClueArrayModel model, Color color, int nCellSize, bool bRowTable, Vector2 vTopLeft, GridView.ClueViewInitFlags initFlags)
    {
        // Empty sequences get no view. Inactive tables also get none, since the StartCoroutine
        // call below needs an active object; the caller stores null either way.
        if (model.clueArray.Length == 0 || gameObject.activeInHierarchy == false)
        {
            return null;
        }

        var go      = new GameObject();
        go.layer    = gameObject.layer;

        // Row views share one x and step down one cell per nId, while column views share one y and
        // step right. For example, with nCellSize 40 and nId 2, a row gets x = -12.5 + 20 = 7.5
        // and y = vTopLeft.y - 80. A column gets x = vTopLeft.x + 80 and y = 12.5 - 20 = -7.5.
        float fTableCorrection = 12.5f;

        Vector2 vPos = vTopLeft;

        if (bRowTable)
        {
            vPos.x  = -fTableCorrection + (nCellSize * 0.5f);
            vPos.y -= nId * nCellSize;
        }
        else
        {
            vPos.x += nId * nCellSize;
            vPos.y = fTableCorrection - (nCellSize * 0.5f);
        }

        lwTools.SetParent(go.transform, transform, vPos, Vector3.one);

        go.AddComponent<RectTransform>();
        ClueArrayView pClueArray = go.AddComponent<ClueArrayView>();
        // The view's Init is a coroutine, so its setup can finish after this method has already
        // returned the component.
        StartCoroutine(pClueArray.Init(model, color, nCellSize, bRowTable, initFlags));

        return pClueArray;
    }

    /// <returns>The return value is the list of clues position to display the hint effect, null if no effect</returns>
    public List<Vector3> SetHintFinish(int nSeqId, byte nClueMask, bool bFinish)
    {
        if (m_cluesArray == null)
        {
            return null;
        }

        // The view returns a mask of the clues whose state changed, with bit i set for clue i; an
        // empty slot counts as no change.
        byte nChangeMask = m_cluesArray[nSeqId] != null ? m_cluesArray[nSeqId].SetHintFinish(nClueMask, bFinish, true) : (byte)0;
        if (nChangeMask != 0)
        {
            var list = new List<Vector3>();

            for (int i = 0; i < m_cluesArray[nSeqId].nLength; i++)
            {
                // For example, mask 0b101 collects the positions of clues 0 and 2. The mask is a
                // byte, so only clues 0 to 7 can be reported.
                if ((nChangeMask & (1 << i)) != 0)
                {
                    list.Add(GetSequenceCluePosition(nSeqId, i));
                }
            }
            return list;
        }

        return null;
    }

    public void ResetHints()
    {
        if (m_cluesArray != null)
        {
            for (int i = 0; i < m_cluesArray.Length; i++)
            {
                if (m_cluesArray[i] != null)
                {
                    // Mask 0 with bFinish false is sent to every view to clear its hint state.
                    m_cluesArray[i].SetHintFinish(0, false, true);
                }
            }
        }
    }

    public Vector3[] GetSequenceCluesPosition(int nSeqId)
    {
        if (m_cluesArray[nSeqId] == null)
        {
            return null;
        }

		return m_cluesArray[nSeqId].GetCluesPosition();
	}

    public Vector3 GetSequenceCluePosition(int nSeqId, int nClueId)
    {
        if (m_cluesArray[nSeqId] == null)
        {
            return Vector3.zero;
        }

        return m_cluesArray[nSeqId].GetCluePosition(nClueId);
    }

    public void SetScale(float fScale)
    {
        if (m_cluesArray != null)
        {
            transform.localScale = new Vector3(fScale, fScale, 1.0f);

            for (int i = 0; i < m_cluesArray.Length; i++)
            {
                if (m_cluesArray[i] != null)
                {
                    // Clues can be selected only at a scale of exactly 1; any other scale turns
                    // selection off.
                    m_cluesArray[i].canBeSelected = (fScale == 1.0f);
                }
            }
        }
    }

    public void BounceClues(bool bBounce, int nSeqId, List<int> cluesIdList)
    {
        if (m_cluesArray != null && m_cluesArray[nSeqId] != null)
        {
            m_cluesArray[nSeqId].BounceClues(bBounce, cluesIdList);
        }
    }

    public void SetCluesVisible(bool bEnable, bool bRow, List<ClueColorModel.ClueSequenceData> ShowedClues)
    {
        if (m_cluesArray != null)
        {
            for (int i = 0; i < m_cluesArray.Length; i++)
            {
                if (m_cluesArray[i] != null)
                {
                    var isEnable = bEnable;
                    // When hiding, a sequence stays visible if ShowedClues lists it for this
                    // orientation and index.
                    if (!isEnable && ShowedClues != null && ClueColorModel.ClueSequenceData.IsListContain(ShowedClues, bRow, i))
                    {
                        isEnable = true;
                    }

                    m_cluesArray[i].SetActive(isEnable);
                }
            }
        }
    }

    public void PoolClueObjects()
    {
        if (m_cluesArray != null)
        {
            for (int i = 0; i < m_cluesArray.Length; i++)
            {
                if (m_cluesArray[i] != null)
                {
                    // Each view returns its clue objects first, then its GameObject is destroyed
                    // and the slot cleared.
                    m_cluesArray[i].PoolClueObjects();
                    Destroy(m_cluesArray[i].gameObject);
                    m_cluesArray[i] = null;
                }
            }

            // After this, GetClueCount reports 0 and the null-guarded methods do nothing until
            // Init runs again.
            m_cluesArray = null;
        }
    }

}
