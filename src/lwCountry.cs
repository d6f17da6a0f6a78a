using UnityEngine;

//----------------------------------------------------------------------------
// lwCountry
// One language the game knows: engine language, ISO 639-1 code and culture
// name (the suffix of its text arrays "Texts_<culture>").
//----------------------------------------------------------------------------
public class lwCountry
{
	public SystemLanguage m_eSystemLanguage;
	public string m_sISO6391;
	public string m_sLanguageCulture;

	public lwCountry( SystemLanguage eSystemLanguage, string sISO6391, string sLanguageCulture )
	{
		m_eSystemLanguage = eSystemLanguage;
		m_sISO6391 = sISO6391;
		m_sLanguageCulture = sLanguageCulture;
	}
}
