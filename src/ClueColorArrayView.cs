/*
 * Creates one ClueColorView per palette color under this object and shows only one of them at a
 * time. Init builds the children, and RecreateClues, Restart and PoolClueObjects then forward to
 * them by color index. SelectColor starts a coroutine that pulses the previous color out and hides
 * the others. It then pops the chosen one in with a sine-shaped scale pulse. m_nCurrentColor holds
 * the selected index, with 255 meaning nothing selected yet.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Main ClueSequence visual holder, created for each ColorPixel and contains the ClueColorViews representing
/// that clue array (used for rendering ClueColor) for the matching color index.
/// </summary>
public class ClueColorArrayView : BaseView<ClueColorsArrayModel>
{
    public ClueColorView[] m_clueColors = null;
    /// <summary>
    /// 255 means no color is selected yet. SelectColorRoutine skips the outgoing pulse for it, and
    /// GetActiveClueColor returns null for it while fewer than 256 views exist.
    /// </summary>
    public byte m_nCurrentColor = 255;

    public int nSize { get { return m_clueColors != null ? m_clueColors.Length : 0; } }

    public void Init(ClueColorsArrayModel clues, Palette palette, int nCellSize, Vector2 vTopLeft,
        GameEnums.UsedClues usedClues, GridView.ClueViewInitFlags initFlags)
    {
        SetModel(clues);

        // One view per palette color, so view index, palette index and model color id all line up.
        m_clueColors = new ClueColorView[palette.GetColorCount()];
        int nLayer = gameObject.layer;
        for (int i = 0; i < m_clueColors.Length; i++)
        {
            GameObject clueObj = new GameObject();
            clueObj.layer = nLayer;
            lwTools.SetParent(clueObj.transform, transform, Vector2.zero, Vector3.one);
            clueObj.AddComponent<RectTransform>();
            m_clueColors[i] = clueObj.AddComponent<ClueColorView>();
            m_clueColors[i].Init(clues.GetClueColorModel(i), palette.GetColor(i), nCellSize, vTopLeft, usedClues, initFlags);
        }
        SelreniaTools.SetSorting(gameObject, "Clues", 0, false);
    }   // End Init

    /// <summary>
    /// Reuses the views made by Init rather than creating new ones, so the palette must have at
    /// least as many colors as when Init ran.
    /// </summary>
    public void RecreateClues(ClueColorsArrayModel clues, Palette palette, int nCellSize, Vector2 vTopLeft,
        GameEnums.UsedClues usedClues, GridView.ClueViewInitFlags initFlags)
    {
        for (int i = 0; i < m_clueColors.Length; i++)
        {
            m_clueColors[i].RecreateClues(clues.GetClueColorModel(i), palette.GetColor(i), nCellSize, vTopLeft, usedClues, initFlags);
        }
    }   // End RecreateClues

    public void Restart()
    {
        for (int i = 0; i < m_clueColors.Length; i++)
        {
            m_clueColors[i].Restart();
        }
    }   // End Restart

    public void SelectColor(byte nColorId, bool bEndColor)
    {
        StartCoroutine(SelectColorRoutine(nColorId, bEndColor));
    }   // End SelectColor

    public ClueColorView GetActiveClueColor()
    {
        return m_nCurrentColor >= 0 && m_nCurrentColor < m_clueColors.Length ? m_clueColors[m_nCurrentColor] : null;
    }   // End GetActiveClueColor

    public ClueColorView GetClueColorView(byte nColorId)
    {
        return nColorId >= 0 && nColorId < m_clueColors.Length ? m_clueColors[nColorId] : null;
    }   // End GetClueColorView

    public Vector3[] GetSequenceCluesPosition(byte nColorId, bool bRow, int nSeqId)
    {
        // nColorId must be within the palette, because the returned view is used without a null
        // check.
        return GetClueColorView(nColorId).GetSequenceCluesPosition(bRow, nSeqId);
    }   // End GetSequenceCluesPosition

    public Vector3 GetSequenceCluePosition(byte nColorId, bool bRow, int nSeqId, int nClueId)
    {
        return GetClueColorView(nColorId).GetCluePosition(bRow, nSeqId, nClueId);
    }   // End GetSequenceCluePosition


    #region Routines

    /// <summary>
    /// Temp pop in/out animation for clue.
    /// </summary>
    private IEnumerator CluesSelectColorRoutine(ClueColorView clues,
                                                float fDuration = 0.2f,
                                                float fScaleMax = 0.1f,
                                                float fStartInSin = 0.45f,
                                                float fStartOutSin = 1)
    {
        float fTime = Time.time;
        while (Time.time - fTime < fDuration)
        {
            float fRatio = (Time.time - fTime) / fDuration;
            // The angle runs from fStartInSin·π to fStartOutSin·π over fDuration. With the
            // defaults 0.45π to π, the scale starts near 1 + sin(0.45π)·0.1 ≈ 1.099. It then falls
            // back to 1 as the sine reaches 0, which gives the pop-in shrink.
            float fSinAngle = Mathf.Lerp(fStartInSin * Mathf.PI, fStartOutSin * Mathf.PI, fRatio);
            float fScale = 1 + (Mathf.Sin(fSinAngle) * fScaleMax);
            clues.SetScale(fScale);
            yield return null;
        }
        // Snaps to exactly 1, since the last frame of the loop usually stops short of the end
        // angle.
        clues.SetScale(1);
    }  // End CluesSelectColorRoutine

    #endregion //Routines

    public void PoolClueObjects()
    {
        for (int i = 0; i < m_clueColors.Length; i++)
        {
            m_clueColors[i].PoolClueObjects();
        }
    }

    /// <summary>
    /// Recolors only the view at nIndex, which must be a valid palette index.
    /// </summary>
    private void OnPaletteChange(int nIndex, Color color)
    {
        m_clueColors[nIndex].ChangeColor(color);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_clueColors = null;
    }

    private IEnumerator SelectColorRoutine(byte nColorId, bool bEndColor)
    {
        // The new id is stored before any yield, so GetActiveClueColor reports the new color while
        // the outgoing pulse is still running.
        byte nOldColor = m_nCurrentColor;
        m_nCurrentColor = nColorId;
        int nClueColorCount = m_clueColors.Length;

        // Hide old selection
        if (nOldColor != m_nCurrentColor)
        {
            if (nOldColor != 255)
            {
                // Waits for the outgoing pulse to finish before the new color is shown. That pulse
                // runs from angle 0 to 0.45π, so the old view grows from 1 to about 1.099 and then
                // snaps back to 1. It lasts 0.2 s when the color is ending and 0.05 s otherwise.
                yield return CluesSelectColorRoutine(m_clueColors[nOldColor],
                                                     bEndColor ? 0.2f : 0.05f,
                                                     0.1f,
                                                     0f,
                                                     0.45f);

                if (bEndColor)
                {
                    // An ended color is deactivated outright, not just faded. The SetActive loop
                    // below changes only canvas alpha, so this view stays inactive.
                    m_clueColors[nOldColor].gameObject.SetActive(false);
                }
            }

            // Show new
            for (byte i = 0; i < nClueColorCount; ++i)
            {
                if (m_clueColors[i] != null)
                {
                    // ClueColorView.SetActive sets the canvas alpha rather than activation when a
                    // CanvasGroup exists, so hidden colors keep their objects active.
                    m_clueColors[i].SetActive(i == nColorId);

                    // Highlight the color chosen if active
                    if (i == nColorId && m_clueColors[i].gameObject.activeInHierarchy)
                    {
                        // Started without waiting, so the pop-in runs on its own after the routine
                        // ends. The activeInHierarchy check skips views that were deactivated, for
                        // example one ended earlier.
                        StartCoroutine(CluesSelectColorRoutine(m_clueColors[i],
                                                               0.2f,
                                                               0.1f,
                                                               0.45f,
                                                               1));
                    }
                }
            }   // End set active and let inactive for patterns
        }   // End color was not set by default
    }   // End SelectColorRoutine
}
