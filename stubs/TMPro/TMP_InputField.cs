// Stand-in for TextMesh Pro (TMPro.TMP_InputField): the edited text; no keyboard.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[SerializeField] protected string m_Text = string.Empty;

		// Null becomes empty and NUL characters are dropped.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (value == null)
					value = "";
				m_Text = value.Replace("\0", string.Empty);
			}
		}
	}
}
