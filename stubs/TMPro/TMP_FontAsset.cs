// Stand-in for TextMesh Pro (TMPro.TMP_Asset, TMP_FontAsset, TMP_Glyph): a font asset whose character table holds every UTF-16 code unit.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
		public Material material;
	}

	public class TMP_TextElement
	{
		public int id;
	}

	public class TMP_Glyph : TMP_TextElement { }

	public class TMP_FontAsset : TMP_Asset
	{
		private Dictionary<int, TMP_Glyph> m_characterDictionary;

		// The stand-in has no glyph atlas: the table is filled on first use with every character 0..0xFFFF.
		public Dictionary<int, TMP_Glyph> characterDictionary
		{
			get
			{
				if (m_characterDictionary == null)
					ReadFontDefinition();
				return m_characterDictionary;
			}
		}

		public void ReadFontDefinition()
		{
			m_characterDictionary = new Dictionary<int, TMP_Glyph>(0x10000);
			for (int c = 0; c <= 0xFFFF; c++)
				m_characterDictionary.Add(c, new TMP_Glyph { id = c });
		}
	}
}
