/*
 * Fades a cell-sized white image in and back out once, then reports its end through the base
 * class.
 */
using UnityEngine;
using UnityEngine.UI;

public class FxCellHighlight : FxBaseView
{
    #region Types
    public struct FxCellHighlightData
    {
        public float m_fStartTime;
        public float m_fDuration;
        public int   m_nCellSize;
        public FxCellHighlightData(float fStartTime, float fDuration, int nCellSize)
        {
            m_fStartTime = fStartTime;
            m_fDuration = fDuration;
            m_nCellSize = nCellSize;
        }
    }
    #endregion
    #region Fields
    FxCellHighlightData m_data;
    public Image        m_image;
    #endregion

    #region Public Methods
    public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
    {
        base.Init(dlg, prefId, data);
        m_data = (FxCellHighlightData)data;
        m_image.rectTransform.sizeDelta = new Vector2(m_data.m_nCellSize, m_data.m_nCellSize);
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Alpha follows sin(π·t/duration): 0 at the start, 1 halfway and 0 again at the end. With a
    /// duration of 1, t = 0.5 gives 1. Time.time follows the time scale, so pausing it freezes the
    /// fade. After the end, EndFx is still called every frame but notifies only once.
    /// </summary>
    private void Update()
    {
        float fDT = Time.time - m_data.m_fStartTime;

        if (fDT > m_data.m_fDuration)
        {
            EndFx();
        }
        else
        {
            float fAlpha = Mathf.Sin(Mathf.PI * fDT / m_data.m_fDuration) * 1.0f;
            m_image.color = new Color(1.0f, 1.0f, 1.0f, fAlpha);
        }
    }
    #endregion
}
