/*
 * A fixed palette of color tiles, each with an id, a base color, and normal and selected sprites.
 * Lookups find tiles by exact base color. The constructor sets up six white tiles whose ids equal
 * their indices.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "new ConstantColorPalette", menuName = "Selrenia/Grid/Cell/ConstantColorPalette")]
public class ConstantColorPalette : ScriptableObject
{
	public ConstantColorPalette()
	{
		m_colorTileArray	= new ColorTile[6];

		for(Int32 i = 0; i < m_colorTileArray.Length; ++i)
		{
			m_colorTileArray[i].nId		= i;
			m_colorTileArray[i].cBase	= Color.white;
		}
	}

	#region Accessors
	public ColorTile[] colorTileArray
	{
		get { return m_colorTileArray; }
	}
	#endregion

	#region Public methods
	public Int32 GetColorIndex(Color color)
	{
		// Uses exact Color equality, and the first match wins. With the all-white defaults, any
		// white lookup returns index 0.
		for (int i = 0; i < m_colorTileArray.Length; ++i)
		{
			if(m_colorTileArray[i].cBase == color)
            {
				return i;	
            }
		}

		return -1;
	}

	public ColorTile GetColorTile(Color color)
	{
		Int32	nColorIndex		= GetColorIndex(color);

		if(nColorIndex >= 0)
		{
			return m_colorTileArray[nColorIndex];
		}
		
		// On a miss, returns a default ColorTile: id 0, an all-zero color and null sprites.
		Debug.LogWarning("Color not found! " + (Color32)color + " " + color);
		return new ColorTile();
	}
	#endregion

	#region Public types
	[System.Serializable]
	public struct ColorTile
	{
		[SerializeField] public Int32 nId;
		[SerializeField] public Color cBase;
		[SerializeField] public Sprite sprite;
		[SerializeField] public Sprite spriteWhenSelected;
	}
	#endregion

	#region Private members
	[SerializeField] private ColorTile[] m_colorTileArray;
	#endregion
}
