/*
 * Stores a grid size and the ids of cells outside the grid; cells builds a new list on each call,
 * so callers can change it without touching the asset.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "5x5A", menuName = "Selrenia/Grid/Grid Mask (Pattern and Shape)")]
public class GridMaskAsset : ScriptableObject
{
	[SerializeField]
	private int m_gridWidth = 5;
	[SerializeField]
	private int m_gridHeight = 5;

	[SerializeField]
	private int[] m_cellsOutsideGrid = new int[0];

	public List<int> cells { get { return new List<int>(m_cellsOutsideGrid); } }
}
