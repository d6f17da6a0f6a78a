using UnityEngine;

/// <summary>
/// One clue: a run of cells whose count is the clue's number.
/// </summary>
public class ClueModel : lwBase
{
    // the structure to store clue's cells
    public struct ClueModelData
    {
        public CellModel[]	m_cells;
        
        public ClueModelData(CellModel[] cells)
        {
            m_cells = cells;
        }
    };

    private CellModel[]	m_cells = null;

    private bool m_isFinished = false;
    private bool m_isHidden = false;

    /// <summary>
    /// Cast to byte, so a run over 255 cells would wrap.
    /// </summary>
    public byte nValue { get { return (byte)m_cells.Length;} }
    public CellModel firstCell { get { return m_cells[0];} }
    public CellModel lastCell { get { return m_cells[m_cells.Length-1];} }
    public CellModel[] cells { get { return m_cells; } }
    public bool isHidden { get { return m_isHidden; } set { m_isHidden = value; } }
    // return true if all cells of the clue is drawn
    public bool isFinish { get { return m_isFinished; } }

    public ClueModel(ClueModelData data)
    {
        m_cells = data.m_cells;
        // Starts true and ANDs in every cell, so a clue with no cells counts as finished.
        m_isFinished = true;
        for(int i = 0; i < m_cells.Length; ++i)
        {
            m_isFinished &= m_cells[i].isDrawn;
            // Subscribed here; Destroy must run to unsubscribe, or the cells keep this clue alive.
            m_cells[i].onDrawChanged += OnCellModelDrawn;
        }
    }

    public override void Destroy()
    {
	    for (int i = 0; i < m_cells.Length; ++i)
		    m_cells[i].onDrawChanged -= OnCellModelDrawn;
	    m_cells = null;
    }

    // this function will be called each time a touch change a cell's draw status
    private void OnCellModelDrawn(CellModel cellModel)
    {
        // Rechecks every cell on each change, since one cell being undrawn is enough to clear the
        // flag.
        m_isFinished = true;
        for (int i = 0; i < m_cells.Length; ++i)
            m_isFinished &= m_cells[i].isDrawn;
    }
}
