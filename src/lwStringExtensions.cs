using UnityEngine;

public static class lwStringExtensions
{
	/// <summary>
	/// Replaces the first occurrence of a sub-string within a string.
	/// </summary>
	public static string ReplaceFirst(this string sText, string sSearch, string sReplace)
	{
		// An empty sSearch matches at 0, so sReplace is put in front of the text.
		int nPos = sText.IndexOf(sSearch);
		if (nPos < 0)
		{
			return sText;
		}
		return sText.Substring(0, nPos) + sReplace + sText.Substring(nPos + sSearch.Length);
	}
}
