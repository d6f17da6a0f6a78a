/*
 * Asset that holds a single palette generator and exposes it read-only as the default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new ColorPack", menuName = "Selrenia/Pack/Color Pack")]
public class ColorPack : ScriptableObject {

	public ColorPaletteGenerator defaultGenerator
	{
		get { return m_defaultGenerator; }
	}

	[SerializeField]
	private ColorPaletteGenerator m_defaultGenerator;
}
