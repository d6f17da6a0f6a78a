/*
 * Builds a grid of heat values from the bombs on a grid model. Generate scans every cell and,
 * unless ignoreBombs is set, asks each bomb's data for its relevant cell ids. It then adds heat
 * centred on each of those ids. Heat from all centres accumulates in one flat row-major array,
 * which callers read per cell or as a whole row or column. Generate returns null when no bomb was
 * applied, so callers must handle a missing map.
 */
using System.Diagnostics;
using System.Text;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace Solver
{
    internal class HeatMap
    {
        private const float m_heatMapBombHeatValue = 150f;
        private const float m_heatSameSequenceBonus = 5f;
        private const float m_heatMapSequenceMax = 5f;
        private const float m_heatMapSequenceAttenuation = 1f;

        private readonly float[] m_values;

        private readonly int m_gridWidth;
        private readonly int m_gridHeight;

        private HeatMap(GridModelWrapper gridModel)
        {
            m_values = new float[gridModel.cellCount];
            m_gridWidth = gridModel.gridWidth;
            m_gridHeight = gridModel.gridHeight;
        }

        internal static HeatMap Generate(GridModelWrapper gridModel, bool ignoreBombs)
        {
            // The map is created lazily on the first bomb found, which is why the result stays
            // null when ignoreBombs is true or the grid has no bombs.
            HeatMap heatMap = null;

            for (int i = 0; i < gridModel.cellCount; i++)
            {
                CellModelWrapper cell = gridModel.GetCell(i);

                GameEnums.CellSpecialState bombStateIgnored;
                BombData bombData;
                if (!ignoreBombs && cell.HasBomb(out bombStateIgnored, out bombData))
                {
                    if (heatMap == null)
                    {
                        heatMap = new HeatMap(gridModel);
                    }
                    // The same cell id may come back from several bombs; each occurrence adds its
                    // heat again.
                    int[] relevantGridIndexes = bombData.GetRelevantCellsIds(i, gridModel.gridWidth, gridModel.gridHeight);
                    for (int j = 0; j < relevantGridIndexes.Length; j++)
                    {
                        heatMap.ApplyBombHeat(gridModel, relevantGridIndexes[j]);
                    }
                }
            }

            return heatMap;
        }

        /// <summary>
        /// Indexer for the attenuated heat map given a CellId.
        /// </summary>
        internal float this[int cellIndex]
        {
            get { return m_values[cellIndex]; }
        }

        /// <summary>
        /// Indexer for the heat sequence for a particular sequence key.
        /// </summary>
        internal float[] this[Sequence.Key sequenceKey]
        {
            get
            {
                if (sequenceKey.isRow)
                {
                    float[] result = new float[m_gridWidth];
                    // Rows are contiguous in the row-major array, so one copy suffices: with width
                    // 6, row 2 is the slice starting at index 12.
                    System.Array.Copy(m_values, sequenceKey.index * m_gridWidth, result, 0, m_gridWidth);
                    return result;
                }
                else
                {
                    float[] result = new float[m_gridHeight];
                    for (int i = 0; i < m_gridHeight; ++i)
                    {
                        // Column cells are strided by the grid width, so they are gathered one by
                        // one: with width 6, column 1 reads indexes 1, 7, 13 and so on.
                        result[i] = m_values[i * m_gridWidth + sequenceKey.index];
                    }
                    return result;
                }
            }
        }        

        /// <summary>
        /// The centre cell gets 150. Every other cell gets a row falloff of max(0, 5 - dRow) and a
        /// column falloff of max(0, 5 - dCol), plus half the larger falloff, plus 5 if it shares
        /// the centre's row or column. For example, dRow 0 and dCol 2 gives 5 + 3 + 2.5 + 5 = 15.5,
        /// and dRow 1 and dCol 1 gives 4 + 4 + 2 = 10.
        /// </summary>
        void ApplyBombHeat(GridModelWrapper a_gridModel, int relevantCellIndex)
        {
            int bombRow = relevantCellIndex / a_gridModel.gridWidth;
            int bombCol = relevantCellIndex % a_gridModel.gridWidth;
            for (int i = 0; i < m_values.Length; i++)
            {
                if (i == relevantCellIndex)
                {
                    m_values[relevantCellIndex] += m_heatMapBombHeatValue;
                }
                else
                {
                    int cellRow = i / a_gridModel.gridWidth;
                    int dRow = Mathf.Abs(bombRow - cellRow);
                    float rowHeat = Mathf.Max(0f, m_heatMapSequenceMax - dRow * m_heatMapSequenceAttenuation);
                    m_values[i] += rowHeat;

                    int cellCol = i % a_gridModel.gridWidth;
                    int dCol = Mathf.Abs(bombCol - cellCol);
                    float colHeat = Mathf.Max(0f, m_heatMapSequenceMax - dCol * m_heatMapSequenceAttenuation);
                    m_values[i] += colHeat;

                    m_values[i] += Mathf.Max(rowHeat, colHeat) * 0.5f;

                    if(dRow == 0 || dCol == 0)
                    {
                        m_values[i] += m_heatSameSequenceBonus;
                    }
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled out unless the DEBUG_SOLVER_HEAT symbol is defined.
        /// </summary>
        [Conditional("DEBUG_SOLVER_HEAT")]
        private void Log(GridModelWrapper gridModel)
        {
            StringBuilder sb = new StringBuilder(gridModel.cellCount * 7);
            for (int i=0; i<gridModel.gridHeight; ++i)
            {
                for (int j = 0; j < gridModel.gridWidth; ++j)
                {
                    if(j > 0)
                    {
                        sb.Append('|');
                    }

                    int index = i * gridModel.gridWidth + j;
                    string heatValue = m_values[index].ToString("F");
                    // Left-pads each value to six characters so the columns line up; longer values
                    // are appended unpadded.
                    for (int k = 0; k < (6 - heatValue.Length); k++)
                    {
                        sb.Append(' ');
                    }
                    sb.Append(heatValue);
                }
                sb.Append('\n');
            }
            Debug.LogFormat("Heat map : \n{0}", sb);
        }
    }
}
